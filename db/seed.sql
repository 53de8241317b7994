-- A small data set to sign in and work with.
insert into tbl_master_userGroup values (1, 'Back office'), (2, 'Guests');
insert into tbl_master_user values (1, 'Asha Rao', 1, 'F'), (2, 'Guest User', 2, 'V');
insert into tbl_master_page values (1, 'mktratechange.aspx'), (2, 'IFS_FundManagers.aspx'), (3, 'Import_cdslBODetails.aspx'), (4, 'FORates.aspx'), (5, 'dgcx.aspx');
insert into tbl_trans_pageAccess select 1, page_id from tbl_master_page;

insert into tbl_master_company values ('COR0000001', 'Sunrise Securities Ltd'), ('COR0000002', 'Harbour Capital Pvt Ltd');
insert into tbl_master_segment values (1, 'NSE-CM'), (2, 'NSE-FO'), (3, 'BSE-CM');
insert into tbl_master_companyExchange values ('COR0000001', 1), ('COR0000001', 2);

insert into Master_Settlements values
    ('2026240', 'N', 1, '2026-12-10', '2026-12-11', '2026-12-10 23:59:59'),
    ('2026241', 'N', 1, '2026-12-11', '2026-12-14', '2026-12-11 23:59:59');

insert into tbl_master_ifs values ('IFS0000001', 'Growth Fund Scheme'), ('IFS0000002', 'Income Fund Scheme');
