-- The stored procedures and functions the pages call. Each result set is an INOUT refcursor, in
-- the order the callers read them; an output parameter is an INOUT parameter of its name.
set search_path = dbo;

create function GetGlobalSettingsValue(segment text, name text) returns int language sql stable as
$$ select coalesce((select GS_Value::int from Config_GlobalSettings where GS_SegmentID = segment and GS_Name = name limit 1), 0) $$;

create procedure SttRateInsert(STTRates_CompanyID text, STTRates_ExchangeSegmentID text, STTRates_DateFrom timestamp,
    STTRates_RateDelBuy numeric, STTRates_RateDelSale numeric, STTRates_RateSqr numeric, STTRates_RateDelBuyETF numeric,
    STTRates_RateDelSaleETF numeric, STTRates_RateSqrETF numeric, STTRates_OnAuction text, STTRates_RateFutBuy numeric,
    STTRates_RateFutSale numeric, STTRates_RateOptBuy numeric, STTRates_RateFS numeric, STTRates_RateFutExp numeric,
    STTRates_RateOptSale numeric, STTRates_FSBasis text, STTRates_OptBasis text, STTRates_RateFutBuyIX numeric,
    STTRates_RateFutSaleIX numeric, STTRates_RateOptBuyIX numeric, STTRates_RateFSIX numeric, STTRates_RateFutExpIX numeric,
    STTRates_RateOptSaleIX numeric, STTRates_FSBasisIX text, STTRates_OptBasisIX text, STTRates_ApplicableFor text,
    STTRates_GnAcCodeControl text, STTRates_GnAcCodeUnrealised text, STTRates_GnAcCodePro text, STTRates_CreateUser int,
    STTRates_CreateDateTime timestamp, STTRates_ModifyUser int, STTRates_ChargeGroupID text, inout ResultId bigint)
language plpgsql as $$
begin
    insert into Config_STTRates (STTRates_CompanyID, STTRates_ExchangeSegmentID, STTRates_DateFrom, STTRates_RateDelBuy,
        STTRates_RateDelSale, STTRates_RateSqr, STTRates_RateDelBuyETF, STTRates_RateDelSaleETF, STTRates_RateSqrETF,
        STTRates_OnAuction, STTRates_RateFutBuy, STTRates_RateFutSale, STTRates_RateOptBuy, STTRates_RateFS, STTRates_RateFutExp,
        STTRates_RateOptSale, STTRates_FSBasis, STTRates_OptBasis, STTRates_RateFutBuyIX, STTRates_RateFutSaleIX,
        STTRates_RateOptBuyIX, STTRates_RateFSIX, STTRates_RateFutExpIX, STTRates_RateOptSaleIX, STTRates_FSBasisIX,
        STTRates_OptBasisIX, STTRates_ApplicableFor, STTRates_GnAcCodeControl, STTRates_GnAcCodeUnrealised, STTRates_GnAcCodePro,
        STTRates_CreateUser, STTRates_CreateDateTime, STTRates_ModifyUser, STTRates_ChargeGroupID)
    values (STTRates_CompanyID, STTRates_ExchangeSegmentID, STTRates_DateFrom, STTRates_RateDelBuy,
        STTRates_RateDelSale, STTRates_RateSqr, STTRates_RateDelBuyETF, STTRates_RateDelSaleETF, STTRates_RateSqrETF,
        STTRates_OnAuction, STTRates_RateFutBuy, STTRates_RateFutSale, STTRates_RateOptBuy, STTRates_RateFS, STTRates_RateFutExp,
        STTRates_RateOptSale, STTRates_FSBasis, STTRates_OptBasis, STTRates_RateFutBuyIX, STTRates_RateFutSaleIX,
        STTRates_RateOptBuyIX, STTRates_RateFSIX, STTRates_RateFutExpIX, STTRates_RateOptSaleIX, STTRates_FSBasisIX,
        STTRates_OptBasisIX, STTRates_ApplicableFor, STTRates_GnAcCodeControl, STTRates_GnAcCodeUnrealised, STTRates_GnAcCodePro,
        STTRates_CreateUser, STTRates_CreateDateTime, STTRates_ModifyUser, STTRates_ChargeGroupID)
    returning STTRates_ID into ResultId;
end $$;

-- @SBC_OptRate is stored as SBC_RateOPT.
create procedure SBCInsert(SBC_CompanyID text, SBC_ExchangeSegmentID text, SBC_DateFrom timestamp, SBC_ApplicableFor text,
    SBC_Rate numeric, SBC_GnAcCode text, SBC_GnAcCodeST text, SBC_SbAcCode text, SBC_SbAcCodeST text, SBC_STApplicable text,
    SBC_CreateUser int, SBC_CreateDate timestamp, SBC_ModifyUser int, SBC_ChargeGroupID text, SBC_OptRate numeric)
language sql as $$
    insert into Config_SBC (SBC_CompanyID, SBC_ExchangeSegmentID, SBC_DateFrom, SBC_ApplicableFor, SBC_Rate, SBC_GnAcCode,
        SBC_GnAcCodeST, SBC_SbAcCode, SBC_SbAcCodeST, SBC_STApplicable, SBC_CreateUser, SBC_CreateDate, SBC_ModifyUser,
        SBC_ChargeGroupID, SBC_RateOPT)
    values (SBC_CompanyID, SBC_ExchangeSegmentID, SBC_DateFrom, SBC_ApplicableFor, SBC_Rate, SBC_GnAcCode,
        SBC_GnAcCodeST, SBC_SbAcCode, SBC_SbAcCodeST, SBC_STApplicable, SBC_CreateUser, SBC_CreateDate, SBC_ModifyUser,
        SBC_ChargeGroupID, SBC_OptRate)
$$;

-- FilePath: BSE's scrip list, one scrip a line, comma-separated: scrip code, scrip id, scrip name,
-- ISIN. A line whose scrip code is not a number (the heading) is skipped. The products with that
-- ISIN get the scrip code and id; answers the message, then the scrips that match no product.
create procedure Update_BSE_Scrips(Module text, FilePath text, ModifyUser text, inout message refcursor, inout unmatched refcursor)
language plpgsql as $$
declare updated int;
begin
    create temp table bse_scrips on commit drop as
    select trim(f[1]) as ScripCode, trim(f[2]) as ScripId, trim(f[3]) as ScripName, upper(trim(f[4])) as ISIN
    from (select string_to_array(line, ',') f from regexp_split_to_table(pg_read_file(FilePath), E'\r?\n') line) l
    where trim(f[1]) ~ '^[0-9]+$';
    update Master_Products p set Products_BseScripCode = s.ScripCode, Products_BseSymbol = s.ScripId,
        Products_ModifyUser = ModifyUser::int, Products_ModifyDateTime = localtimestamp
    from bse_scrips s where p.Products_ISIN = s.ISIN;
    get diagnostics updated = row_count;
    open message for select updated || ' product(s) updated with their BSE scrip code.' as Message;
    open unmatched for select s.ScripCode as "Scrip Code", s.ScripId as "Scrip Id", s.ScripName as "Scrip Name", s.ISIN as "ISIN" from bse_scrips s
        where not exists (select 1 from Master_Products p where p.Products_ISIN = s.ISIN) order by s.ScripCode;
end $$;

create procedure check_NSDLOfflineBatch(DpId text, ClientId int, BatchNo int, ExecutionDate text, inout batch refcursor)
language plpgsql as $$
begin
    open batch for select * from Trans_NsdlOfflineBatch where ob_DpId = DpId and ob_ClientId = lpad(ClientId::text, 8, '0')
        and ob_BatchNo = BatchNo and ob_ExecutionDate = ExecutionDate::date;
end $$;

-- FilePath: the NSDL offline batch file, fixed width. Line 1 is the header (depository id at
-- 16-23). Each detail line: batch number 0-7, client id 34-41, ISIN 42-53, quantity 54-68 (in
-- thousandths), execution date 98-105 as yyyyMMdd (positions from 0). A line whose client is not
-- a client of DpId is rejected with its reason; the others are stored.
create procedure Import_NsdlOfflineBatch(Module text, FilePath text, DpId text, CompanyId text, EnteredBy int,
    EntryUserRole text, TransactionDate text, inout InsertedRecords int, inout rejected refcursor)
language plpgsql as $$
begin
    create temp table nsdl_lines on commit drop as
    select line, substr(line, 1, 8) as BatchNo, substr(line, 35, 8) as ClientId, trim(substr(line, 43, 12)) as ISIN,
        substr(line, 55, 15) as Quantity, substr(line, 99, 8) as ExecutionDate
    from regexp_split_to_table(pg_read_file(FilePath), E'\r?\n') with ordinality l(line, n) where n > 1 and trim(line) <> '';
    insert into Trans_NsdlOfflineBatch (ob_DpId, ob_CompanyId, ob_BatchNo, ob_ClientId, ob_ISIN, ob_Quantity, ob_ExecutionDate,
        ob_TransactionDate, ob_EnteredBy, ob_EntryUserRole)
    select DpId, CompanyId, l.BatchNo::int, l.ClientId, l.ISIN, l.Quantity::numeric / 1000, to_date(l.ExecutionDate, 'YYYYMMDD'),
        to_date(TransactionDate, 'DD/MM/YYYY'), EnteredBy, EntryUserRole
    from nsdl_lines l where exists (select 1 from Master_NsdlClients c where c.nc_DpId = DpId and c.nc_ClientId = l.ClientId);
    get diagnostics InsertedRecords = row_count;
    open rejected for select l.line as "RejectedLine", 'Client ' || l.ClientId || ' is not a client of ' || DpId as "Reason"
        from nsdl_lines l where not exists (select 1 from Master_NsdlClients c where c.nc_DpId = DpId and c.nc_ClientId = l.ClientId);
end $$;

create procedure sp_Insert_ExportFiles(segid int, file_type text, file_name text, userid int, batch_number int, file_path text)
language sql as $$
    insert into Trans_ExportFiles (ExportFiles_Segment, ExportFiles_Type, ExportFiles_Name, ExportFiles_BatchNumber,
        ExportFiles_Path, ExportFiles_CreateUser, ExportFiles_CreateDateTime)
    values (segid, file_type, file_name, batch_number, file_path, userid, localtimestamp)
$$;

-- ClientsID: the quoted, comma-separated client ids ('CL01','CL02'). Answers the file's name and
-- batch number (the segment's next "Demat Batch"), then a line a demat account of those clients.
create procedure SpiceRegistration(date timestamp, segment int, companyid text, MasterSegment text, ClientsID text,
    inout fileinfo refcursor, inout lines refcursor)
language plpgsql as $$
declare batch int := (select count(*) + 1 from Trans_ExportFiles where ExportFiles_Segment = segment and ExportFiles_Type = 'Demat Batch');
begin
    open fileinfo for select 'DEMATBATCH_' || to_char(SpiceRegistration.date, 'YYYYMMDD') || '_' || batch || '.txt' as filename1, batch as rowno;
    open lines for select c.cnt_internalId, d.dp_dpId, d.dp_clientId, c.cnt_firstName, c.cnt_lastName, c.cnt_pan
        from tbl_master_contact c join tbl_master_contactDP d on d.dp_contactId = c.cnt_internalId
        where c.cnt_internalId = any (string_to_array(replace(ClientsID, '''', ''), ','))
        order by c.cnt_internalId;
end $$;
