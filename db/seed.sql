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

insert into tbl_master_contact values ('CL00000001', 'Meera Iyer', 'CL'), ('CL00000002', 'Rahul Khanna', 'CL'),
    ('FM00000001', 'Vikram Shah', 'FM'), ('FM00000002', 'Nisha Menon', 'FM'), ('FM00000003', 'Arjun Das', 'FM');

insert into Master_Equity values (1, 1, 'INFY'), (2, 1, 'RELIANCE'), (3, 1, 'TCS'), (4, 2, 'NIFTY26DECFUT');
insert into Trans_CustomerTrades (CustomerTrades_CustomerID, CustomerTrades_CompanyID, CustomerTrades_SegmentID, CustomerTrades_SettlementNumber,
    CustomerTrades_SettlementType, CustomerTrades_TradeDate, CustomerTrades_SeriesID, CustomerTrades_Quantity, CustomerTrades_MarketRate,
    CustomerTrades_MarketValue, CustomerTrades_ExchangeTradesID) values
    ('CL00000001', 'COR0000001', 1, '2026241', 'N', '2026-12-11 10:15', 1, 40, 1512.5, 60500, 9001),
    ('CL00000002', 'COR0000001', 1, '2026241', 'N', '2026-12-11 11:05', 1, 10, 1510, 15100, 9002),
    ('CL00000001', 'COR0000001', 1, '2026241', 'N', '2026-12-11 12:30', 2, 25, 2875.125, 71878.125, 9003),
    ('CL00000002', 'COR0000001', 1, '2026241', 'N', '2026-12-11 14:45', 3, 5, 3990, 19950, 9004);

insert into Master_ChargeGroup values ('CG01', 'Retail', '2'), ('CG02', 'Institutional', '2'), ('CG03', 'Brokerage slab', '1');
insert into Master_MainAccount values ('SYSTM00041', 'Stamp duty payable'), ('SYSTM00042', 'Stamp duty unrealised'), ('SYSTM00043', 'Stamp duty pro');
insert into Config_StampRates (StampRates_CompanyID, StampRates_ExchangeSegmentID, StampRates_ChargeGroupID, StampRates_DateFrom,
    StampRates_RateDelBuy, StampRates_RateDelSale, StampRates_RateSqr, StampRates_OnAuction, StampRates_OptBasis, StampRates_FSBasis,
    StampRates_ApplicableFor, StampRates_GnAcCodeControl, StampRates_GnAcCodeUnrealised, StampRates_GnAcCodePro, StampRates_CreateUser,
    StampRates_CreateDateTime, StampRates_Status, StampRates_OptBasisIX, StampRates_FSBasisIX)
values ('COR0000001', 1, 'CG02', '2026-04-01', 0.015, 0, 0.003, 'No', 'Premium', 'Settlement', 'All', 'SYSTM00041', 'SYSTM00042', 'SYSTM00043',
    1, '2026-04-01 09:00', 'A', 'Premium', 'Settlement');

insert into Trans_FundManager (FundManager_Company, FundManager_Segment, FundManager_IfsCode, FundManager_FMID, FundManager_DateFrom,
    FundManager_DateTo, FundManager_CreateUser, FundManager_CreateDateTime)
values ('COR0000001', 1, 'IFS0000001', 'FM00000001', '2026-01-01', '2026-12-31', 1, '2026-01-01 09:00');
