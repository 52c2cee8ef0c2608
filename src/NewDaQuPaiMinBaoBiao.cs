/*
 * Builds a region ranking report on the Kingdee BOS reporting framework by comparing monthly sales
 * targets with approved sales-order amounts and costs, per department, over a date range taken
 * from the filter. Initialize sets the identity field and summary mode, and GetReportHeaders and
 * GetSummaryColumnInfo describe the visible and totalled columns. BuilderReportSqlAndTempTable
 * then fills the framework-supplied temp table with one row per department name in a single SELECT
 * INTO. GetReportTitles reads the same date and region filters, shows the dates as titles and runs
 * a separate query for one overall completion rate. Both SQL builders assemble the region filter
 * in the same way, so a change to it has to be made in both places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.CommonFilter;
using System.Data;
using Kingdee.BOS.Core.ConvertElement.ServiceArgs;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.WebApi.Client;

namespace weltetra
{
    /// <summary>
    /// 区域排名表
    /// </summary>
    [System.ComponentModel.Description("区域排名表")]
    public class NewDaQuPaiMinBaoBiao : SysReportBaseService
    {
        /// <summary>
        /// Sets report-wide properties after the base initialisation has run; nothing here touches
        /// the database.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // This name has to match the sequence column that the formatted KSQL_SEQ expression
            // adds to the temp table in BuilderReportSqlAndTempTable, so the two must stay in
            // step.
            base.ReportProperty.IdentityFieldName = "FIDENTITYID";
            base.ReportProperty.ReportType = ReportType.REPORT_NORMAL;
            // Group summary is switched on so that the SUM columns declared in
            // GetSummaryColumnInfo produce total rows.
            this.ReportProperty.IsGroupSummary = true;
            base.ReportProperty.ReportName = new LocaleValue("区域排名表", base.Context.UserLocale.LCID);
            DecimalControlField decimalControlField = new DecimalControlField
            {
                ByDecimalControlFieldName = "XiaoShouEr",
                DecimalControlFieldName = "FAMOUNTDIGITS"
            };
        }

        /// <summary>
        /// Each key here must equal a column alias in the temp table. Temp-table columns without an
        /// entry here, such as XiaoShouErf and FAMOUNTDIGITS, are not listed as report columns.
        /// </summary>
        public override ReportHeader GetReportHeaders(IRptParams filter)
        {
            ReportHeader reportHeader = new ReportHeader();

            // Quyu carries the department name, which is also the SQL grouping key, so each row is
            // one department.
            reportHeader.AddChild("Quyu", new LocaleValue("区域", base.Context.UserLocale.LCID), SqlStorageType.Sqlvarchar, true);
reportHeader.AddChild("XiaoShouZhiBiao", new LocaleValue("当月指标", base.Context.UserLocale.LCID), SqlStorageType.SqlDecimal, true);
reportHeader.AddChild("XiaoShouEr", new LocaleValue("销售额", base.Context.UserLocale.LCID), SqlStorageType.SqlDecimal, true);
reportHeader.AddChild("XiaoShouChenBen", new LocaleValue("销售成本", base.Context.UserLocale.LCID), SqlStorageType.SqlDecimal, true);
reportHeader.AddChild("MaoLi", new LocaleValue("毛利", base.Context.UserLocale.LCID), SqlStorageType.SqlDecimal, true);
reportHeader.AddChild("WanChenLv", new LocaleValue("当月指标完成率(%)", base.Context.UserLocale.LCID), SqlStorageType.SqlDecimal, true);
// THBL is produced with two decimals by the SQL, while every amount column is cast to a whole
// number.
reportHeader.AddChild("THBL", new LocaleValue("退货比例(%)", base.Context.UserLocale.LCID), SqlStorageType.SqlDecimal, true);
return reportHeader;
        }

        /// <summary>
        /// Only the four amount columns are totalled. The two percentage columns are left out
        /// because adding per-department rates does not give the rate of the totals: for example,
        /// 50% and 100% would add up to 150%.
        /// </summary>
        public override List<SummaryField> GetSummaryColumnInfo(IRptParams filter)
        {
            return new List<SummaryField> { new SummaryField(string.Format("XiaoShouZhiBiao"), Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM), new SummaryField(string.Format("XiaoShouEr"), Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM), new SummaryField(string.Format("XiaoShouChenBen"), Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM), new SummaryField(string.Format("MaoLi"), Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM)};
        }

        /// <summary>
        /// Creates and fills the temp table named by tableName, which the framework supplies and
        /// reads afterwards. Dates and region ids from the custom filter are spliced into the SQL
        /// text, and their single quotes are doubled so that a quote inside a value stays inside
        /// the string literal.
        /// </summary>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            DynamicObject customFilter = filter.FilterParameter.CustomFilter;
            // FDate and FDate1 bound the range inclusively. Both the target month F_DATEMM and the
            // order date FDATE are compared against these quoted literals.
            string FDate = customFilter["FDate"].ToString().Replace("'", "''");
            string FDate1 = customFilter["FDate1"].ToString().Replace("'", "''");
            // Stays empty when no region is selected, which leaves placeholder {3} blank so the
            // query covers every region.
            string Fdq = "";
            if ((filter.FilterParameter.CustomFilter["F_PAEZ_DaQu"] as DynamicObjectCollection).Count > 0)
            {
                foreach (DynamicObject dynamicObject in filter.FilterParameter.CustomFilter["F_PAEZ_DaQu"] as DynamicObjectCollection)
                {
                    // Each selected region entry id is quoted and followed by a comma. Ids 101 and
                    // 102 give '101','102', and the trailing comma is cut off by the Substring
                    // below.
                    Fdq = Fdq + "'" + Convert.ToString(dynamicObject["F_PAEZ_DaQu_Id"]).Replace("'", "''") + "',";
                }
                // The chosen entry ids are mapped to their FDATAVALUE, and targets are matched on
                // that value. Here DanXuanFuZhuZiLiao is the outer join on the target row's
                // F_PAEZ_DAQU, not the alias of the same name inside the sales subquery.
                Fdq = " and DanXuanFuZhuZiLiao.FDATAVALUE in (select FDATAVALUE from T_BAS_ASSISTANTDATAENTRY_L where fentryid in (" + Fdq.Substring(0, Fdq.Length - 1) + "))";
            }
            // Fills the base class's sequence template with the department-name column and inserts
            // it into the select list as {4}, giving the temp table its identity column. The field
            // itself is overwritten with the filled text.
            KSQL_SEQ = string.Format(KSQL_SEQ, "T_BD_DEPARTMENT_L.FNAME");
            try
            {
                // The outer query reads target rows, takes their month F_DATEMM from the header
                // table, filters by month and region, joins sales on department name plus month,
                // and groups by department. Missing sales become 0. round(x,100) leaves a value
                // unchanged, and the cast to numeric(38,0) rounds it to an integer. MaoLi is sales
                // minus cost. WanChenlv is sales/target*100, so 45000 against 60000 gives 75, and
                // it is 0 when the target sum is 0. THBL is returns/(sales+returns)*100, where
                // returns XiaoShouErf is the negated sum of negative amounts: for example, sales
                // 900 and returns 100 give 10.00.
                string sql;
                // The sales subquery XSDD reads approved orders (status C) that are open, or
                // closed with MRP close status B, and not MRP-terminated. The first UNION ALL
                // branch keeps the order's own department for one listed set. The second rolls
                // another listed set up to the parent department. The third sends every other
                // department to its grandparent. Each branch groups by department, month and line
                // amount so that the CASE can sum negative amounts alone into FALLAMOUNTf, and the
                // outer level then totals per department and month. Cost is price times quantity,
                // or F_KD_AMOUNT2 times quantity when that product is 0.
                sql = string.Format(@"/*dialect*/
                (select  T_BD_DEPARTMENT_L.FNAME Quyu,cast(round(sum(PAEZ_t_Cust_Entry100055.F_PAEZ_DANYUEZHIBIAO),100) as  numeric(38,0)) XiaoShouZhiBiao,
                case when sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNT),100) as  numeric(38,0)) end  XiaoShouEr,
                case when sum(XSDD.FALLAMOUNTf) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNTf)*-1,100) as  numeric(38,0)) end  XiaoShouErf,
case when sum(XSDD.FALLAMOUNTf) is null or sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else 
cast(round((case when sum(XSDD.FALLAMOUNTf) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNTf)*-1,100) as  numeric(38,0)) end)/((case when sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNT),100) as  numeric(38,0)) end)+(case when sum(XSDD.FALLAMOUNTf) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNTf)*-1,100) as  numeric(38,0)) end))*100,100) as  numeric(38,2)) end THBL,
                case when sum(XSDD.FCB) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FCB),100) as  numeric(38,0))  end  XiaoShouChenBen,
                 cast(round(((case when sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else sum(XSDD.FALLAMOUNT) end)),100) as  numeric(38,0))- cast(round( (case when sum(XSDD.FCB) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FCB),100) as  numeric(38,0))  end),100) as  numeric(38,0)) MaoLi,
case when sum(PAEZ_t_Cust_Entry100055.F_PAEZ_DANYUEZHIBIAO)=0 then cast(round(0,100) as  numeric(38,0)) else cast(round((case when sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNT),100) as  numeric(38,0)) end)/sum(PAEZ_t_Cust_Entry100055.F_PAEZ_DANYUEZHIBIAO)*100,100) as  numeric(38,0)) end WanChenlv,0 FAMOUNTDIGITS,{4} into {0}
                 from PAEZ_t_Cust_Entry100055
                left join PAEZ_t_Cust_Entry100054 on PAEZ_t_Cust_Entry100054.FID=PAEZ_t_Cust_Entry100055.FID
                left join T_BAS_ASSISTANTDATAENTRY_L DanXuanFuZhuZiLiao on DanXuanFuZhuZiLiao.FENTRYID =PAEZ_t_Cust_Entry100055.F_PAEZ_DAQU
                left join T_BD_DEPARTMENT_L on T_BD_DEPARTMENT_L.FDEPTID=PAEZ_t_Cust_Entry100055.FBM and T_BD_DEPARTMENT_L.FLOCALEID=2052
                left join (select sum(FCB) FCB,sum(FALLAMOUNTf) FALLAMOUNTf,sum(FALLAMOUNT) FALLAMOUNT,fbm,fdate from (
select sum(case when T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY=0 then  T_SAL_ORDERENTRY.F_KD_AMOUNT2*T_SAL_ORDERENTRY.FQTY else T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY end) FCB,case when T_SAL_ORDERENTRY_F.FALLAMOUNT_LC<0 then sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) end FALLAMOUNTf,sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) FALLAMOUNT,T_BD_DEPARTMENT_L.FNAME fbm,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120) fdate from T_SAL_ORDERENTRY 
                left join T_SAL_ORDER on T_SAL_ORDER.FID=T_SAL_ORDERENTRY.FID 
                left join T_SAL_ORDERENTRY_F on T_SAL_ORDERENTRY_F.FENTRYID=T_SAL_ORDERENTRY.FENTRYID
                left join V_BD_SALESMAN on V_BD_SALESMAN.fid=T_SAL_ORDER.FSALERID
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_BD_STAFFTEMP on T_BD_STAFFTEMP.FSTAFFID=T_BD_STAFF.FSTAFFID
left join T_BD_DEPARTMENT_L on T_BD_DEPARTMENT_L.FDEPTID=T_SAL_ORDER.FSALEDEPTID and T_BD_DEPARTMENT_L.FLOCALEID=2052 
                left join T_BAS_ASSISTANTDATAENTRY_L DanXuanFuZhuZiLiao on DanXuanFuZhuZiLiao.FENTRYID =T_SAL_ORDER.F_kd_Assistant
                left join T_BAS_ASSISTANTDATAENTRY_L t1  on t1.FENTRYID =T_SAL_ORDER.F_kd_Assistant11
                left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERENTRY.FMATERIALID
                where T_SAL_ORDER.FDATE>='{1}' and T_SAL_ORDER.FDATE<='{2}' and T_SAL_ORDER.FDOCUMENTSTATUS='C' and (T_SAL_ORDER.FCLOSESTATUS='A' or (T_SAL_ORDER.FCLOSESTATUS='B' and 
                T_SAL_ORDERENTRY.FMRPCLOSESTATUS='B')) and FMRPTERMINATESTATUS='A' and T_BD_DEPARTMENT_L.FNAME in ('国际销售部','仪器销售','总经办','北区','西区','中区','东区','南区')  group by T_BD_DEPARTMENT_L.FNAME,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120),T_SAL_ORDERENTRY_F.FALLAMOUNT_LC union all 
select sum(case when T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY=0 then  T_SAL_ORDERENTRY.F_KD_AMOUNT2*T_SAL_ORDERENTRY.FQTY else T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY end) FCB,case when T_SAL_ORDERENTRY_F.FALLAMOUNT_LC<0 then sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) end FALLAMOUNTf,sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) FALLAMOUNT,T_BD_DEPARTMENT_L.FNAME fbm,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120) fdate from T_SAL_ORDERENTRY 
                left join T_SAL_ORDER on T_SAL_ORDER.FID=T_SAL_ORDERENTRY.FID 
                left join T_SAL_ORDERENTRY_F on T_SAL_ORDERENTRY_F.FENTRYID=T_SAL_ORDERENTRY.FENTRYID
                left join V_BD_SALESMAN on V_BD_SALESMAN.fid=T_SAL_ORDER.FSALERID
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_BD_STAFFTEMP on T_BD_STAFFTEMP.FSTAFFID=T_BD_STAFF.FSTAFFID
left join T_BD_DEPARTMENT_L t on t.FDEPTID=T_SAL_ORDER.FSALEDEPTID and t.FLOCALEID=2052 
left join T_BD_DEPARTMENT tt on t.FDEPTID=tt.FDEPTID
left join T_BD_DEPARTMENT  on T_BD_DEPARTMENT.FDEPTID=tt.FPARENTID
left join T_BD_DEPARTMENT_L  on T_BD_DEPARTMENT_L.FDEPTID=T_BD_DEPARTMENT.FDEPTID and T_BD_DEPARTMENT_L.FLOCALEID=2052 
                left join T_BAS_ASSISTANTDATAENTRY_L DanXuanFuZhuZiLiao on DanXuanFuZhuZiLiao.FENTRYID =T_SAL_ORDER.F_kd_Assistant
                left join T_BAS_ASSISTANTDATAENTRY_L t1  on t1.FENTRYID =T_SAL_ORDER.F_kd_Assistant11
                left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERENTRY.FMATERIALID
                where T_SAL_ORDER.FDATE>='{1}' and T_SAL_ORDER.FDATE<='{2}' and T_SAL_ORDER.FDOCUMENTSTATUS='C' and (T_SAL_ORDER.FCLOSESTATUS='A' or (T_SAL_ORDER.FCLOSESTATUS='B' and 
                T_SAL_ORDERENTRY.FMRPCLOSESTATUS='B')) and FMRPTERMINATESTATUS='A' and t.FNAME in ('国际市场部','华南大区','浙江大区','北京大区','东北大区','湖南大区','四川大区','山东大区','河南大区','江苏大区','上海大区')  group by T_BD_DEPARTMENT_L.FNAME,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120),T_SAL_ORDERENTRY_F.FALLAMOUNT_LC union all 
select sum(case when T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY=0 then  T_SAL_ORDERENTRY.F_KD_AMOUNT2*T_SAL_ORDERENTRY.FQTY else T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY end) FCB,case when T_SAL_ORDERENTRY_F.FALLAMOUNT_LC<0 then sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) end FALLAMOUNTf,sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) FALLAMOUNT,T_BD_DEPARTMENT_L.FNAME fbm,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120) fdate from T_SAL_ORDERENTRY 
                left join T_SAL_ORDER on T_SAL_ORDER.FID=T_SAL_ORDERENTRY.FID 
                left join T_SAL_ORDERENTRY_F on T_SAL_ORDERENTRY_F.FENTRYID=T_SAL_ORDERENTRY.FENTRYID
                left join V_BD_SALESMAN on V_BD_SALESMAN.fid=T_SAL_ORDER.FSALERID
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_BD_STAFFTEMP on T_BD_STAFFTEMP.FSTAFFID=T_BD_STAFF.FSTAFFID
left join T_BD_DEPARTMENT_L t on t.FDEPTID=T_SAL_ORDER.FSALEDEPTID and t.FLOCALEID=2052 
left join T_BD_DEPARTMENT tt on t.FDEPTID=tt.FDEPTID
left join T_BD_DEPARTMENT ttt on ttt.FDEPTID=tt.FPARENTID
left join T_BD_DEPARTMENT  on T_BD_DEPARTMENT.FDEPTID=ttt.FPARENTID
left join T_BD_DEPARTMENT_L  on T_BD_DEPARTMENT_L.FDEPTID=T_BD_DEPARTMENT.FDEPTID and T_BD_DEPARTMENT_L.FLOCALEID=2052 
                left join T_BAS_ASSISTANTDATAENTRY_L DanXuanFuZhuZiLiao on DanXuanFuZhuZiLiao.FENTRYID =T_SAL_ORDER.F_kd_Assistant
                left join T_BAS_ASSISTANTDATAENTRY_L t1  on t1.FENTRYID =T_SAL_ORDER.F_kd_Assistant11
                left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERENTRY.FMATERIALID
                where T_SAL_ORDER.FDATE>='{1}' and T_SAL_ORDER.FDATE<='{2}' and T_SAL_ORDER.FDOCUMENTSTATUS='C' and (T_SAL_ORDER.FCLOSESTATUS='A' or (T_SAL_ORDER.FCLOSESTATUS='B' and 
                T_SAL_ORDERENTRY.FMRPCLOSESTATUS='B')) and FMRPTERMINATESTATUS='A' and t.FNAME not in ('北区','西区','中区','东区','南区','国际市场部','国际销售部','仪器销售','总经办','华南大区','浙江大区','北京大区','东北大区','湖南大区','四川大区','山东大区','河南大区','江苏大区','上海大区')  group by T_BD_DEPARTMENT_L.FNAME,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120),T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) XSDD1  group by fbm,fdate
                ) XSDD on XSDD.fbm=T_BD_DEPARTMENT_L.FNAME and CONVERT(varchar(7),PAEZ_t_Cust_Entry100054.F_DATEMM,120)=XSDD.fdate
                where F_DATEMM>='{1}' and F_DATEMM<='{2}' {3} group by T_BD_DEPARTMENT_L.FNAME) 
                                        ", tableName, FDate, FDate1, Fdq, KSQL_SEQ);
                // SELECT INTO creates the temp table itself, so the table must not already exist.
                // The month key on both sides of the join is CONVERT(varchar(7), date, 120), which
                // keeps the yyyy-mm prefix of that style.
                DBUtils.Execute(base.Context, sql);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Adds the two filter dates as titles when they are set, plus F_PAEZ_Text, an overall
        /// completion rate across the selected regions that comes from its own query rather than
        /// from the temp table.
        /// </summary>
        public override ReportTitles GetReportTitles(IRptParams filter)
        {
            ReportTitles reportTitle = new ReportTitles();
            string FDate = (filter.FilterParameter.CustomFilter["FDate"]).ToString();
            string FDate1 = (filter.FilterParameter.CustomFilter["FDate1"]).ToString();
            // A date title is added only when the filter value renders as non-empty text.
            if (FDate != "" && FDate != null)
            {
                reportTitle.AddTitle("F_PAEZ_Date", FDate);
            }
            if (FDate1 != "" && FDate1 != null)
            {
                reportTitle.AddTitle("F_PAEZ_Date1", FDate1);
            }

            // The region filter is rebuilt exactly as in BuilderReportSqlAndTempTable, so the
            // title rate and the table rows use the same regions and dates.
            DynamicObject customFilter = filter.FilterParameter.CustomFilter;
            string beginDate = customFilter["FDate"].ToString().Replace("'", "''");
            string endDate = customFilter["FDate1"].ToString().Replace("'", "''");
            string Fdq = "";
            if ((filter.FilterParameter.CustomFilter["F_PAEZ_DaQu"] as DynamicObjectCollection).Count > 0)
            {
                foreach (DynamicObject dynamicObject in filter.FilterParameter.CustomFilter["F_PAEZ_DaQu"] as DynamicObjectCollection)
                {
                    Fdq = Fdq + "'" + Convert.ToString(dynamicObject["F_PAEZ_DaQu_Id"]).Replace("'", "''") + "',";
                }
                Fdq = " and DanXuanFuZhuZiLiao.FDATAVALUE in (select FDATAVALUE from T_BAS_ASSISTANTDATAENTRY_L where fentryid in (" + Fdq.Substring(0, Fdq.Length - 1) + "))";
            }

            // Unlike the table query, this one matches sales to targets by region value
            // (FDATAVALUE) instead of department. It requires only approved status C, without the
            // close-status conditions, and subtracts sales-return amounts from T_SAL_RETURNSTOCK.
            // The rate is (sales - returns)/target*100 as a whole number: for example, (50000 -
            // 2000)/80000*100 gives 60. It is 0 when the target sum is 0.
            string sql = string.Format(@"/*dialect*/select case when sum(PAEZ_t_Cust_Entry100055.F_PAEZ_DANYUEZHIBIAO)=0 then cast(round(0,100) as  numeric(38,0)) else cast(round(((case when sum(XSDD.FALLAMOUNT) is null then 0 else sum(XSDD.FALLAMOUNT) end)-(case when sum(TH.FALLAMOUNT) is null then 0 else sum(TH.FALLAMOUNT) end))/sum(PAEZ_t_Cust_Entry100055.F_PAEZ_DANYUEZHIBIAO)*100,100) as  numeric(38,0)) end WanChenlv from PAEZ_t_Cust_Entry100055
left join PAEZ_t_Cust_Entry100054 on PAEZ_t_Cust_Entry100054.FID=PAEZ_t_Cust_Entry100055.FID
left join T_BAS_ASSISTANTDATAENTRY_L DanXuanFuZhuZiLiao on DanXuanFuZhuZiLiao.FENTRYID =PAEZ_t_Cust_Entry100055.F_PAEZ_DAQU
left join (select sum(T_BD_MATERIAL.F_kd_Decimal1*T_SAL_ORDERENTRY.FQTY) FCB,sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) FALLAMOUNT,DanXuanFuZhuZiLiao.FDATAVALUE fdq,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120) fdate from T_SAL_ORDERENTRY 
left join T_SAL_ORDER on T_SAL_ORDER.FID=T_SAL_ORDERENTRY.FID 
left join T_SAL_ORDERENTRY_F on T_SAL_ORDERENTRY_F.FENTRYID=T_SAL_ORDERENTRY.FENTRYID 
left join T_BAS_ASSISTANTDATAENTRY_L DanXuanFuZhuZiLiao on DanXuanFuZhuZiLiao.FENTRYID =T_SAL_ORDER.F_kd_Assistant
left join T_BAS_ASSISTANTDATAENTRY_L t1  on t1.FENTRYID =T_SAL_ORDER.F_kd_Assistant11
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERENTRY.FMATERIALID
where T_SAL_ORDER.FDATE>='{1}' and T_SAL_ORDER.FDATE<='{2}' and T_SAL_ORDER.FDOCUMENTSTATUS='C'  group by DanXuanFuZhuZiLiao.FDATAVALUE,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120)
) XSDD on XSDD.fdq=DanXuanFuZhuZiLiao.FDATAVALUE and CONVERT(varchar(7),PAEZ_t_Cust_Entry100054.F_DATEMM,120)=XSDD.fdate
left join (select sum(T_BD_MATERIAL.F_kd_Decimal1*T_SAL_RETURNSTOCKENTRY.FMUSTQTY) FCB,sum(T_SAL_RETURNSTOCKENTRY_F.FALLAMOUNT_LC) FALLAMOUNT,DanXuanFuZhuZiLiao.FDATAVALUE fdq,CONVERT(varchar(7),T_SAL_RETURNSTOCK.FDATE,120) fdate from T_SAL_RETURNSTOCKENTRY
left join T_SAL_RETURNSTOCKENTRY_F on T_SAL_RETURNSTOCKENTRY_F.FENTRYID=T_SAL_RETURNSTOCKENTRY.FENTRYID
left join T_SAL_RETURNSTOCK on T_SAL_RETURNSTOCK.FID=T_SAL_RETURNSTOCKENTRY.FID
left join T_BAS_ASSISTANTDATAENTRY_L DanXuanFuZhuZiLiao on DanXuanFuZhuZiLiao.FENTRYID =T_SAL_RETURNSTOCK.F_kd_Assistant
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_RETURNSTOCKENTRY.FMATERIALID
where T_SAL_RETURNSTOCK.FDATE>='{1}' and T_SAL_RETURNSTOCK.FDATE<='{2}' and T_SAL_RETURNSTOCK.FDOCUMENTSTATUS='C' group by DanXuanFuZhuZiLiao.FDATAVALUE,CONVERT(varchar(7),T_SAL_RETURNSTOCK.FDATE,120)) TH on 
TH.fdq=DanXuanFuZhuZiLiao.FDATAVALUE and CONVERT(varchar(7),PAEZ_t_Cust_Entry100054.F_DATEMM,120)=TH.fdate
where F_DATEMM>='{1}' and F_DATEMM<='{2}' {3}", 1, beginDate, endDate, Fdq);
            // With no GROUP BY, the aggregate query returns exactly one row even when no target
            // row matches the filter.
            DataSet dataSet = DBUtils.ExecuteDataSet(base.Context, sql);
    // Rows[0] is therefore always present. When nothing matches, the sums are NULL, the cell holds
    // DBNull, and its ToString gives empty text for the title.
    reportTitle.AddTitle("F_PAEZ_Text", dataSet.Tables[0].Rows[0][0].ToString());
            return reportTitle;
        }
    }
}
