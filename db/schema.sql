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

-- Clients and fund managers.
create table tbl_master_contact (cnt_internalId varchar(10) primary key, cnt_name varchar(100), cnt_contactType varchar(2));

-- Market rates of the customers' trades (management/mktratechange.aspx).
create table Master_Equity (Equity_SeriesID int primary key, Equity_ExchSegmentID int, Equity_TickerSymbol varchar(30));
create table Trans_CustomerTrades (
    CustTransactionID serial primary key,
    CustomerTrades_CustomerID varchar(10),
    CustomerTrades_CompanyID varchar(10),
    CustomerTrades_SegmentID int,
    CustomerTrades_SettlementNumber varchar(7),
    CustomerTrades_SettlementType char(1),
    CustomerTrades_TradeDate timestamp,
    CustomerTrades_SeriesID int,
    CustomerTrades_Quantity numeric(18,4),
    CustomerTrades_MarketRate numeric(18,4),
    CustomerTrades_MarketValue numeric(18,4),
    CustomerTrades_ExchangeTradesID int
);

-- TYPE 'SELECT': table 0 is the status: '3' no such settlement in the segment, '1' no trade of
-- the series in product (comma-separated ids) on the date, '2' with table 1 the trades; table 0 is
-- empty when the date is not within the settlement.
-- TYPE 'UPDATE': allmktratedate holds the grid's rows as XML; writes each trade's rate and value.
create function Sp_MKtRateChangeCM(segment int, companyid varchar, date timestamp default null, settno varchar default null,
    setttype varchar default null, product text default null, type varchar default 'SELECT', allmktratedate text default null)
returns setof refcursor language plpgsql as $$
declare
    status refcursor := 'status';
    trades refcursor := 'trades';
    n int;
begin
    if type = 'UPDATE' then
        update Trans_CustomerTrades t set CustomerTrades_MarketRate = x.rate, CustomerTrades_MarketValue = x.value
        from (select (xpath('/Table/CustTransactionID/text()', r))[1]::text::int as id, (xpath('/Table/MktRate/text()', r))[1]::text::numeric as rate,
                     (xpath('/Table/MktValue/text()', r))[1]::text::numeric as value
              from unnest(xpath('/NewDataSet/Table', allmktratedate::xml)) r) x
        where t.CustTransactionID = x.id and t.CustomerTrades_CompanyID = companyid;
        get diagnostics n = row_count;
        perform set_config('sqlserver.rowcount', n::text, true);
        return;
    end if;
    if not exists (select from Master_Settlements where settlements_Number = settno and settlements_TypeSuffix = setttype
                   and Settlements_ExchangeSegmentID = segment) then
        open status for select '3' as status;
    elsif not exists (select from Master_Settlements where settlements_Number = settno and settlements_TypeSuffix = setttype
                      and Settlements_ExchangeSegmentID = segment and date::date between Settlements_StartDateTime::date and Settlements_EndDateTime::date) then
        open status for select '2' as status where false;
    elsif not exists (select from Trans_CustomerTrades where CustomerTrades_CompanyID = companyid and CustomerTrades_SegmentID = segment
                      and CustomerTrades_SettlementNumber = settno and CustomerTrades_SettlementType = setttype
                      and CustomerTrades_TradeDate::date = date::date and CustomerTrades_SeriesID = any (string_to_array(product, ',')::int[])) then
        open status for select '1' as status;
    else
        open status for select '2' as status;
        open trades for
            select t.CustTransactionID, c.cnt_name as ClientName, e.Equity_TickerSymbol as Series,
                   t.CustomerTrades_Quantity::text as UnitPriceQuantity, t.CustomerTrades_MarketRate::text as UnitPric,
                   t.CustomerTrades_MarketValue::text as MarketValue, t.CustomerTrades_ExchangeTradesID as ExchangeTradesID
            from Trans_CustomerTrades t join tbl_master_contact c on c.cnt_internalId = t.CustomerTrades_CustomerID
                 join Master_Equity e on e.Equity_SeriesID = t.CustomerTrades_SeriesID
            where t.CustomerTrades_CompanyID = companyid and t.CustomerTrades_SegmentID = segment
              and t.CustomerTrades_SettlementNumber = settno and t.CustomerTrades_SettlementType = setttype
              and t.CustomerTrades_TradeDate::date = date::date and t.CustomerTrades_SeriesID = any (string_to_array(product, ',')::int[])
            order by t.CustTransactionID;
        return next status;
        return next trades;
        return;
    end if;
    return next status;
end $$;
