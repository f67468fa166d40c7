-- The back office's database, schema dbo (PostgreSQL, reached through the SQL Server stand-in).
drop schema if exists dbo cascade;
create schema dbo;
set search_path = dbo;

create table tbl_master_company (cmp_internalid varchar(20) primary key, cmp_name varchar(100));
create table tbl_master_segment (seg_id int primary key, seg_name varchar(50));
create table tbl_master_companyExchange (exch_internalId varchar(20) primary key, exch_compId varchar(20),
    exch_exchId varchar(10), exch_segmentId varchar(10));
create table tbl_trans_PageAccess (pa_userid int, pa_page varchar(100));
create table Master_ChargeGroup (ChargeGroup_Code varchar(20) primary key, ChargeGroup_Name varchar(100), ChargeGroup_Type varchar(2));
create table Master_MainAccount (MainAccount_AccountCode varchar(20) primary key, MainAccount_Name varchar(100),
    MainAccount_SubLedgerType varchar(20));
create table Master_SubAccount (SubAccount_MainAcReferenceID varchar(20), SubAccount_Code varchar(20), SubAccount_Name varchar(100));
create table Config_GlobalSettings (GS_SegmentID varchar(20), GS_Name varchar(50), GS_Value varchar(50));

create table Config_STTRates (
    STTRates_ID serial primary key, STTRates_CompanyID varchar(20), STTRates_ExchangeSegmentID varchar(20),
    STTRates_ChargeGroupID varchar(20), STTRates_DateFrom timestamp, STTRates_DateTo timestamp,
    STTRates_RateDelBuy numeric(18,4), STTRates_RateDelSale numeric(18,4), STTRates_RateSqr numeric(18,4),
    STTRates_OnAuction varchar(10), STTRates_RateFutBuy numeric(18,4), STTRates_RateFutSale numeric(18,4),
    STTRates_RateFutExp numeric(18,4), STTRates_OptBasis varchar(10), STTRates_RateOptBuy numeric(18,4),
    STTRates_RateOptSale numeric(18,4), STTRates_FSBasis varchar(10), STTRates_RateFS numeric(18,4),
    STTRates_ApplicableFor varchar(10), STTRates_GnAcCodeControl varchar(20), STTRates_GnAcCodeUnrealised varchar(20),
    STTRates_GnAcCodePro varchar(20), STTRates_CreateUser int, STTRates_CreateDateTime timestamp,
    STTRates_ModifyUser int, STTRates_ModifyDateTime timestamp,
    STTRates_RateDelBuyETF numeric(18,4), STTRates_RateDelSaleETF numeric(18,4), STTRates_RateSqrETF numeric(18,4),
    STTRates_RateFutBuyIX numeric(18,4), STTRates_RateFutSaleIX numeric(18,4), STTRates_RateFutExpIX numeric(18,4),
    STTRates_OptBasisIX varchar(10), STTRates_RateOptBuyIX numeric(18,4), STTRates_RateOptSaleIX numeric(18,4),
    STTRates_FSBasisIX varchar(10), STTRates_RateFSIX numeric(18,4));
create table Config_STTRates_Log (like Config_STTRates, STTRates_Status char(1));
alter table Config_STTRates_Log alter STTRates_ID drop default;

create table Config_SBC (
    SBC_ID serial primary key, SBC_CompanyID varchar(20), SBC_ExchangeSegmentID varchar(20), SBC_ChargeGroupID varchar(20),
    SBC_DateFrom timestamp, SBC_DateTo timestamp, SBC_Rate numeric(18,4), SBC_STApplicable varchar(10),
    SBC_ApplicableFor varchar(10), SBC_GnAcCode varchar(20), SBC_SbAcCode varchar(20), SBC_GnAcCodeST varchar(20),
    SBC_SbAcCodeST varchar(20), SBC_CreateUser int, SBC_CreateDate timestamp, SBC_ModifyUser int,
    SBC_ModifyDateTime timestamp, SBC_RateOPT numeric(18,4));
create table Config_SBC_Log (like Config_SBC, SBC_Status char(1));
alter table Config_SBC_Log alter SBC_ID drop default;

create table Master_Products (Products_ID serial primary key, Products_Name varchar(100), Products_ISIN varchar(12),
    Products_BseScripCode varchar(10), Products_BseSymbol varchar(20), Products_ModifyUser int, Products_ModifyDateTime timestamp);

create table Master_NsdlClients (nc_DpId varchar(8), nc_ClientId varchar(8), nc_Name varchar(100));
create table Trans_NsdlOfflineBatch (ob_ID serial primary key, ob_DpId varchar(8), ob_CompanyId varchar(20),
    ob_BatchNo int, ob_ClientId varchar(8), ob_ISIN varchar(12), ob_Quantity numeric(18,3), ob_ExecutionDate date,
    ob_TransactionDate date, ob_EnteredBy int, ob_EntryUserRole varchar(5), ob_CreateDateTime timestamp default localtimestamp);

create table tbl_master_contact (cnt_internalId varchar(20) primary key, cnt_firstName varchar(100), cnt_lastName varchar(100),
    cnt_branchid int, cnt_ucc varchar(20), cnt_pan varchar(10));
create table tbl_master_contactDP (dp_contactId varchar(20), dp_dpId varchar(8), dp_clientId varchar(16), dp_poa varchar(1));
create table tbl_master_groupmaster (gpm_id int primary key, gpm_Description varchar(100), gpm_Type varchar(50));
create table tbl_trans_group (grp_contactid varchar(20), grp_groupmaster int);
create table Trans_ExportFiles (ExportFiles_ID serial primary key, ExportFiles_Segment int, ExportFiles_Type varchar(50),
    ExportFiles_Name varchar(200), ExportFiles_BatchNumber int, ExportFiles_Path varchar(300), ExportFiles_CreateUser int,
    ExportFiles_CreateDateTime timestamp);
