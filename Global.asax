<%@ Application Language="C#" ClassName="BackOfficeApplication" Inherits="ASP.global_asax" %>
