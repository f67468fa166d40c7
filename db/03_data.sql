-- The master rows without which the pages cannot open: the company, its exchange segments, the
-- charge groups, the accounts and the page access of user 1.
set search_path = dbo;
insert into tbl_master_company values ('COR0000001', 'Demo Broking Ltd');
insert into tbl_master_segment values (1, 'NSE - CM'), (2, 'NSE - FO'), (3, 'MCX - ZZ');
insert into tbl_master_companyExchange values ('1', 'COR0000001', 'NSE', 'CM'), ('2', 'COR0000001', 'NSE', 'FO'),
    ('3', 'COR0000001', 'MCX', 'ZZ');
insert into Master_ChargeGroup values ('CG01', 'Retail', '2'), ('CG02', 'Institutional', '2'), ('BK01', 'Brokerage', '1');
insert into Master_MainAccount values ('SYSTM00001', 'STT Payable', 'None'), ('SYSTM00002', 'Sundry Clients', 'Custom');
insert into Master_SubAccount values ('SYSTM00002', 'CL01', 'Client One'), ('SYSTM00002', 'CL02', 'Client Two');
insert into tbl_trans_PageAccess values (1, 'UpdateBseSymbol.aspx');
