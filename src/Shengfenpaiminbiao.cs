/*
 * Builds a report of sales, cost, gross margin and target completion on the Kingdee BOS report
 * framework, in one of three layouts picked by two filter checkboxes: province with area manager,
 * sales department, or province alone. GetReportHeaders, GetSummaryColumnInfo and
 * BuilderReportSqlAndTempTable each read the same flags from the custom filter. The header keys
 * and summary fields they return must therefore match the column aliases that the chosen SQL
 * writes into the temp table. The province and manager conditions are built twice, once in
 * BuilderReportSqlAndTempTable and once in GetReportTitles, so the two copies have to change
 * together. GetReportTitles also runs its own query to put an overall completion rate into a
 * title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.List;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Enums;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using Kingdee.BOS.WebApi.Client;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;

namespace weltetra
{
    /// <summary>
    /// Report service with no fields of its own besides the inherited KSQL_SEQ; each override reads
    /// F_kd_CheckBox and F_kd_CheckBox1 again from the filter it is given, so the methods agree on
    /// a layout only because they read the same filter.
    /// </summary>
    [Description("省份排名表")]
    public class Shengfenpaiminbiao : SysReportBaseService
    {

        #region 初始化
        /// <summary>
        /// Sets the fixed report properties; base.Initialize runs first so that the settings made
        /// here are applied after the base class's own setup.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // FIDENTITYID identifies the result rows; none of the select lists below names it, so
            // it can only come from the KSQL_SEQ text put into them through {4}.
            this.ReportProperty.IdentityFieldName = "FIDENTITYID";
            this.ReportProperty.ReportType = ReportType.REPORTTYPE_NORMAL;

            // 是否显示合并汇总行
            this.ReportProperty.IsGroupSummary = true;

            this.ReportProperty.ReportName = new LocaleValue("省份排名表", base.Context.UserLocale.LCID);
            //这个属性可以指定按照什么字段来决定显示的小数点。初始化时，指定一个序时薄上的某个字段
            DecimalControlField decimalControlField = new DecimalControlField
            {
                ByDecimalControlFieldName = "XiaoShouEr",
                DecimalControlFieldName = "FAMOUNTDIGITS"
            };
        }
        #endregion

        #region 报表表头
        /// <summary>
        /// Picks the visible columns from the two flags, and each key must equal a column alias in
        /// the matching query of BuilderReportSqlAndTempTable. When both flags are "False", no
        /// branch matches and the header has no columns.
        /// </summary>
        public override ReportHeader GetReportHeaders(IRptParams filter)
        {
            //这个设置的过滤字段
            ReportHeader header = new ReportHeader();
            DynamicObject customFilter = filter.FilterParameter.CustomFilter;
            string Date = customFilter["FDate"].ToString();
            string Date1 = customFilter["FDate1"].ToString();
            // The checkbox values are compared as text; a boolean's ToString gives "True" or
            // "False" with that capitalisation, so any other spelling matches no branch.
            string F_kd_CheckBox = customFilter["F_kd_CheckBox"].ToString();
            string F_kd_CheckBox1 = customFilter["F_kd_CheckBox1"].ToString();

            //F_kd_CheckBox   其中是代基础资料
            //F_kd_CheckBox1   表示是销售部
            if (F_kd_CheckBox == "True" && F_kd_CheckBox1 == "True")
            {
                // Province-with-manager layout: it has no THBL column, which matches the empty
                // THBL text that the first query writes.
                header.AddChild("shengfen", new LocaleValue("省份", this.Context.UserLocale.LCID), SqlStorageType.Sqlvarchar);
                header.AddChild("sqjl", new LocaleValue("省区经理", this.Context.UserLocale.LCID), SqlStorageType.Sqlvarchar);
                header.AddChild("XiaoShouZhiBiao", new LocaleValue("当月指标", Context.UserLocale.LCID),SqlStorageType.SqlDecimal);
                header.AddChild("XiaoShouEr", new LocaleValue("销售额", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
                header.AddChild("XiaoShouChenBen", new LocaleValue("销售成本", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
                header.AddChild("MaoLi", new LocaleValue("毛利", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
                header.AddChild("WanChenLv", new LocaleValue("当月指标完成率(%)", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
            }
            else if (F_kd_CheckBox == "False" && F_kd_CheckBox1 == "True")
            {
                // The sqjl key is reused here with a department caption, because the department
                // query stores the department name under the alias sqjl.
                header.AddChild("sqjl", new LocaleValue("销售部门", this.Context.UserLocale.LCID), SqlStorageType.Sqlvarchar);
                header.AddChild("XiaoShouZhiBiao", new LocaleValue("当月指标", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
                header.AddChild("XiaoShouEr", new LocaleValue("销售额", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
                header.AddChild("XiaoShouChenBen", new LocaleValue("销售成本", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
                header.AddChild("MaoLi", new LocaleValue("毛利", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
                header.AddChild("WanChenLv", new LocaleValue("当月指标完成率(%)", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
                // The return ratio is shown only in this layout, the one layout whose query
                // computes it.
                header.AddChild("THBL", new LocaleValue("退货比例(%)", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
            }
            else if (F_kd_CheckBox=="True"&& F_kd_CheckBox1=="False")
            {
                // Province-only layout: it has no target or completion columns, because the third
                // query has no target data to give them.
                header.AddChild("shengfen", new LocaleValue("省份", this.Context.UserLocale.LCID), SqlStorageType.Sqlvarchar);
                header.AddChild("XiaoShouEr", new LocaleValue("销售额", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
                header.AddChild("XiaoShouChenBen", new LocaleValue("销售成本", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
                header.AddChild("MaoLi", new LocaleValue("毛利", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
            }
            return header;
        }

        #endregion

        #region 报表合计
        /// <summary>
        /// Returns the columns that the summary rows add up; the names must match the header keys
        /// of the current layout.
        /// </summary>
        public override List<SummaryField> GetSummaryColumnInfo(IRptParams filter)
        {
            List<SummaryField> fields = new List<SummaryField>();
            DynamicObject customFilter = filter.FilterParameter.CustomFilter;
            string F_kd_CheckBox = customFilter["F_kd_CheckBox"].ToString();
            // The target is summed only when F_kd_CheckBox is "False", the department layout. In
            // the province-with-manager layout the target column is shown but not totalled, and
            // the province-only layout has no target column.
            if (F_kd_CheckBox == "False") {
                fields.Add(new SummaryField(string.Format(@"XiaoShouZhiBiao"), BOSEnums.Enu_SummaryType.SUM));
            }

            fields.Add(new SummaryField(string.Format(@"XiaoShouEr"), BOSEnums.Enu_SummaryType.SUM));
            fields.Add(new SummaryField(string.Format(@"XiaoShouChenBen"), BOSEnums.Enu_SummaryType.SUM));
            fields.Add(new SummaryField(string.Format(@"MaoLi"), BOSEnums.Enu_SummaryType.SUM));
            return fields;
        }
        #endregion

        #region 业务逻辑处理
        /// 取数逻辑
        ///<param name="filter">过滤框的内容</param>
        ///<param name="tableName">这个是临时表的名称，将数据保存到这个临时表里面</param>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            // Fills tableName by running one SELECT … INTO statement chosen by the two flags; the
            // dates, the province list and the manager id all come from the custom filter.
            DynamicObject customFilter = filter.FilterParameter.CustomFilter;
            string Date = customFilter["FDate"].ToString();
            string Date1 = customFilter["FDate1"].ToString();
            string F_kd_CheckBox = customFilter["F_kd_CheckBox"].ToString();
            string F_kd_CheckBox1 = customFilter["F_kd_CheckBox1"].ToString();

            // An empty string means the province multi-select puts no condition on the query.
            string KSQL_WHERE = "";

            #region 这里是省份的SQL
            // F_PAEZ_SF is a multi-select whose rows carry the chosen entry ids in F_PAEZ_SF_Id.
            if (((DynamicObjectCollection)filter.FilterParameter.CustomFilter["F_PAEZ_SF"]).Count > 0)
            {
                foreach (var item in (DynamicObjectCollection)filter.FilterParameter.CustomFilter["F_PAEZ_SF"])
                {
                    // Each id is quoted and its single quotes are doubled; for example, the ids
                    // 101 and 102 build the text '101','102', with a trailing comma.
                    KSQL_WHERE = KSQL_WHERE + "'" + Convert.ToString(item["F_PAEZ_SF_Id"]).Replace("'", "''") + "',";
                }
                // Substring drops the trailing comma. The ids are then mapped to their FDATAVALUE
                // text, because the queries compare provinces by that text and not by id.
                KSQL_WHERE = " and DanXuanFuZhuZiLiao.FDATAVALUE in (select FDATAVALUE from T_BAS_ASSISTANTDATAENTRY_L where fentryid in (" + KSQL_WHERE.Substring(0, KSQL_WHERE.Length - 1) + "))";
            }
            #endregion

            #region 这里是销售组织
            string sqlCheck = "";
            // Builds the same id list but tests XSDD.shengfen, because the province-only query
            // selects straight from the XSDD subquery and has no DanXuanFuZhuZiLiao alias at its
            // outer level.
            if (((DynamicObjectCollection)filter.FilterParameter.CustomFilter["F_PAEZ_SF"]).Count > 0)
            {
                foreach (var item in (DynamicObjectCollection)filter.FilterParameter.CustomFilter["F_PAEZ_SF"])
                {
                    sqlCheck = sqlCheck + "'" + Convert.ToString(item["F_PAEZ_SF_Id"]).Replace("'", "''") + "',";
                }
                sqlCheck = " and XSDD.shengfen in (select FDATAVALUE from T_BAS_ASSISTANTDATAENTRY_L where fentryid in (" + sqlCheck.Substring(0, sqlCheck.Length - 1) + "))";
            }
            #endregion

            #region 省区经理
            // An empty string means no manager condition.
            string jiank = "";
            // An id of "0" or "-1" counts as no manager chosen.
            if (customFilter["F_kd_sqjl_Id"].ToString() != "0" && customFilter["F_kd_sqjl_Id"].ToString() != "-1")
            {
                // Looks up the salesperson with this id, finds the employee whose FSTAFFNUMBER
                // equals the salesperson's FNUMBER, and compares that employee's name with the
                // name on each target row. If the lookup finds no name, the comparison is never
                // true and no rows come back. If it finds more than one distinct name, SQL Server
                // fails the statement, since the subquery is used as a single value.
                jiank = string.Format(
                    @" and T_HR_EMPINFO_L.FNAME= (select distinct FNAME  from V_BD_SALESMAN XSY --销售员表 
                                        left join T_HR_EMPINFO YG--员工表
                                        on YG.FSTAFFNUMBER=XSY.FNUMBER
                                        left join T_HR_EMPINFO_L YG_TI--员工明细表
                                        on YG_TI.FID=YG.FID 
									    where XSY.fid = '{0}'
										)", customFilter["F_kd_sqjl_Id"].ToString().Replace("'", "''"));
            }
            #endregion

            //F_kd_CheckBox 这个是 基础资料那一行
            //F_kd_CheckBox1 这个是 销售部门那一行
            if (F_kd_CheckBox == "True" && F_kd_CheckBox1 == "True")
            {
                //改第二列
                KSQL_SEQ = string.Format(KSQL_SEQ, @"DanXuanFuZhuZiLiao.FDATAVALUE");
                try
                {
                    // Placeholders: {0} is the temp table, {1} and {2} bound both the order dates
                    // and the target months, {3} is the province condition, {4} is KSQL_SEQ after
                    // it has been given the province column, and {5} is the manager condition.
                    var sql = "";
                    // Starts from the target entries, joins their month, province, salesperson,
                    // department and employee name, and then left-joins the order totals grouped
                    // by province, department and month. Sales therefore reach a target row only
                    // when all three of these match. The result has one row per manager name,
                    // province and target amount. Casting to numeric(38,0) drops the decimals.
                    // Nullif turns a zero target into a null rate. For example, a target of 1000,
                    // sales of 1234.4 and a cost of 800 give XiaoShouEr 1234, MaoLi 434 and
                    // WanChenlv 123.
                    sql = string.Format(@"/*dialect*/
(select T_HR_EMPINFO_L.FNAME sqjl,DanXuanFuZhuZiLiao.FDATAVALUE shengfen,cast(round((kd_t_Cust_Entry100093.F_PAEZ_DANYUEZHIBIAO),100) as  numeric(38,0)) XiaoShouZhiBiao,
case when sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNT),100) as  numeric(38,0)) end  XiaoShouEr,
case when sum(XSDD.FCB) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FCB),100) as  numeric(38,0))  end  XiaoShouChenBen,
 cast(round(((case when sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else sum(XSDD.FALLAMOUNT) end)),100) as  numeric(38,0))- cast(round( (case when sum(XSDD.FCB) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FCB),100) as  numeric(38,0))  end),100) as  numeric(38,0)) MaoLi
,
cast(round(((case when sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else sum(XSDD.FALLAMOUNT) end))/(nullif(kd_t_Cust_Entry100093.F_PAEZ_DANYUEZHIBIAO,0))*100,100) as  numeric(38,0))
 WanChenlv,0 FAMOUNTDIGITS,'' THBL,{4} into {0} from kd_t_Cust_Entry100093
left join kd_t_Cust_Entry100092 on kd_t_Cust_Entry100092.FID=kd_t_Cust_Entry100093.FID
left join T_BAS_ASSISTANTDATAENTRY_L DanXuanFuZhuZiLiao on DanXuanFuZhuZiLiao.FENTRYID =kd_t_Cust_Entry100093.F_PAEZ_SF and DanXuanFuZhuZiLiao.FLOCALEID=2052
left join V_BD_SALESMAN on V_BD_SALESMAN.fid=kd_t_Cust_Entry100093.F_PAEZ_XIAOSHOURENYUAN
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_BD_STAFFTEMP on T_BD_STAFFTEMP.FSTAFFID=T_BD_STAFF.FSTAFFID
left join T_BD_DEPARTMENT_L on T_BD_DEPARTMENT_L.FDEPTID=T_BD_STAFFTEMP.FDEPTID and T_BD_DEPARTMENT_L.FLOCALEID=2052
left join T_ORG_POST_L on T_ORG_POST_L.FPOSTID=T_BD_STAFF.FPOSTID and T_ORG_POST_L.FLOCALEID=2052
left join T_HR_EMPINFO on T_HR_EMPINFO.fid=T_BD_STAFF.FEmpInfoId
left join T_HR_EMPINFO_L on T_HR_EMPINFO_L.FID=T_HR_EMPINFO.FID and T_HR_EMPINFO_L.FLOCALEID=2052
left join (select sum(case when T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY=0 then  T_SAL_ORDERENTRY.F_KD_AMOUNT2*T_SAL_ORDERENTRY.FQTY else T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY end) FCB,sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) FALLAMOUNT,DanXuanFuZhuZiLiao.FDATAVALUE shengfen,T_BD_DEPARTMENT_L.FNAME bm,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120) fdate from T_SAL_ORDERENTRY 
left join T_SAL_ORDER on T_SAL_ORDER.FID=T_SAL_ORDERENTRY.FID 
left join T_SAL_ORDERENTRY_F on T_SAL_ORDERENTRY_F.FENTRYID=T_SAL_ORDERENTRY.FENTRYID 
left join T_BAS_ASSISTANTDATAENTRY_L DanXuanFuZhuZiLiao on DanXuanFuZhuZiLiao.FENTRYID =T_SAL_ORDER.F_kd_Assistant1 and DanXuanFuZhuZiLiao.FLOCALEID=2052
left join V_BD_SALESMAN on V_BD_SALESMAN.fid=T_SAL_ORDER.FSALERID
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_BD_STAFFTEMP on T_BD_STAFFTEMP.FSTAFFID=T_BD_STAFF.FSTAFFID
left join T_BD_DEPARTMENT_L on T_BD_DEPARTMENT_L.FDEPTID=T_BD_STAFFTEMP.FDEPTID and T_BD_DEPARTMENT_L.FLOCALEID=2052
left join T_HR_EMPINFO on T_HR_EMPINFO.fid=T_BD_STAFF.FEmpInfoId
left join T_HR_EMPINFO_L on T_HR_EMPINFO_L.FID=T_HR_EMPINFO.FID and T_HR_EMPINFO_L.FLOCALEID=2052
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERENTRY.FMATERIALID
where T_SAL_ORDER.FDATE>='{1}' and T_SAL_ORDER.FDATE<='{2}' and T_SAL_ORDER.FDOCUMENTSTATUS='C' and (T_SAL_ORDER.FCLOSESTATUS='A' or (T_SAL_ORDER.FCLOSESTATUS='B' and 
T_SAL_ORDERENTRY.FMRPCLOSESTATUS='B')) and FMRPTERMINATESTATUS='A'  group by DanXuanFuZhuZiLiao.FDATAVALUE,T_BD_DEPARTMENT_L.FNAME,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120)
) XSDD on XSDD.shengfen=DanXuanFuZhuZiLiao.FDATAVALUE and XSDD.bm=T_BD_DEPARTMENT_L.FNAME and CONVERT(varchar(7),kd_t_Cust_Entry100092.F_DATEMM,120)=XSDD.fdate 
where F_DATEMM>='{1}' and F_DATEMM<='{2}' {3} {5}  group by T_HR_EMPINFO_L.FNAME,DanXuanFuZhuZiLiao.FDATAVALUE,kd_t_Cust_Entry100093.F_PAEZ_DANYUEZHIBIAO )"

        , tableName, Date, Date1, KSQL_WHERE, KSQL_SEQ, jiank);
                    // SELECT … INTO creates tableName from the result, so that table must not
                    // exist before this call.
                    DBUtils.Execute(this.Context, sql);
                }
                catch (Exception e)
                {
                    throw e;
                }

            }
            else if (F_kd_CheckBox == "False" && F_kd_CheckBox1 == "True")
            {
                //改第二列
                KSQL_SEQ = string.Format(KSQL_SEQ, @"sqjl");
                try
                {
                    // Here {3} is filled with an empty string, so the province choice does not
                    // narrow this layout; only the manager condition in {5} applies. The
                    // department name is also the column given to KSQL_SEQ.
                    var sql = "";
                    // The inner query gives one row per target row and month, with the department's
                    // sales of that month. The middle query sums the targets per department and
                    // month and takes those sales once, and the outer query sums the months per
                    // department, so each target and each sale is counted once. The
                    // inner XSDD subquery also groups by FALLAMOUNT_LC, which puts negative
                    // amounts in their own rows. That lets FALLAMOUNTf collect only the negative
                    // (return) amounts. XiaoShouErf flips that sum to a positive number. BL is net
                    // sales plus returns. THBL is returns divided by BL times 100, and it is 0
                    // when either is 0. For example, net sales of 900 and returns of 100 give a BL
                    // of 1000 and a THBL of 10.00. Cost per line is price times quantity, falling
                    // back to F_KD_AMOUNT2 times quantity when that product is 0.
                    sql = string.Format(@"/*dialect*/
select sqjl,sum(XiaoShouZhiBiao) XiaoShouZhiBiao,sum(XiaoShouEr) XiaoShouEr,sum(XiaoShouErf) XiaoShouErf,case when sum(BL)=0 or sum(XiaoShouErf) =0 then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XiaoShouErf)/sum(BL)*100,100) as  numeric(38,2)) end THBL,sum(XiaoShouChenBen) XiaoShouChenBen,sum(XiaoShouEr)-sum(XiaoShouChenBen) MaoLi,
case when sum(XiaoShouZhiBiao)=0 then 0 else cast(round(sum(XiaoShouEr)/sum(XiaoShouZhiBiao)*100,100) as  numeric(38,0)) end WanChenlv,2 FAMOUNTDIGITS,{4} into {0} from
(select sqjl,sum(XiaoShouZhiBiao) XiaoShouZhiBiao,fdd,max(XiaoShouEr) XiaoShouEr,max(XiaoShouErf) XiaoShouErf,max(BL) BL,max(XiaoShouChenBen) XiaoShouChenBen from
(select T_BD_DEPARTMENT_L.FNAME sqjl,cast(round((kd_t_Cust_Entry100093.F_PAEZ_DANYUEZHIBIAO),100) as  numeric(38,0)) XiaoShouZhiBiao,CONVERT(varchar(7),kd_t_Cust_Entry100092.F_DATEMM,120) fdd,
case when sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNT),100) as  numeric(38,0)) end  XiaoShouEr,
case when sum(XSDD.FALLAMOUNTf) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNTf)*-1,100) as  numeric(38,0)) end  XiaoShouErf,
(case when sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNT),100) as  numeric(38,0)) end)+(case when sum(XSDD.FALLAMOUNTf) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNTf)*-1,100) as  numeric(38,0)) end ) BL,
case when sum(XSDD.FCB) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FCB),100) as  numeric(38,0))  end  XiaoShouChenBen
 from kd_t_Cust_Entry100093
left join kd_t_Cust_Entry100092 on kd_t_Cust_Entry100092.FID=kd_t_Cust_Entry100093.FID
left join V_BD_SALESMAN on V_BD_SALESMAN.fid=kd_t_Cust_Entry100093.F_PAEZ_XIAOSHOURENYUAN
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_BD_STAFFTEMP on T_BD_STAFFTEMP.FSTAFFID=T_BD_STAFF.FSTAFFID
left join T_BD_DEPARTMENT_L on T_BD_DEPARTMENT_L.FDEPTID=T_BD_STAFFTEMP.FDEPTID and T_BD_DEPARTMENT_L.FLOCALEID=2052
left join T_ORG_POST_L on T_ORG_POST_L.FPOSTID=T_BD_STAFF.FPOSTID and T_ORG_POST_L.FLOCALEID=2052
left join T_HR_EMPINFO on T_HR_EMPINFO.fid=T_BD_STAFF.FEmpInfoId
left join T_HR_EMPINFO_L on T_HR_EMPINFO_L.FID=T_HR_EMPINFO.FID and T_HR_EMPINFO_L.FLOCALEID=2052
left join (select sum(case when T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY=0 then  T_SAL_ORDERENTRY.F_KD_AMOUNT2*T_SAL_ORDERENTRY.FQTY else T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY end) FCB,case when T_SAL_ORDERENTRY_F.FALLAMOUNT_LC<0 then sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) end FALLAMOUNTf,sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) FALLAMOUNT,T_BD_DEPARTMENT_L.FNAME bm,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120) fdate from T_SAL_ORDERENTRY 
left join T_SAL_ORDER on T_SAL_ORDER.FID=T_SAL_ORDERENTRY.FID 
left join T_SAL_ORDERENTRY_F on T_SAL_ORDERENTRY_F.FENTRYID=T_SAL_ORDERENTRY.FENTRYID 
left join V_BD_SALESMAN on V_BD_SALESMAN.fid=T_SAL_ORDER.FSALERID
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_BD_STAFFTEMP on T_BD_STAFFTEMP.FSTAFFID=T_BD_STAFF.FSTAFFID
left join T_BD_DEPARTMENT_L on T_BD_DEPARTMENT_L.FDEPTID=T_BD_STAFFTEMP.FDEPTID and T_BD_DEPARTMENT_L.FLOCALEID=2052
left join T_HR_EMPINFO on T_HR_EMPINFO.fid=T_BD_STAFF.FEmpInfoId
left join T_HR_EMPINFO_L on T_HR_EMPINFO_L.FID=T_HR_EMPINFO.FID and T_HR_EMPINFO_L.FLOCALEID=2052
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERENTRY.FMATERIALID
where T_SAL_ORDER.FDATE>='{1}' and T_SAL_ORDER.FDATE<='{2}' and T_SAL_ORDER.FDOCUMENTSTATUS='C' and (T_SAL_ORDER.FCLOSESTATUS='A' or (T_SAL_ORDER.FCLOSESTATUS='B' and 
T_SAL_ORDERENTRY.FMRPCLOSESTATUS='B')) and FMRPTERMINATESTATUS='A'  group by T_BD_DEPARTMENT_L.FNAME,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120),T_SAL_ORDERENTRY_F.FALLAMOUNT_LC
) XSDD on XSDD.bm=T_BD_DEPARTMENT_L.FNAME and CONVERT(varchar(7),kd_t_Cust_Entry100092.F_DATEMM,120)=XSDD.fdate 
where F_DATEMM>='{1}' and F_DATEMM<='{2}' {3} {5}  group by T_BD_DEPARTMENT_L.FNAME,kd_t_Cust_Entry100093.FENTRYID,kd_t_Cust_Entry100093.F_PAEZ_DANYUEZHIBIAO,CONVERT(varchar(7),kd_t_Cust_Entry100092.F_DATEMM,120) ) ad group by sqjl,fdd) md group by sqjl"

        , tableName, Date, Date1, "", KSQL_SEQ, jiank);
                    // As in the other layouts, SELECT … INTO creates the temp table. Its
                    // FAMOUNTDIGITS is 2, where the first layout writes 0.
                    DBUtils.Execute(this.Context, sql);
                }
                catch (Exception e)
                {
                    throw e;
                }

            }
            else if (F_kd_CheckBox == "True" && F_kd_CheckBox1 == "False")
            {
                //改第二列
                KSQL_SEQ = string.Format(KSQL_SEQ, @"XSDD.shengfen");
                try
                {
                    // Province-only layout: it uses no target table, no department and no manager,
                    // and {5} is not part of this template, so the manager filter has no effect
                    // here.
                    var sql = "";
                    // The inner query sums the qualifying order lines per province and month, and
                    // the outer query sums those months per province. Orders count only when their
                    // document status is 'C', they are either not closed ('A') or closed with the
                    // line's MRP close status 'B', and their terminate status is 'A'. For example,
                    // sales of 5000.6 and a cost of 3000.2 round to 5001 and 3000, which gives
                    // MaoLi 2001.
                    sql = string.Format(@"/*dialect*/
(select XSDD.shengfen shengfen,
case when sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNT),100) as  numeric(38,0)) end  XiaoShouEr,
case when sum(XSDD.FCB) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FCB),100) as  numeric(38,0))  end  XiaoShouChenBen,
 cast(round(((case when sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else sum(XSDD.FALLAMOUNT) end)),100) as  numeric(38,0))- cast(round( (case when sum(XSDD.FCB) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FCB),100) as  numeric(38,0))  end),100) as  numeric(38,0)) MaoLi
,2 FAMOUNTDIGITS,'' THBL,{4} into {0}  from  (select sum(case when T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY=0 then  T_SAL_ORDERENTRY.F_KD_AMOUNT2*T_SAL_ORDERENTRY.FQTY else T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY end) FCB,sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) FALLAMOUNT,DanXuanFuZhuZiLiao.FDATAVALUE shengfen,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120) fdate from T_SAL_ORDERENTRY 
left join T_SAL_ORDER on T_SAL_ORDER.FID=T_SAL_ORDERENTRY.FID 
left join T_SAL_ORDERENTRY_F on T_SAL_ORDERENTRY_F.FENTRYID=T_SAL_ORDERENTRY.FENTRYID 
left join T_BAS_ASSISTANTDATAENTRY_L DanXuanFuZhuZiLiao on DanXuanFuZhuZiLiao.FENTRYID =T_SAL_ORDER.F_kd_Assistant1 and DanXuanFuZhuZiLiao.FLOCALEID=2052
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERENTRY.FMATERIALID
where T_SAL_ORDER.FDATE>='{1}' and T_SAL_ORDER.FDATE<='{2}' and T_SAL_ORDER.FDOCUMENTSTATUS='C' and (T_SAL_ORDER.FCLOSESTATUS='A' or (T_SAL_ORDER.FCLOSESTATUS='B' and 
T_SAL_ORDERENTRY.FMRPCLOSESTATUS='B')) and FMRPTERMINATESTATUS='A'  group by DanXuanFuZhuZiLiao.FDATAVALUE,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120)
) XSDD
 where 1=1 {3}
 group by XSDD.shengfen )"

        , tableName, Date, Date1, sqlCheck, KSQL_SEQ);
                    // Runs the statement that creates tableName. When both flags are "False", none
                    // of the three branches runs and no table is created.
                    DBUtils.Execute(this.Context, sql);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

        }

        #endregion

        #region 报表标题
        /// <summary>
        /// Adds the selected dates as titles and, in the department layout, the completion rate
        /// across all departments as the F_PAEZ_Text title.
        /// </summary>
        public override ReportTitles GetReportTitles(IRptParams filter)
        {
            ReportTitles reportTitles = new ReportTitles();
            string date = filter.FilterParameter.CustomFilter["FDate"].ToString();
            string date2 = filter.FilterParameter.CustomFilter["FDate1"].ToString();
            // A date title is added only when the filter's date text is not empty.
            if (date != "" && date != null)
            {
                reportTitles.AddTitle("F_PAEZ_Date", date);
            }
            if (date2 != "" && date2 != null)
            {
                reportTitles.AddTitle("F_PAEZ_Date1", date2);
            }

            // Reads the flags and dates again, because this method does not share state with
            // BuilderReportSqlAndTempTable.
            DynamicObject customFilter = filter.FilterParameter.CustomFilter;
            string Date = customFilter["FDate"].ToString();
            string Date1 = customFilter["FDate1"].ToString();
            string F_kd_CheckBox = customFilter["F_kd_CheckBox"].ToString();
            string F_kd_CheckBox1 = customFilter["F_kd_CheckBox1"].ToString();

            #region 这里是省份的SQL
            // Builds the same province text as in BuilderReportSqlAndTempTable, using the same
            // quoting and trailing-comma removal.
            string KSQL_WHERE = "";
            if (((DynamicObjectCollection)filter.FilterParameter.CustomFilter["F_PAEZ_SF"]).Count > 0)
            {
                foreach (var item in (DynamicObjectCollection)filter.FilterParameter.CustomFilter["F_PAEZ_SF"])
                {
                    KSQL_WHERE = KSQL_WHERE + "'" + Convert.ToString(item["F_PAEZ_SF_Id"]).Replace("'", "''") + "',";
                }
                KSQL_WHERE = " and DanXuanFuZhuZiLiao.FDATAVALUE in (select FDATAVALUE from T_BAS_ASSISTANTDATAENTRY_L where fentryid in (" + KSQL_WHERE.Substring(0, KSQL_WHERE.Length - 1) + "))";
            }
            #endregion
            #region 省区经理
            // Builds the same manager condition as in BuilderReportSqlAndTempTable, so the title
            // rate covers the same manager's rows as the report body.
            string jiank = "";
            if (customFilter["F_kd_sqjl_Id"].ToString() != "0" && customFilter["F_kd_sqjl_Id"].ToString() != "-1")
            {
                jiank = string.Format(
                    @" and T_HR_EMPINFO_L.FNAME= (select distinct FNAME  from V_BD_SALESMAN XSY --销售员表 
                                        left join T_HR_EMPINFO YG--员工表
                                        on YG.FSTAFFNUMBER=XSY.FNUMBER
                                        left join T_HR_EMPINFO_L YG_TI--员工明细表
                                        on YG_TI.FID=YG.FID 
									    where XSY.fid = '{0}'
										)", customFilter["F_kd_sqjl_Id"].ToString().Replace("'", "''"));
            }

            #endregion

            // This repeats the department query, with its middle query, without grouping by
            // department. It yields the completion rate across all departments: total sales
            // divided by total targets, times 100, and 0 when the total target is 0.
            if (F_kd_CheckBox=="False")
            {
                // Runs only when F_kd_CheckBox is "False", the same test that decides whether
                // GetSummaryColumnInfo totals the target.
                var sql = "";
                // The per-target and per-month levels are the same as in the department query. The
                // outermost level has no GROUP BY, so it yields a single row. For example, total
                // sales of 1500 against total targets of 2000 give 75.
                sql = string.Format(@"/*dialect*/select 
case when sum(XiaoShouZhiBiao)=0 then 0 else cast(round(sum(XiaoShouEr)/sum(XiaoShouZhiBiao)*100,100) as  numeric(38,0)) end WanChenlv from
(select sum(XiaoShouZhiBiao) XiaoShouZhiBiao,max(XiaoShouEr) XiaoShouEr from
(select T_BD_DEPARTMENT_L.FNAME sqjl,cast(round((kd_t_Cust_Entry100093.F_PAEZ_DANYUEZHIBIAO),100) as  numeric(38,0)) XiaoShouZhiBiao,CONVERT(varchar(7),kd_t_Cust_Entry100092.F_DATEMM,120) fdd,
case when sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNT),100) as  numeric(38,0)) end  XiaoShouEr,
case when sum(XSDD.FALLAMOUNTf) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNTf)*-1,100) as  numeric(38,0)) end  XiaoShouErf,
case when sum(XSDD.FCB) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FCB),100) as  numeric(38,0))  end  XiaoShouChenBen
 from kd_t_Cust_Entry100093
left join kd_t_Cust_Entry100092 on kd_t_Cust_Entry100092.FID=kd_t_Cust_Entry100093.FID
left join V_BD_SALESMAN on V_BD_SALESMAN.fid=kd_t_Cust_Entry100093.F_PAEZ_XIAOSHOURENYUAN
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_BD_STAFFTEMP on T_BD_STAFFTEMP.FSTAFFID=T_BD_STAFF.FSTAFFID
left join T_BD_DEPARTMENT_L on T_BD_DEPARTMENT_L.FDEPTID=T_BD_STAFFTEMP.FDEPTID and T_BD_DEPARTMENT_L.FLOCALEID=2052
left join T_ORG_POST_L on T_ORG_POST_L.FPOSTID=T_BD_STAFF.FPOSTID and T_ORG_POST_L.FLOCALEID=2052
left join T_HR_EMPINFO on T_HR_EMPINFO.fid=T_BD_STAFF.FEmpInfoId
left join T_HR_EMPINFO_L on T_HR_EMPINFO_L.FID=T_HR_EMPINFO.FID and T_HR_EMPINFO_L.FLOCALEID=2052
left join (select sum(case when T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY=0 then  T_SAL_ORDERENTRY.F_KD_AMOUNT2*T_SAL_ORDERENTRY.FQTY else T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY end) FCB,case when T_SAL_ORDERENTRY_F.FALLAMOUNT_LC<0 then sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) end FALLAMOUNTf,sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) FALLAMOUNT,T_BD_DEPARTMENT_L.FNAME bm,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120) fdate from T_SAL_ORDERENTRY 
left join T_SAL_ORDER on T_SAL_ORDER.FID=T_SAL_ORDERENTRY.FID 
left join T_SAL_ORDERENTRY_F on T_SAL_ORDERENTRY_F.FENTRYID=T_SAL_ORDERENTRY.FENTRYID 
left join V_BD_SALESMAN on V_BD_SALESMAN.fid=T_SAL_ORDER.FSALERID
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_BD_STAFFTEMP on T_BD_STAFFTEMP.FSTAFFID=T_BD_STAFF.FSTAFFID
left join T_BD_DEPARTMENT_L on T_BD_DEPARTMENT_L.FDEPTID=T_BD_STAFFTEMP.FDEPTID and T_BD_DEPARTMENT_L.FLOCALEID=2052
left join T_HR_EMPINFO on T_HR_EMPINFO.fid=T_BD_STAFF.FEmpInfoId
left join T_HR_EMPINFO_L on T_HR_EMPINFO_L.FID=T_HR_EMPINFO.FID and T_HR_EMPINFO_L.FLOCALEID=2052
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERENTRY.FMATERIALID
where T_SAL_ORDER.FDATE>='{1}' and T_SAL_ORDER.FDATE<='{2}' and T_SAL_ORDER.FDOCUMENTSTATUS='C' and (T_SAL_ORDER.FCLOSESTATUS='A' or (T_SAL_ORDER.FCLOSESTATUS='B' and 
T_SAL_ORDERENTRY.FMRPCLOSESTATUS='B')) and FMRPTERMINATESTATUS='A'  group by T_BD_DEPARTMENT_L.FNAME,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120),T_SAL_ORDERENTRY_F.FALLAMOUNT_LC
) XSDD on XSDD.bm=T_BD_DEPARTMENT_L.FNAME and CONVERT(varchar(7),kd_t_Cust_Entry100092.F_DATEMM,120)=XSDD.fdate 
where F_DATEMM>='{1}' and F_DATEMM<='{2}' {4}  group by T_BD_DEPARTMENT_L.FNAME,kd_t_Cust_Entry100093.FENTRYID,kd_t_Cust_Entry100093.F_PAEZ_DANYUEZHIBIAO,CONVERT(varchar(7),kd_t_Cust_Entry100092.F_DATEMM,120) ) ad group by sqjl,fdd) md"

        , 1, Date, Date1, KSQL_WHERE, jiank);
                // Runs the query and reads its result instead of writing it to a table.
                DataSet rt = DBUtils.ExecuteDataSet(this.Context, sql);
                // The result always has one row, so Rows[0] exists. With no target rows the sums
                // are null, the cell is null, and the title text comes out empty.
                reportTitles.AddTitle("F_PAEZ_Text", rt.Tables[0].Rows[0][0].ToString());
            }



            // When F_kd_CheckBox is "True", the titles hold only the dates.
            return reportTitles;
        }
        #endregion
    }
}
