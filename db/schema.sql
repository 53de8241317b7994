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

create table Config_StampRates_Log (
    Log_ID serial primary key,
    StampRates_ID int, StampRates_CompanyID varchar(10), StampRates_ExchangeSegmentID int, StampRates_ChargeGroupID varchar(20),
    StampRates_DateFrom timestamp, StampRates_DateTo timestamp, StampRates_RateDelBuy numeric(18,6), StampRates_RateDelSale numeric(18,6),
    StampRates_RateSqr numeric(18,6), StampRates_OnAuction varchar(3), StampRates_RateFutBuy numeric(18,6), StampRates_RateFutSale numeric(18,6),
    StampRates_RateFutExp numeric(18,6), StampRates_OptBasis varchar(10), StampRates_RateOptBuy numeric(18,6), StampRates_RateOptSale numeric(18,6),
    StampRates_FSBasis varchar(10), StampRates_RateFS numeric(18,6), StampRates_ApplicableFor varchar(10), StampRates_GnAcCodeControl varchar(20),
    StampRates_GnAcCodeUnrealised varchar(20), StampRates_GnAcCodePro varchar(20), StampRates_CreateUser int, StampRates_CreateDateTime timestamp,
    StampRates_ModifyUser int, StampRates_ModifyDateTime timestamp, StampRates_Status char(1), StampRates_RateDelBuyETF numeric(18,6),
    StampRates_RateDelSaleETF numeric(18,6), StampRates_RateSqrETF numeric(18,6)
);

-- Charge groups (type 2: stamp duty groups) and the general ledger accounts rates post to.
create table Master_ChargeGroup (ChargeGroup_Code varchar(20) primary key, ChargeGroup_Name varchar(100), ChargeGroup_Type varchar(2));
create table Master_MainAccount (MainAccount_AccountCode varchar(20) primary key, MainAccount_Name varchar(100));

-- Adds a row of rates; ResultId is its id.
create function StampRateInsert(StampRates_CompanyID varchar, StampRates_ExchangeSegmentID int, StampRates_DateFrom timestamp,
    StampRates_RateDelBuy numeric, StampRates_RateDelSale numeric, StampRates_RateSqr numeric, StampRates_RateDelBuyETF numeric,
    StampRates_RateDelSaleETF numeric, StampRates_RateSqrETF numeric, StampRates_OnAuction varchar, StampRates_RateFutBuy numeric,
    StampRates_RateFutSale numeric, StampRates_RateOptBuy numeric, StampRates_RateFS numeric, StampRates_RateFutExp numeric,
    StampRates_RateOptSale numeric, StampRates_FSBasis varchar, StampRates_OptBasis varchar, StampRates_RateFutBuyIX numeric,
    StampRates_RateFutSaleIX numeric, StampRates_RateOptBuyIX numeric, StampRates_RateFSIX numeric, StampRates_RateFutExpIX numeric,
    StampRates_RateOptSaleIX numeric, StampRates_FSBasisIX varchar, StampRates_OptBasisIX varchar, StampRates_ApplicableFor varchar,
    StampRates_GnAcCodeControl varchar, StampRates_GnAcCodeUnrealised varchar, StampRates_GnAcCodePro varchar, StampRates_CreateUser int,
    StampRates_CreateDateTime timestamp, StampRates_ModifyUser varchar, StampRates_ChargeGroupID varchar)
returns table (ResultId bigint) language sql as $$
    insert into Config_StampRates (StampRates_CompanyID, StampRates_ExchangeSegmentID, StampRates_DateFrom, StampRates_RateDelBuy,
        StampRates_RateDelSale, StampRates_RateSqr, StampRates_RateDelBuyETF, StampRates_RateDelSaleETF, StampRates_RateSqrETF,
        StampRates_OnAuction, StampRates_RateFutBuy, StampRates_RateFutSale, StampRates_RateOptBuy, StampRates_RateFS, StampRates_RateFutExp,
        StampRates_RateOptSale, StampRates_FSBasis, StampRates_OptBasis, StampRates_RateFutBuyIX, StampRates_RateFutSaleIX,
        StampRates_RateOptBuyIX, StampRates_RateFSIX, StampRates_RateFutExpIX, StampRates_RateOptSaleIX, StampRates_FSBasisIX,
        StampRates_OptBasisIX, StampRates_ApplicableFor, StampRates_GnAcCodeControl, StampRates_GnAcCodeUnrealised, StampRates_GnAcCodePro,
        StampRates_CreateUser, StampRates_CreateDateTime, StampRates_ModifyUser, StampRates_ChargeGroupID, StampRates_Status)
    values ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14, $15, $16, $17, $18, $19, $20, $21, $22, $23, $24, $25, $26,
        $27, $28, $29, $30, $31, $32, nullif($33, '')::int, $34, 'A')
    returning StampRates_ID;
$$;

-- Fund managers of an IFS (management/IFS_FundManagers.aspx); FundManager_FMID is a contact.
create table Trans_FundManager (
    FundManager_ID serial primary key,
    FundManager_Company varchar(10),
    FundManager_Segment int,
    FundManager_IfsCode varchar(50),
    FundManager_FMID varchar(10),
    FundManager_DateFrom timestamp,
    FundManager_DateTo timestamp,
    FundManager_CreateUser int,
    FundManager_CreateDateTime timestamp,
    FundManager_ModifyUser int,
    FundManager_ModifyDateTime timestamp
);

-- ACTION IFSFMFetch: the IFS's fund managers; IFSFMInsert, IFSFMEdit, IFSFMDelete change them.
create type FundManagerRow as (FundManager_ID int, FM varchar, FundManager_Name varchar, DateFrom timestamp, DateTo timestamp);
create function PRC_IFSFMINSERTUPDATEFETCHDELETE(ACTION varchar, FUNDMANAGER_ID int default null, FUNDMANAGER_COMPANY varchar default null,
    FUNDMANAGER_SEGMENT int default null, FUNDMANAGER_IFSCODE varchar default null, FUNDMANAGER_FMID varchar default null,
    FUNDMANAGER_DATEFROM timestamp default null, FUNDMANAGER_DATETO timestamp default null, UserId int default null)
returns setof FundManagerRow language plpgsql as $$
#variable_conflict use_variable
declare
    n int;
begin
    if ACTION = 'IFSFMFetch' then
        return query select f.FundManager_ID, f.FundManager_FMID, c.cnt_name, f.FundManager_DateFrom, f.FundManager_DateTo
            from Trans_FundManager f left join tbl_master_contact c on c.cnt_internalId = f.FundManager_FMID
            where f.FundManager_IfsCode = FUNDMANAGER_IFSCODE order by f.FundManager_ID;
        return;
    elsif ACTION = 'IFSFMInsert' then
        insert into Trans_FundManager (FundManager_Company, FundManager_Segment, FundManager_IfsCode, FundManager_FMID, FundManager_DateFrom,
            FundManager_DateTo, FundManager_CreateUser, FundManager_CreateDateTime)
        values (FUNDMANAGER_COMPANY, FUNDMANAGER_SEGMENT, FUNDMANAGER_IFSCODE, FUNDMANAGER_FMID, FUNDMANAGER_DATEFROM, FUNDMANAGER_DATETO, UserId, getdate());
    elsif ACTION = 'IFSFMEdit' then
        update Trans_FundManager f set FundManager_Company = FUNDMANAGER_COMPANY, FundManager_Segment = FUNDMANAGER_SEGMENT,
            FundManager_FMID = FUNDMANAGER_FMID, FundManager_DateFrom = FUNDMANAGER_DATEFROM,
            FundManager_DateTo = FUNDMANAGER_DATETO, FundManager_ModifyUser = UserId, FundManager_ModifyDateTime = getdate()
        where f.FundManager_ID = FUNDMANAGER_ID;
    elsif ACTION = 'IFSFMDelete' then
        delete from Trans_FundManager f where f.FundManager_ID = FUNDMANAGER_ID;
    end if;
    get diagnostics n = row_count;
    perform set_config('sqlserver.rowcount', n::text, true);
end $$;

-- CDSL beneficial owners (BO) and their signature bitmaps (management/Import_cdslBODetails.aspx).
create table Master_CdslBO (
    BO_ID varchar(16) primary key,
    BO_Name varchar(100),
    BO_PAN varchar(10),
    BO_Address varchar(200),
    BO_Module varchar(10),
    BO_ModifyUser int,
    BO_ModifyDateTime timestamp
);
create table Master_CdslBOSignature (
    BO_ID varchar(16),
    Signature_Type char(1),
    Signature_Path varchar(200),
    Signature_Module varchar(10),
    primary key (BO_ID, Signature_Type)
);

-- The text of an element's child, as ConvertDataTableToXML and DataSet.GetXml write a row.
create function xml_field(r xml, name text) returns text
    language sql immutable as $$ select (xpath('/*/' || name || '/text()', r))[1]::text $$;

-- FilePath: the DPA5 file made '|'-separated, a BO a line: BO id|name|PAN|address. Gives the BO ids.
create function SP_Import_DPA5(FilePath varchar, Module varchar, ModifyUser varchar) returns table (BO_ID varchar) language sql as $$
    insert into Master_CdslBO as b (BO_ID, BO_Name, BO_PAN, BO_Address, BO_Module, BO_ModifyUser, BO_ModifyDateTime)
    select f[1], f[2], f[3], f[4], Module, ModifyUser::int, getdate()
    from (select string_to_array(line, '|') as f from regexp_split_to_table(pg_read_file(FilePath), E'\r?\n') as line where trim(line) <> '') l
    on conflict (BO_ID) do update set BO_Name = excluded.BO_Name, BO_PAN = excluded.BO_PAN, BO_Address = excluded.BO_Address,
        BO_Module = excluded.BO_Module, BO_ModifyUser = excluded.BO_ModifyUser, BO_ModifyDateTime = excluded.BO_ModifyDateTime
    returning b.BO_ID;
$$;

-- FileXML: the DPB9 file's lines (Col1 the record type, RowRef the BO record a line belongs to):
-- 00~BO id~name~PAN starts a BO, 01~address follows it. Gives the BO ids, or one row saying that
-- nothing is importable.
create function Import_CdslClientMaster(FileXML text, UserID int) returns table (BO_ID varchar) language plpgsql as $$
begin
    return query
    with line as (select xml_field(r, 'Col1') as type, xml_field(r, 'Col2') as c2, xml_field(r, 'Col3') as c3, xml_field(r, 'Col4') as c4,
                         xml_field(r, 'RowRef') as ref
                  from unnest(xpath('/NewDataSet/Import_DPB9', FileXML::xml)) as r)
    insert into Master_CdslBO as b (BO_ID, BO_Name, BO_PAN, BO_Address, BO_Module, BO_ModifyUser, BO_ModifyDateTime)
    select h.c2, h.c3, h.c4, a.c2, 'DPB9', UserID, getdate()
    from line h left join line a on a.ref = h.ref and a.type = '01'
    where h.type = '00' and h.c2 ~ '^[0-9]{16}$'
    on conflict on constraint master_cdslbo_pkey do update set BO_Name = excluded.BO_Name, BO_PAN = excluded.BO_PAN,
        BO_Address = excluded.BO_Address, BO_Module = excluded.BO_Module, BO_ModifyUser = excluded.BO_ModifyUser,
        BO_ModifyDateTime = excluded.BO_ModifyDateTime
    returning b.BO_ID;
    if not found then
        return query select 'No Importable BO Record In The File'::varchar;
    end if;
end $$;

-- FilePath: "type,BO id,path;" entries; records each BO's signature paths.
create function SP_Import_signature(FilePath varchar, Module varchar, ModifyUser varchar) returns void language sql as $$
    insert into Master_CdslBOSignature (BO_ID, Signature_Type, Signature_Path, Signature_Module)
    select e[2], e[1], e[3], Module from (select string_to_array(entry, ',') as e from regexp_split_to_table(pg_read_file(FilePath), ';') as entry where entry <> '') s
    on conflict (BO_ID, Signature_Type) do update set Signature_Path = excluded.Signature_Path, Signature_Module = excluded.Signature_Module;
$$;
