-- Stand-in for the ERP host's database (SQL Server in the host, PostgreSQL here): the host tables and
-- columns that the plug-ins' SQL names, and the helpers that stubs' DBUtils maps SQL Server's
-- dialect onto. Types: ids integer, dates timestamp, amounts and quantities numeric(23,10), codes,
-- names and statuses varchar.

-- Dates written into SQL text come from DateTime.ToString() in the invariant culture (MM/dd/yyyy).
do $$ begin execute format('alter database %I set datestyle = ''ISO, MDY''', current_database()); end $$;
set datestyle = 'ISO, MDY';

-- CONVERT(varchar(n), x[, style]); style 120 is yyyy-mm-dd hh:mi:ss.
create function kd_convert_varchar(n integer, x timestamp, style integer default 0) returns varchar
    language sql immutable as $$
    select left(case when style in (120, 20, 121, 23) then to_char(x, 'YYYY-MM-DD HH24:MI:SS')
                     else to_char(x, 'Mon DD YYYY HH12:MIAM') end, n) $$;
create function kd_convert_varchar(n integer, x numeric, style integer default 0) returns varchar
    language sql immutable as $$ select left(x::text, n) $$;
create function kd_convert_varchar(n integer, x text, style integer default 0) returns varchar
    language sql immutable as $$ select left(x, n) $$;
-- CONVERT(datetime, x, style): the datestyle reads x.
create function kd_convert_datetime(x text, style integer default 0) returns timestamp
    language sql stable as $$ select x::timestamp $$;
-- DATEADD(part, n, d) and DATEDIFF(part, a, b): the boundaries crossed, as SQL Server counts them.
create function kd_dateadd(part text, n integer, d timestamp) returns timestamp
    language sql immutable as $$ select d + (n || ' ' || part)::interval $$;
create function kd_datediff(part text, a timestamp, b timestamp) returns integer
    language sql immutable as $$
    select case lower(part)
        when 'year' then extract(year from b)::integer - extract(year from a)::integer
        when 'month' then (extract(year from b)::integer - extract(year from a)::integer) * 12
                          + extract(month from b)::integer - extract(month from a)::integer
        when 'day' then b::date - a::date
    end $$;
-- + between strings.
create operator + (leftarg = text, rightarg = text, function = textcat);

-- master.dbo.spt_values: the numbers 0 to 2047 of type 'p'.
create table spt_values (name varchar, number integer, type varchar);
insert into spt_values (number, type) select n, 'p' from generate_series(0, 2047) n;

-- Materials and their groups.
create table T_BD_MATERIAL (FMATERIALID integer, FNUMBER varchar, FMATERIALGROUP integer, FMASTERID integer, FUSEORGID integer,
    F_KD_DECIMAL numeric(23,10), F_kd_Decimal1 numeric(23,10));
create table T_BD_MATERIAL_L (FMATERIALID integer, FLOCALEID integer);
create table T_BD_MATERIALGROUP_L (FID integer, FLOCALEID integer);
create table T_BD_MATERIALBASE (FMATERIALID integer, FERPCLSID integer);
create table T_BD_MATERIALGROUP (FID integer, FNUMBER varchar);

-- Receipt notices.
create table T_PUR_Receive (FID integer, FNOTE varchar);
create table T_PUR_ReceiveEntry (FENTRYID integer, FID integer, FMATERIALID integer);

-- Delivery notices.
create table T_SAL_DELIVERYNOTICE (FID integer, FNOTE varchar, FDOCUMENTSTATUS varchar);
create table T_SAL_DELIVERYNOTICEENTRY (FENTRYID integer, FID integer, FMATERIALID integer);

-- Sales contracts.
create table T_CRM_CONTRACT (FID integer, FWLFZBMHJ varchar);
create table T_CRM_CONTRACTENTRY (FENTRYID integer, FID integer, FMATERIALID integer);

-- Sales price lists.
create table T_SAL_PRICELIST (FID integer, FFORBIDSTATUS varchar);
create table T_SAL_PRICELISTENTRY (FENTRYID integer, FID integer, FMATERIALID integer, FEFFECTIVEDATE timestamp, FEXPRIYDATE timestamp,
    FDEFAULTPRICEO numeric(23,10));

-- Sales invoices and the tax invoices linked to their lines.
create table T_IV_SALESIC (FID integer, FBILLNO varchar, FINVOICENO varchar, FDATE timestamp, F_KD_TEXT1 varchar,
    F_KD_TEXT2 varchar, F_kd_Base integer, FCUSTOMERID integer, FSALEERID integer, FSETTLEORGID integer);
create table T_IV_SALESICENTRY (FENTRYID integer, FID integer, FSEQ integer, FSRCBILLNO varchar);
create table T_IV_GTINVOICE (FID integer, FIVNUMBER varchar);
create table T_IV_GTINVOICEENTRY (FENTRYID integer, FID integer);
create table T_IV_GTINVOICEENTRY_LK (FENTRYID integer, FSID integer);

-- Receivables.
create table t_AR_receivable (FID integer, FBILLNO varchar, FDATE timestamp, FFPH varchar);

-- Waybills and couriers.
create table T_SAL_KUAIDIBILL (FID integer, FKUAIDINUM varchar, FKUAIDICOMPANY integer, FSOURCEORDERID integer,
    FSOURCEBILL varchar, FSENDERPHONE varchar);
create table T_BD_KD100LOGISTICSCOM (FID integer, FNAME varchar, FCODE varchar);

-- Sales outbound bills and their tracking rows.
create table T_SAL_OUTSTOCK (FID integer, FBILLNO varchar, FDATE timestamp, FCUSTOMERID integer, FSTOCKORGID integer,
    F_kd_Base1 integer, FSALESMANID integer, F_kd_Assistant varchar);
create table T_SAL_OUTSTOCKENTRY (FENTRYID integer, FID integer, FMATERIALID integer, FREALQTY numeric(23,10));
create table T_SAL_OUTSTOCKENTRY_F (FENTRYID integer, FID integer, FALLAMOUNT_LC numeric(23,10), FCOSTPRICE numeric(23,10));
create table T_SAL_OUTSTOCKTRACE (FENTRYID integer, FID integer, FCARRYBILLNO varchar);

-- Customers, their addresses and contacts.
create table T_BD_CUSTOMER_L (FCUSTID integer, FNAME varchar, FLOCALEID integer);
create table T_BD_CUSTLOCATION (FENTRYID integer, FADDRESS varchar, FTCONTACT integer);
create table T_BD_COMMONCONTACT (FCONTACTID integer, FMOBILE varchar);
create table T_BD_COMMONCONTACT_L (FCONTACTID integer, FNAME varchar, FLOCALEID integer);

-- Salesmen, staff and employees.
create table V_BD_SALESMAN (FID integer, FSTAFFID integer, FNUMBER varchar);
create table V_BD_SALESMAN_L (FID integer, FNAME varchar, FLOCALEID integer);
create table T_BD_STAFF (FSTAFFID integer, FEmpInfoId integer, FPOSTID integer);
create table T_BD_STAFFTEMP (FSTAFFID integer, FDEPTID integer);
create table T_BD_STAFFPOSTINFO (FSTAFFID integer, FISFIRSTPOST integer);
create table T_ORG_POST_L (FPOSTID integer, FNAME varchar, FLOCALEID integer);
create table T_HR_EMPINFO (FID integer, FMOBILE varchar, FSTAFFNUMBER varchar, FPERSONID integer);
create table T_HR_EMPINFO_L (FID integer, FNAME varchar, FLOCALEID integer);

-- Sales orders.
create table T_SAL_ORDER (FID integer, FDATE timestamp, FDOCUMENTSTATUS varchar, FCLOSESTATUS varchar, FCANCELSTATUS varchar,
    FSALERID integer, FSALEDEPTID integer, F_kd_Assistant varchar, F_kd_Assistant1 varchar, F_kd_Assistant11 varchar);
create table T_SAL_ORDERENTRY (FENTRYID integer, FID integer, FMATERIALID integer, FQTY numeric(23,10),
    FMRPCLOSESTATUS varchar, FMRPFREEZESTATUS varchar, FMRPTERMINATESTATUS varchar, F_KD_PRICE numeric(23,10), F_KD_AMOUNT2 numeric(23,10));
create table T_SAL_ORDERENTRY_F (FENTRYID integer, FID integer, FALLAMOUNT_LC numeric(23,10));

-- Inventory, stock names and reservations.
create table T_STK_INVENTORY (FID integer, FMATERIALID integer, FSTOCKORGID integer, FSTOCKID integer,
    FBASEQTY numeric(23,10), FBASEAVBQTY numeric(23,10));
create table T_BD_STOCK_L (FSTOCKID integer, FNAME varchar);
create table T_META_BASEDATATYPE (FBASEDATATYPEID varchar, FSTRATEGYTYPE integer);
create table T_PLN_RESERVELINK (FID integer);
create table T_PLN_RESERVELINKENTRY (FENTRYID integer, FID integer, FSUPPLYINTERID integer, FSUPPLYFORMID varchar,
    FBASEQTY numeric(23,10), FSECQTY numeric(23,10));

-- Purchase orders, requisitions and bill types.
create table T_PUR_POORDERENTRY (FENTRYID integer, FID integer, FMATERIALID integer, FQTY numeric(23,10));
create table T_PUR_POORDERENTRY_R (FENTRYID integer, FSRCBILLNO varchar, FSTOCKBASESTOCKINQTY numeric(23,10));
create table T_PUR_REQUISITION (FID integer, FBILLNO varchar, FBILLTYPEID integer, FDOCUMENTSTATUS varchar);
create table T_PUR_REQENTRY (FENTRYID integer, FID integer);
create table T_PUR_REQENTRY_LK (FENTRYID integer, FSID integer);
create table T_BAS_BILLTYPE (FBILLTYPEID integer, FNUMBER varchar);

-- Production orders.
create table T_PRD_MO (FID integer, FBILLNO varchar);
create table T_PRD_MOENTRY (FENTRYID integer, FID integer);
create table T_PRD_MOENTRY_LK (FENTRYID integer, FSID integer);

-- Sales returns.
create table T_SAL_RETURNSTOCK (FID integer, FDATE timestamp, FDOCUMENTSTATUS varchar, FSALESMANID integer, F_KD_ASSISTANT varchar);
create table T_SAL_RETURNSTOCKENTRY (FENTRYID integer, FID integer, FMATERIALID integer, FREALQTY numeric(23,10), FMUSTQTY numeric(23,10));
create table T_SAL_RETURNSTOCKENTRY_F (FENTRYID integer, FID integer, FALLAMOUNT_LC numeric(23,10), FCOSTPRICE numeric(23,10));

-- Assistant data (regions, provinces), departments and users.
create table T_BAS_ASSISTANTDATAENTRY_L (FENTRYID varchar, FDATAVALUE varchar, FLOCALEID integer);
create table T_BD_DEPARTMENT (FDEPTID integer, FPARENTID integer);
create table T_BD_DEPARTMENT_L (FDEPTID integer, FNAME varchar, FLOCALEID integer);
create table T_SEC_USER (FUSERID integer, FLINKOBJECT integer);

-- Monthly targets: by region and department, by salesperson, by province and salesperson.
create table PAEZ_t_Cust_Entry100054 (FID integer, FDATECREATE timestamp, F_DATEMM timestamp);
create table PAEZ_t_Cust_Entry100055 (FENTRYID integer, FID integer, F_PAEZ_DAQU varchar, FBM integer, F_PAEZ_DANYUEZHIBIAO numeric(23,10));
create table PAEZ_t_Cust_Entry100012 (FID integer, FDATECREATE timestamp, F_DATEMM timestamp);
create table PAEZ_t_Cust_Entry100013 (FENTRYID integer, FID integer, F_PAEZ_XIAOSHOURENYUAN integer, F_PAEZ_DANYUEZHIBIAO numeric(23,10));
create table kd_t_Cust_Entry100092 (FID integer, F_DATEMM timestamp);
create table kd_t_Cust_Entry100093 (FENTRYID integer, FID integer, F_PAEZ_SF varchar, F_PAEZ_XIAOSHOURENYUAN integer,
    F_PAEZ_DANYUEZHIBIAO numeric(23,10));
