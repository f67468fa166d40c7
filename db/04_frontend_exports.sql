-- The front-end exports (ODIN, NEAT, TAW): client, holding, position and limit data, and the
-- procedures behind management/frontendexports_ODIN.aspx.
set search_path = dbo;

create table tbl_master_branch (branch_id int primary key, branch_code varchar(20), branch_description varchar(100));
create table tbl_master_contactExchange (crg_cntID varchar(20), crg_exchange varchar(20), crg_tcode varchar(20));
create table Trans_DematHolding (dh_contactId varchar(20), dh_date date, dh_isin varchar(12), dh_quantity numeric(18,3),
    dh_pledged numeric(18,3), dh_settlement varchar(5));
create table Trans_ClientLimit (cl_contactId varchar(20), cl_exchange varchar(20), cl_limit numeric(18,2));
create table Trans_Positions (pos_contactId varchar(20), pos_date date, pos_exchange varchar(20), pos_symbol varchar(30),
    pos_buyqty int, pos_sellqty int, pos_price numeric(18,2));

-- The clients of a selection: by branch or by group, 'ALL' or a comma-separated id list; clients
-- 'ALL', 'POA' (with a power of attorney) or a quoted list ('CL01','CL02').
create function OdinClients(GroupBy text, Groups text, Branches text, Clients text) returns setof varchar language sql stable as $$
    select c.cnt_internalId from tbl_master_contact c
    where c.cnt_internalId like 'CL%'
      and (Clients = 'ALL' or (Clients = 'POA' and exists (select 1 from tbl_master_contactDP d where d.dp_contactId = c.cnt_internalId and d.dp_poa = 'Y'))
           or c.cnt_internalId = any (string_to_array(replace(Clients, '''', ''), ',')))
      and (upper(GroupBy) not like 'BRANCH%' or Branches = 'ALL' or c.cnt_branchid::text = any (string_to_array(Branches, ',')))
      and (upper(GroupBy) like 'BRANCH%' or exists (select 1 from tbl_trans_group g where g.grp_contactid = c.cnt_internalId
           and (Groups = 'ALL' or g.grp_groupmaster::text = any (string_to_array(Groups, ',')))))
$$;

-- The exchanges ('NSE - CM') of the selected segments: 'ALL' or a comma-separated list of exch_internalId.
create function OdinExchanges(Segments text) returns setof varchar language sql stable as $$
    select exch_exchId || ' - ' || exch_segmentId from tbl_master_companyExchange
    where Segments = 'ALL' or exch_internalId = any (string_to_array(Segments, ','))
$$;

-- Answers the rows of the export, then its file row (filename, date, record: the file's next
-- number); export 10 adds the exchanges, and TAW_POS answers the clients, the limits, then the file row.
create procedure Export_FrontEnd(SelectedGroupBy text, SelectedGroupType text, SelectedBranch text, SelectedSegments text,
    SelectedClient text, FinYear text, CompanyID text, Format text, ExportType text, TAWType text, ExportDate timestamp,
    inout t0 refcursor, inout t1 refcursor, inout t2 refcursor)
language plpgsql as $$
declare name text;
begin
    create temp table odin_clients on commit drop as
        select c.*, b.branch_code from tbl_master_contact c left join tbl_master_branch b on b.branch_id = c.cnt_branchid
        where c.cnt_internalId in (select OdinClients(SelectedGroupBy, SelectedGroupType, SelectedBranch, SelectedClient));
    create temp table odin_exchanges on commit drop as
        select x.*, c.cnt_ucc, c.cnt_firstName from tbl_master_contactExchange x join odin_clients c on c.cnt_internalId = x.crg_cntID
        where x.crg_exchange in (select OdinExchanges(SelectedSegments));
    name := case when Format = 'TAW' and TAWType = 'TAW_POS' then 'RMSLIMIT' when Format in ('NEAT', 'TAW') then 'CLIENTMASTER'
        else case ExportType when '0' then 'UCIADD' when '1' then 'UCIMOD' when '2' then 'UCI' when '4' then 'HOLDCOLL'
            when '5' then 'T1HOLD' when '8' then 'CLSEG' when '9' then 'CLPROD' when '10' then 'INVSEG' else 'FRONTEND' end end;
    if name not in ('INVSEG', 'RMSLIMIT') then
        t2 := null;
    end if;
    if name = 'RMSLIMIT' then
        open t0 for select cnt_ucc, cnt_firstName from odin_clients order by cnt_ucc;
        open t1 for select c.cnt_ucc, l.cl_exchange, l.cl_limit from Trans_ClientLimit l join odin_clients c on c.cnt_internalId = l.cl_contactId
            where l.cl_exchange in (select OdinExchanges(SelectedSegments)) order by c.cnt_ucc, l.cl_exchange;
    elsif name = 'CLIENTMASTER' then
        open t0 for select cnt_ucc, cnt_firstName, cnt_lastName, cnt_pan, branch_code from odin_clients where cnt_ucc is not null order by cnt_ucc;
    elsif name in ('UCIADD', 'UCIMOD', 'UCI') then
        open t0 for select cnt_ucc as ucc, cnt_firstName, cnt_lastName, cnt_pan, branch_code as branchcode from odin_clients order by cnt_internalId;
    elsif name = 'INVSEG' then
        open t0 for select crg_tcode as ucccode, crg_exchange, cnt_firstName from odin_exchanges order by crg_tcode, crg_exchange;
        open t2 for select distinct crg_exchange as exchange from odin_exchanges order by 1;
    elsif name in ('HOLDCOLL', 'T1HOLD') then
        open t0 for select c.cnt_ucc, h.dh_isin, h.dh_quantity, h.dh_pledged from Trans_DematHolding h join odin_clients c on c.cnt_internalId = h.dh_contactId
            where h.dh_date = ExportDate::date and (name = 'HOLDCOLL' or h.dh_settlement = 'T1') order by c.cnt_ucc, h.dh_isin;
    elsif name = 'CLSEG' then
        open t0 for select cnt_ucc, crg_exchange, 'Y' as active from odin_exchanges order by cnt_ucc, crg_exchange;
    elsif name = 'CLPROD' then
        open t0 for select cnt_ucc, crg_exchange, case when crg_exchange like '% - CM' then 'CNC' else 'NRML' end as product
            from odin_exchanges order by cnt_ucc, crg_exchange;
    else
        open t0 for select cnt_ucc from odin_clients where false;
    end if;
    if name = 'RMSLIMIT' then
        open t2 for select name as filename, to_char(ExportDate, 'DDMMYYYY') as date,
            (select count(*) + 1 from Trans_ExportFiles where ExportFiles_Name = name) as record;
    else
        open t1 for select name as filename, to_char(ExportDate, 'DDMMYYYY') as date,
            (select count(*) + 1 from Trans_ExportFiles where ExportFiles_Name = name) as record;
    end if;
end $$;

-- The positions on PositionDate of the chosen clients: ClientId 'ALL', 'POA' or a quoted list;
-- GrpType 'BRANCH', 'BRANCHGROUP' or a group type, GrpId 'ALL' or a list; SegmentID 'ALL' or a list.
create procedure Export_OdinManualPosition(CompanyID text, ClientId text, PositionDate timestamp, GrpType text, GrpId text,
    SegmentID text, inout positions refcursor)
language plpgsql as $$
begin
    open positions for select c.cnt_ucc as "ClientCode", p.pos_exchange as "Exchange", p.pos_symbol as "Symbol", p.pos_buyqty as "BuyQty",
        p.pos_sellqty as "SellQty", p.pos_buyqty - p.pos_sellqty as "NetQty", p.pos_price as "Price"
    from Trans_Positions p join tbl_master_contact c on c.cnt_internalId = p.pos_contactId
    where p.pos_date = PositionDate::date and p.pos_exchange in (select OdinExchanges(SegmentID))
      and c.cnt_internalId in (select OdinClients(GrpType, GrpId, GrpId, ClientId))
      and (upper(GrpType) like 'BRANCH%' or GrpId <> 'ALL' or exists (select 1 from tbl_trans_group g join tbl_master_groupmaster m
           on m.gpm_id = g.grp_groupmaster where g.grp_contactid = c.cnt_internalId and m.gpm_Type = GrpType))
    order by c.cnt_ucc, p.pos_symbol;
end $$;
