drop schema if exists dbo cascade; create schema dbo;
