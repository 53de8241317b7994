-- Tables and procedures of the back office that the pages call (PostgreSQL, behind the SQL Server
-- stand-in; a procedure is a function named as the code calls it, see stubs/sqlserver/Program.cs).

-- Users, their groups and the pages each group may open (DBEngine.Call_CheckPageaccessebility).
create table tbl_master_userGroup (grp_id int primary key, grp_name varchar(50));
create table tbl_master_user (
    user_id int primary key,
    user_name varchar(100),
    user_group int references tbl_master_userGroup,
    User_EntryProfile varchar(10)
);
create table tbl_master_page (page_id int primary key, page_file varchar(100));
create table tbl_trans_pageAccess (access_groupId int references tbl_master_userGroup, access_pageId int references tbl_master_page);

-- Companies, exchange segments and the segments each company trades in.
create table tbl_master_company (cmp_internalid varchar(10) primary key, cmp_name varchar(100));
create table tbl_master_segment (seg_id int primary key, seg_name varchar(50));
create table tbl_master_companyExchange (exch_compId varchar(10), exch_segmentId int);

create table Master_Settlements (
    settlements_Number varchar(7),
    settlements_TypeSuffix char(1),
    Settlements_ExchangeSegmentID int,
    Settlements_StartDateTime timestamp,
    Settlements_FundsPayin timestamp,
    Settlements_EndDateTime timestamp
);

-- The IFS codes the start page offers.
create table tbl_master_ifs (ifs_code varchar(50) primary key, ifs_name varchar(100));

-- Stamp duty rates (management/Stamp/FORates.aspx).
create table Config_StampRates (
    StampRates_ID serial primary key,
    StampRates_CompanyID varchar(10),
    StampRates_ExchangeSegmentID int,
    StampRates_ChargeGroupID varchar(20),
    StampRates_DateFrom timestamp,
    StampRates_DateTo timestamp,
    StampRates_RateDelBuy numeric(18,6),
    StampRates_RateDelSale numeric(18,6),
    StampRates_RateSqr numeric(18,6),
    StampRates_OnAuction varchar(3),
    StampRates_RateFutBuy numeric(18,6),
    StampRates_RateFutSale numeric(18,6),
    StampRates_RateFutExp numeric(18,6),
    StampRates_OptBasis varchar(10),
    StampRates_RateOptBuy numeric(18,6),
    StampRates_RateOptSale numeric(18,6),
    StampRates_FSBasis varchar(10),
    StampRates_RateFS numeric(18,6),
    StampRates_ApplicableFor varchar(10),
    StampRates_GnAcCodeControl varchar(20),
    StampRates_GnAcCodeUnrealised varchar(20),
    StampRates_GnAcCodePro varchar(20),
    StampRates_CreateUser int,
    StampRates_CreateDateTime timestamp,
    StampRates_ModifyUser int,
    StampRates_ModifyDateTime timestamp,
    StampRates_Status char(1),
    StampRates_RateDelBuyETF numeric(18,6),
    StampRates_RateDelSaleETF numeric(18,6),
    StampRates_RateSqrETF numeric(18,6),
    StampRates_RateFutBuyIX numeric(18,6),
    StampRates_RateFutSaleIX numeric(18,6),
    StampRates_RateFutExpIX numeric(18,6),
    StampRates_OptBasisIX varchar(10),
    StampRates_RateOptBuyIX numeric(18,6),
    StampRates_RateOptSaleIX numeric(18,6),
    StampRates_FSBasisIX varchar(10),
    StampRates_RateFSIX numeric(18,6)
);
