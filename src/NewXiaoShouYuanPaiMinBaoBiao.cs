/*
 * Builds a salesperson ranking report on the Kingdee BOS report service. For each salesperson it
 * shows monthly targets, sales-order amounts, cost, gross profit, completion rate and return ratio
 * over a chosen date range. Initialize sets the fixed report properties. GetReportHeaders and
 * GetSummaryColumnInfo describe the columns, and BuilderReportSqlAndTempTable fills the temporary
 * table named by tableName; header keys must match the column aliases that SQL writes.
 * GetReportTitles reads the same filter fields (FDate, FDate1, F_PAEZ_XiaoShouYuan_Id) to fill the
 * title area and runs its own query for one overall completion rate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace weltetra
{
    /// <summary>
    /// Report service that holds no fields of its own. Each method rebuilds its queries from the
    /// filter and the user context, except that BuilderReportSqlAndTempTable overwrites the
    /// inherited KSQL_SEQ.
    /// </summary>
    [Description("新销售员排名表")]

    public class NewXiaoShouYuanPaiMinBaoBiao : SysReportBaseService
    {
        public override void Initialize()
        {
            // The base call runs first, so the property assignments below come after whatever the
            // base sets.
            base.Initialize();
            this.ReportProperty.IdentityFieldName = "FIDENTITYID";//必须加上表体主键
            this.ReportProperty.ReportType = ReportType.REPORTTYPE_NORMAL;//报表类型
            // With group summary on, totals are taken over the columns that GetSummaryColumnInfo
            // lists.
            this.ReportProperty.IsGroupSummary = true;//是否分组汇总
            this.ReportProperty.ReportName = new LocaleValue("新销售员排名表", Context.UserLocale.LCID);//报表名称
            //用控制币别精度的字段来设置货币的小数位数
            DecimalControlField decimalControlField = new DecimalControlField
            {
                ByDecimalControlFieldName = "xiaoshouer",
                DecimalControlFieldName = "FAMOUNTDIGITS"
            };

        }
        /// <summary>
        /// 【可根据需要改写】
        /// 设置报表表头
        /// </summary>
        /// <param name="filter">过滤条件</param>
        public override ReportHeader GetReportHeaders(IRptParams filter)
        {

            // Each key must equal a column alias in the table built by
            // BuilderReportSqlAndTempTable. XiaoShouErf and FAMOUNTDIGITS are also in that table
            // but get no header here.
            ReportHeader header = new ReportHeader();


            //对各字段进行赋值,列的信息进行制定,包括(key,列标题，列类型)

            header.AddChild("XiaoShouYuanName", new LocaleValue("销售员", Context.UserLocale.LCID), SqlStorageType.Sqlvarchar);
            // Target, sales, cost and gross profit are declared decimal, but the SQL casts them to
            // numeric(38,0), so they arrive as whole numbers.
            header.AddChild("XiaoShouZhiBiao", new LocaleValue("当月指标", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
            header.AddChild("XiaoShouEr", new LocaleValue("销售额", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
            header.AddChild("XiaoShouChenBen", new LocaleValue("销售成本", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
            header.AddChild("MaoLi", new LocaleValue("毛利", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
            // The completion rate is a whole percent from numeric(38,0); the return ratio THBL
            // keeps two decimals from numeric(38,2).
            header.AddChild("WanChenlv", new LocaleValue("当月指标完成率(%)", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
            header.AddChild("THBL", new LocaleValue("退货比例(%)", Context.UserLocale.LCID), SqlStorageType.SqlDecimal);
            return header;

        }

        /// <summary>
        /// 【可根据情况改写】
        /// 返回合计列的数据,合计列根据此方法返回的合计列进行合计，不会根据表头数据类型来分析哪些列需要合计，用户可根据情况自己指定需要合计的列（汇总字段）
        /// </summary>
        /// <param name="filter">过滤条件</param>
        /// <returns>汇总字段组</returns>
        public override List<SummaryField> GetSummaryColumnInfo(IRptParams filter)
        {
            List<SummaryField> columnInfo;

            // Only the four money columns are summed. The name column and both percentage columns
            // are not in this list, so the totals row adds no rates together.
            columnInfo = new List<SummaryField>()
            {
                 //要合计的列
                new SummaryField(string.Format("XiaoShouZhiBiao"),Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM),

                 //要合计的列
                new SummaryField(string.Format("XiaoShouEr"),Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM),

                //要合计的列
                new SummaryField(string.Format("XiaoShouChenBen"),Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM),

                 //要合计的列
                new SummaryField(string.Format("MaoLi"),Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM),
            };


            return columnInfo;
        }
        /// <summary>
        /// Runs one SELECT ... INTO that creates tableName with one row per employee name. The
        /// current user's post picks one of two statements, which differ only in a post-name
        /// filter.
        /// </summary>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            DynamicObject customFilter = filter.FilterParameter.CustomFilter;
            // The dates are inlined into the SQL as literals; doubling single quotes keeps any
            // quote in the value inside the literal.
            string oneTime = customFilter["FDate"].ToString().Replace("'", "''");
            string twoTime = customFilter["FDate1"].ToString().Replace("'", "''");
            int userid = Convert.ToInt32(Context.UserId);
            // Looks up the post name of the current login's linked employee, taking only the first
            // post (FISFIRSTPOST=1) and only if the name contains none of 总监, 经理 or 副总. A row back
            // means an ordinary post; no row means a manager-type post or no linked employee.
            string sqlBoss = $@"/*dialect*/select T_ORG_POST_L.fname from T_HR_EMPINFO 
left join T_BD_STAFF on T_BD_STAFF.FEmpInfoId=T_HR_EMPINFO.fid
left join T_ORG_POST_L on T_ORG_POST_L.FPOSTID=T_BD_STAFF.FPOSTID
left join T_BD_STAFFPOSTINFO on T_BD_STAFFPOSTINFO.fSTAFFid=T_BD_STAFF.fSTAFFid
left join T_sec_user on T_sec_user.FLINKOBJECT= T_HR_EMPINFO.FPERSONID where 
   T_ORG_POST_L.FNAME not like '%总监%' and T_ORG_POST_L.FNAME not like '%经理%' and T_ORG_POST_L.FNAME not like '%副总%' and T_BD_STAFFPOSTINFO.FISFIRSTPOST=1 and T_sec_user.fuserid= '{userid}'";
            DataSet ds1Boss = DBUtils.ExecuteDataSet(this.Context, sqlBoss);
            // Stays empty unless a salesperson is chosen, and is then appended to the WHERE clause
            // of the middle query.
            string XiaoShouYuanId = "";
            // The values 0 and -1 both count as no salesperson chosen, so the report covers
            // everyone.
            if (customFilter["F_PAEZ_XiaoShouYuan_Id"].ToString() != "0" && customFilter["F_PAEZ_XiaoShouYuan_Id"].ToString() != "-1")
            {
                // Restricts rows to the employee name found for the chosen salesperson id. Because
                // the subquery is compared with =, it must give at most one distinct name; if it
                // gives none, the comparison is unknown and the report is empty.
                XiaoShouYuanId = $@" and
				T_HR_EMPINFO_L.FNAME= (select distinct FNAME
                      from V_BD_SALESMAN XSY --销售员表 
left join T_HR_EMPINFO YG--员工表
on YG.FSTAFFNUMBER=XSY.FNUMBER
left join T_HR_EMPINFO_L YG_TI--员工明细表
on YG_TI.FID=YG.FID 
				where XSY.fid = '{customFilter["F_PAEZ_XiaoShouYuan_Id"].ToString().Replace("'", "''")}'
										)";
            }
            // Fills the {0} placeholder of the inherited KSQL_SEQ expression with
            // XiaoShouYuanName; the result goes into the outer select list. The field itself is
            // overwritten, so later formatting finds no placeholder to fill.
            this.KSQL_SEQ = string.Format(this.KSQL_SEQ, "XiaoShouYuanName");
            try
            {

                string sql1 = "";
                // When the lookup returns rows, salespeople whose post is 省区经理, 大区经理, 大区副经理, 区域总监
                // or 销售总监 are dropped. Otherwise those rows stay in.
                if (ds1Boss.Tables[0].Rows.Count > 0)
                {

                    // The query has three levels. XSDD groups approved (FDOCUMENTSTATUS 'C') order
                    // lines in range by employee name, yyyy-mm month (CONVERT style 120) and line
                    // amount; grouping by the amount lets FALLAMOUNTf hold only negative amounts.
                    // Line cost is F_KD_PRICE×qty, or F_KD_AMOUNT2×qty when that product is zero.
                    // The middle level joins each monthly target row to XSDD by locale-2052
                    // employee name and month, not by id, and the outer level sums per name.
                    sql1 = $@"/*dialect*/
select XiaoShouYuanName,sum(XiaoShouZhiBiao) XiaoShouZhiBiao,sum(XiaoShouEr) XiaoShouEr,sum(XiaoShouErf) XiaoShouErf,case when sum(BL)=0 or sum(XiaoShouErf) =0 then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XiaoShouErf)/sum(BL)*100,100) as  numeric(38,2)) end THBL,sum(XiaoShouChenBen) XiaoShouChenBen,sum(XiaoShouEr)-sum(XiaoShouChenBen) MaoLi,case when sum(XiaoShouZhiBiao)=0 then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XiaoShouEr)/sum(XiaoShouZhiBiao)*100,100) as  numeric(38,0)) end WanChenlv,2 FAMOUNTDIGITS,{this.KSQL_SEQ} into {tableName} from
(select T_HR_EMPINFO_L.FNAME XiaoShouYuanName,cast(round((PAEZ_t_Cust_Entry100013.F_PAEZ_DANYUEZHIBIAO),100) as  numeric(38,0)) XiaoShouZhiBiao,CONVERT(varchar(7),PAEZ_t_Cust_Entry100012.F_DATEMM,120) fdd,
case when sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNT),100) as  numeric(38,0)) end  XiaoShouEr,
case when sum(XSDD.FALLAMOUNTf) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNTf)*-1,100) as  numeric(38,0)) end  XiaoShouErf,
(case when sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNT),100) as  numeric(38,0)) end)+(case when sum(XSDD.FALLAMOUNTf) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNTf)*-1,100) as  numeric(38,0)) end ) BL,
case when sum(XSDD.FCB) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FCB),100) as  numeric(38,0))  end  XiaoShouChenBen from PAEZ_t_Cust_Entry100013
left join PAEZ_t_Cust_Entry100012 on PAEZ_t_Cust_Entry100012.FID=PAEZ_t_Cust_Entry100013.FID
left join V_BD_SALESMAN on V_BD_SALESMAN.fid=PAEZ_t_Cust_Entry100013.F_PAEZ_XIAOSHOURENYUAN
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_ORG_POST_L on T_ORG_POST_L.FPOSTID=T_BD_STAFF.FPOSTID
left join T_HR_EMPINFO on T_HR_EMPINFO.fid=T_BD_STAFF.FEmpInfoId
left join T_HR_EMPINFO_L on T_HR_EMPINFO_L.FID=T_HR_EMPINFO.FID and T_HR_EMPINFO_L.FLOCALEID=2052
left join (select sum(case when T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY=0 then  T_SAL_ORDERENTRY.F_KD_AMOUNT2*T_SAL_ORDERENTRY.FQTY else T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY end) FCB,case when T_SAL_ORDERENTRY_F.FALLAMOUNT_LC<0 then sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) end FALLAMOUNTf,sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) FALLAMOUNT,T_HR_EMPINFO_L.FNAME,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120) fdate from T_SAL_ORDERENTRY 
left join T_SAL_ORDER on T_SAL_ORDER.FID=T_SAL_ORDERENTRY.FID 
left join T_SAL_ORDERENTRY_F on T_SAL_ORDERENTRY_F.FENTRYID=T_SAL_ORDERENTRY.FENTRYID 
left join V_BD_SALESMAN on V_BD_SALESMAN.fid=T_SAL_ORDER.FSALERID
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_HR_EMPINFO on T_HR_EMPINFO.fid=T_BD_STAFF.FEmpInfoId
left join T_HR_EMPINFO_L on T_HR_EMPINFO_L.FID=T_HR_EMPINFO.FID and T_HR_EMPINFO_L.FLOCALEID=2052
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERENTRY.FMATERIALID
where T_SAL_ORDER.FDATE>='{oneTime}' and T_SAL_ORDER.FDATE<='{twoTime}' and T_SAL_ORDER.FDOCUMENTSTATUS='C' and (T_SAL_ORDER.FCLOSESTATUS='A' or (T_SAL_ORDER.FCLOSESTATUS='B' and 
T_SAL_ORDERENTRY.FMRPCLOSESTATUS='B')) and FMRPTERMINATESTATUS='A' group by T_HR_EMPINFO_L.FNAME,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120),T_SAL_ORDERENTRY_F.FALLAMOUNT_LC
) XSDD on XSDD.FNAME=T_HR_EMPINFO_L.FNAME and CONVERT(varchar(7),PAEZ_t_Cust_Entry100012.F_DATEMM,120)=XSDD.fdate
where F_DATEMM>='{oneTime}' and F_DATEMM<='{twoTime}' and T_ORG_POST_L.FLOCALEID=2052 and T_ORG_POST_L.FNAME!='省区经理' and T_ORG_POST_L.FNAME!='大区经理' and T_ORG_POST_L.FNAME!='大区副经理' and T_ORG_POST_L.FNAME!='区域总监' and T_ORG_POST_L.FNAME!='销售总监' {XiaoShouYuanId} group by T_HR_EMPINFO_L.FNAME,PAEZ_t_Cust_Entry100013.F_PAEZ_DANYUEZHIBIAO,CONVERT(varchar(7),PAEZ_t_Cust_Entry100012.F_DATEMM,120)) ad group by XiaoShouYuanName
                        ";
                    
                    // Example: order lines of 10000 and -2000 in one month give XiaoShouEr 8000,
                    // XiaoShouErf 2000 (negated) and BL 10000, so THBL = 2000/10000×100 = 20.00.
                    // Targets of 100000 and 50000 against sales of 120000 and 30000 give WanChenlv
                    // = 150000/150000×100 = 100. MaoLi is sales minus cost. THBL becomes 0 when BL
                    // or XiaoShouErf is 0, and WanChenlv becomes 0 when the target sum is 0.
                    DBUtils.Execute(this.Context, sql1);
                }
                else
                {
                    // Same statement as the other branch, but without the five post-name
                    // exclusions, so salespeople holding those posts appear in the ranking.
                    sql1 = $@"/*dialect*/
select XiaoShouYuanName,sum(XiaoShouZhiBiao) XiaoShouZhiBiao,sum(XiaoShouEr) XiaoShouEr,sum(XiaoShouErf) XiaoShouErf,case when sum(BL)=0 or sum(XiaoShouErf) =0 then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XiaoShouErf)/sum(BL)*100,100) as  numeric(38,2)) end THBL,sum(XiaoShouChenBen) XiaoShouChenBen,sum(XiaoShouEr)-sum(XiaoShouChenBen) MaoLi,case when sum(XiaoShouZhiBiao)=0 then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XiaoShouEr)/sum(XiaoShouZhiBiao)*100,100) as  numeric(38,0)) end WanChenlv,2 FAMOUNTDIGITS,{this.KSQL_SEQ} into {tableName} from
(select T_HR_EMPINFO_L.FNAME XiaoShouYuanName,cast(round((PAEZ_t_Cust_Entry100013.F_PAEZ_DANYUEZHIBIAO),100) as  numeric(38,0)) XiaoShouZhiBiao,CONVERT(varchar(7),PAEZ_t_Cust_Entry100012.F_DATEMM,120) fdd,
case when sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNT),100) as  numeric(38,0)) end  XiaoShouEr,
case when sum(XSDD.FALLAMOUNTf) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNTf)*-1,100) as  numeric(38,0)) end  XiaoShouErf,
(case when sum(XSDD.FALLAMOUNT) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNT),100) as  numeric(38,0)) end)+(case when sum(XSDD.FALLAMOUNTf) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FALLAMOUNTf)*-1,100) as  numeric(38,0)) end ) BL,
case when sum(XSDD.FCB) is null then cast(round(0,100) as  numeric(38,0)) else cast(round(sum(XSDD.FCB),100) as  numeric(38,0))  end  XiaoShouChenBen from PAEZ_t_Cust_Entry100013
left join PAEZ_t_Cust_Entry100012 on PAEZ_t_Cust_Entry100012.FID=PAEZ_t_Cust_Entry100013.FID
left join V_BD_SALESMAN on V_BD_SALESMAN.fid=PAEZ_t_Cust_Entry100013.F_PAEZ_XIAOSHOURENYUAN
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_ORG_POST_L on T_ORG_POST_L.FPOSTID=T_BD_STAFF.FPOSTID
left join T_HR_EMPINFO on T_HR_EMPINFO.fid=T_BD_STAFF.FEmpInfoId
left join T_HR_EMPINFO_L on T_HR_EMPINFO_L.FID=T_HR_EMPINFO.FID and T_HR_EMPINFO_L.FLOCALEID=2052
left join (select sum(case when T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY=0 then  T_SAL_ORDERENTRY.F_KD_AMOUNT2*T_SAL_ORDERENTRY.FQTY else T_SAL_ORDERENTRY.F_KD_PRICE*T_SAL_ORDERENTRY.FQTY end) FCB,case when T_SAL_ORDERENTRY_F.FALLAMOUNT_LC<0 then sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) end FALLAMOUNTf,sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) FALLAMOUNT,T_HR_EMPINFO_L.FNAME,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120) fdate from T_SAL_ORDERENTRY 
left join T_SAL_ORDER on T_SAL_ORDER.FID=T_SAL_ORDERENTRY.FID 
left join T_SAL_ORDERENTRY_F on T_SAL_ORDERENTRY_F.FENTRYID=T_SAL_ORDERENTRY.FENTRYID 
left join V_BD_SALESMAN on V_BD_SALESMAN.fid=T_SAL_ORDER.FSALERID
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_HR_EMPINFO on T_HR_EMPINFO.fid=T_BD_STAFF.FEmpInfoId
left join T_HR_EMPINFO_L on T_HR_EMPINFO_L.FID=T_HR_EMPINFO.FID and T_HR_EMPINFO_L.FLOCALEID=2052
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERENTRY.FMATERIALID
where T_SAL_ORDER.FDATE>='{oneTime}' and T_SAL_ORDER.FDATE<='{twoTime}' and T_SAL_ORDER.FDOCUMENTSTATUS='C' and (T_SAL_ORDER.FCLOSESTATUS='A' or (T_SAL_ORDER.FCLOSESTATUS='B' and 
T_SAL_ORDERENTRY.FMRPCLOSESTATUS='B')) and FMRPTERMINATESTATUS='A' group by T_HR_EMPINFO_L.FNAME,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120),T_SAL_ORDERENTRY_F.FALLAMOUNT_LC
) XSDD on XSDD.FNAME=T_HR_EMPINFO_L.FNAME and CONVERT(varchar(7),PAEZ_t_Cust_Entry100012.F_DATEMM,120)=XSDD.fdate
where F_DATEMM>='{oneTime}' and F_DATEMM<='{twoTime}' and T_ORG_POST_L.FLOCALEID=2052  {XiaoShouYuanId} group by T_HR_EMPINFO_L.FNAME,PAEZ_t_Cust_Entry100013.F_PAEZ_DANYUEZHIBIAO,CONVERT(varchar(7),PAEZ_t_Cust_Entry100012.F_DATEMM,120)) ad group by XiaoShouYuanName
                        ";
                    
                    // Executing the SELECT ... INTO creates tableName. Each row also carries the
                    // constant FAMOUNTDIGITS = 2 and the KSQL_SEQ column.
                    DBUtils.Execute(this.Context, sql1);
                }
            }
            catch (Exception e)
            {

                throw e;
            }
        }
        //报表表头
        public override ReportTitles GetReportTitles(IRptParams filter)
        {
            // Title fields filled here: salesperson name (F_PAEZ_XiaoShouRuan), the two dates, and
            // an overall completion rate in F_PAEZ_Text.
            ReportTitles reportTitles = new ReportTitles();
            string FDate = filter.FilterParameter.CustomFilter["FDate"].ToString();
            string FDate1 = filter.FilterParameter.CustomFilter["FDate1"].ToString();
            string fxiaoshouyuan = "";
            // Built every time but used only when a salesperson is chosen; the id is quote-doubled
            // like the dates.
            fxiaoshouyuan = " and V_BD_SALESMAN_L.fid ='" + filter.FilterParameter.CustomFilter["F_PAEZ_XiaoShouYuan_Id"].ToString().Replace("'", "''") + "'";
            string xsy = "";
            if (filter.FilterParameter.CustomFilter["F_PAEZ_XiaoShouYuan_Id"].ToString() != "0" && filter.FilterParameter.CustomFilter["F_PAEZ_XiaoShouYuan_Id"].ToString() != "-1")
            {
                // Reads the chosen salesperson's name at locale 2052, Simplified Chinese.
                xsy = $@"/*dialect*/
                                    select FNAME 
                                    from V_BD_SALESMAN_L
                                    where
                                    V_BD_SALESMAN_L.FLOCALEID ='2052' {fxiaoshouyuan}
                                    ";
                DataSet dsyy = DBUtils.ExecuteDataSet(this.Context, xsy);
                // Rows[0] is read without checking the row count, so the chosen id needs a name
                // row at locale 2052 or this line throws.
                reportTitles.AddTitle("F_PAEZ_XiaoShouRuan", dsyy.Tables[0].Rows[0][0].ToString());
            }
            else
            {
                // When no salesperson is chosen, the title shows 所有.
                reportTitles.AddTitle("F_PAEZ_XiaoShouRuan", "所有");
            }
            // Each date title is added only when its value is not empty.
            if (FDate != "" && FDate != null)
            {
                reportTitles.AddTitle("F_PAEZ_Date", FDate);
            }
            if (FDate1 != "" && FDate1 != null)
            {
                reportTitles.AddTitle("F_PAEZ_Date1", FDate1);
            }
            DynamicObject customFilter = filter.FilterParameter.CustomFilter;
            // Rebuilds the same date strings and salesperson condition as
            // BuilderReportSqlAndTempTable. Both must change together to keep the title rate on
            // the same filter as the table.
            string oneTime = customFilter["FDate"].ToString().Replace("'", "''");
            string twoTime = customFilter["FDate1"].ToString().Replace("'", "''");
            string XiaoShouYuanId = "";
            if (customFilter["F_PAEZ_XiaoShouYuan_Id"].ToString() != "0" && customFilter["F_PAEZ_XiaoShouYuan_Id"].ToString() != "-1")
            {
                XiaoShouYuanId = $@" and
				T_HR_EMPINFO_L.FNAME= (select distinct FNAME
                      from V_BD_SALESMAN XSY --销售员表 
left join T_HR_EMPINFO YG--员工表
on YG.FSTAFFNUMBER=XSY.FNUMBER
left join T_HR_EMPINFO_L YG_TI--员工明细表
on YG_TI.FID=YG.FID 
				where XSY.fid = '{customFilter["F_PAEZ_XiaoShouYuan_Id"].ToString().Replace("'", "''")}'
										)";
            }
            // Computes one overall rate: (all sales − all returns) / all targets × 100, as a whole
            // number, or 0 when targets sum to 0. Unlike the table query, orders are filtered only
            // by approval status, returns come from return-stock documents (TH) matched by name
            // and month, and the five manager posts are always excluded whatever the user's post.
            // Example: sales 150000, returns 10000 and targets 200000 give
            // (150000−10000)/200000×100 = 70.
            string sql3 = $@"/*dialect*/select case when sum(PAEZ_t_Cust_Entry100013.F_PAEZ_DANYUEZHIBIAO)=0 then cast(round(0,100) as  numeric(38,0)) else cast(round(((case when sum(XSDD.FALLAMOUNT) is null then 0 else sum(XSDD.FALLAMOUNT) end)-(case when sum(TH.FALLAMOUNT) is null then 0 else sum(TH.FALLAMOUNT) end))/sum(PAEZ_t_Cust_Entry100013.F_PAEZ_DANYUEZHIBIAO)*100,100) as  numeric(38,0)) end WanChenlv from PAEZ_t_Cust_Entry100013
left join PAEZ_t_Cust_Entry100012 on PAEZ_t_Cust_Entry100012.FID=PAEZ_t_Cust_Entry100013.FID
left join V_BD_SALESMAN on V_BD_SALESMAN.fid=PAEZ_t_Cust_Entry100013.F_PAEZ_XIAOSHOURENYUAN
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_ORG_POST_L on T_ORG_POST_L.FPOSTID=T_BD_STAFF.FPOSTID
left join T_HR_EMPINFO on T_HR_EMPINFO.fid=T_BD_STAFF.FEmpInfoId
left join T_HR_EMPINFO_L on T_HR_EMPINFO_L.FID=T_HR_EMPINFO.FID and T_HR_EMPINFO_L.FLOCALEID=2052
left join (select case when sum(T_BD_MATERIAL.F_kd_Decimal1*T_SAL_ORDERENTRY.FQTY)=0 then sum(F_KD_AMOUNT2*T_SAL_ORDERENTRY.FQTY) else sum(T_BD_MATERIAL.F_kd_Decimal1*T_SAL_ORDERENTRY.FQTY) end FCB,sum(T_SAL_ORDERENTRY_F.FALLAMOUNT_LC) FALLAMOUNT,T_HR_EMPINFO_L.FNAME,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120) fdate from T_SAL_ORDERENTRY 
left join T_SAL_ORDER on T_SAL_ORDER.FID=T_SAL_ORDERENTRY.FID 
left join T_SAL_ORDERENTRY_F on T_SAL_ORDERENTRY_F.FENTRYID=T_SAL_ORDERENTRY.FENTRYID 
left join V_BD_SALESMAN on V_BD_SALESMAN.fid=T_SAL_ORDER.FSALERID
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_HR_EMPINFO on T_HR_EMPINFO.fid=T_BD_STAFF.FEmpInfoId
left join T_HR_EMPINFO_L on T_HR_EMPINFO_L.FID=T_HR_EMPINFO.FID and T_HR_EMPINFO_L.FLOCALEID=2052
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERENTRY.FMATERIALID
where T_SAL_ORDER.FDATE>='{oneTime}' and T_SAL_ORDER.FDATE<='{twoTime}' and T_SAL_ORDER.FDOCUMENTSTATUS='C'  group by T_HR_EMPINFO_L.FNAME,CONVERT(varchar(7),T_SAL_ORDER.FDATE,120)
) XSDD on XSDD.FNAME=T_HR_EMPINFO_L.FNAME and CONVERT(varchar(7),PAEZ_t_Cust_Entry100012.F_DATEMM,120)=XSDD.fdate
left join (select sum(T_BD_MATERIAL.F_kd_Decimal1*T_SAL_RETURNSTOCKENTRY.FMUSTQTY) FCB,sum(T_SAL_RETURNSTOCKENTRY_F.FALLAMOUNT_LC) FALLAMOUNT,T_HR_EMPINFO_L.FNAME,CONVERT(varchar(7),T_SAL_RETURNSTOCK.FDATE,120) fdate from T_SAL_RETURNSTOCKENTRY
left join T_SAL_RETURNSTOCKENTRY_F on T_SAL_RETURNSTOCKENTRY_F.FENTRYID=T_SAL_RETURNSTOCKENTRY.FENTRYID
left join T_SAL_RETURNSTOCK on T_SAL_RETURNSTOCK.FID=T_SAL_RETURNSTOCKENTRY.FID
left join V_BD_SALESMAN on V_BD_SALESMAN.fid=T_SAL_RETURNSTOCK.FSALESMANID
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_HR_EMPINFO on T_HR_EMPINFO.fid=T_BD_STAFF.FEmpInfoId
left join T_HR_EMPINFO_L on T_HR_EMPINFO_L.FID=T_HR_EMPINFO.FID and T_HR_EMPINFO_L.FLOCALEID=2052
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_RETURNSTOCKENTRY.FMATERIALID
where T_SAL_RETURNSTOCK.FDATE>='{oneTime}' and T_SAL_RETURNSTOCK.FDATE<='{twoTime}' and T_SAL_RETURNSTOCK.FDOCUMENTSTATUS='C' group by T_HR_EMPINFO_L.FNAME,CONVERT(varchar(7),T_SAL_RETURNSTOCK.FDATE,120)) TH on 
TH.FNAME=T_HR_EMPINFO_L.FNAME and CONVERT(varchar(7),PAEZ_t_Cust_Entry100012.F_DATEMM,120)=TH.fdate
where F_DATEMM>='{oneTime}' and F_DATEMM<='{twoTime}' and T_ORG_POST_L.FLOCALEID=2052 and T_ORG_POST_L.FNAME!='省区经理' and T_ORG_POST_L.FNAME!='大区经理' and T_ORG_POST_L.FNAME!='大区副经理' and T_ORG_POST_L.FNAME!='区域总监' and T_ORG_POST_L.FNAME!='销售总监' {XiaoShouYuanId} ";
            // An aggregate without GROUP BY always returns one row, so Rows[0] exists. With no
            // matching target rows the sums are NULL, the CASE takes its else branch, the result
            // is NULL, and the title becomes an empty string.
            DataSet ds1 = DBUtils.ExecuteDataSet(this.Context, sql3);
            reportTitles.AddTitle("F_PAEZ_Text", ds1.Tables[0].Rows[0][0].ToString());
            return reportTitles;
        }
    }
}
