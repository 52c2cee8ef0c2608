/*
 * Builds a regional sales report that compares each region's net sales with its sales target,
 * month by month, for the date range picked in the filter. The dates and any picked regions are
 * read from the custom filter and bound as SQL parameters. BuilderReportSqlAndTempTable first asks
 * SQL Server for every calendar month the range touches. It then builds one query block per month
 * that sums outbound sales, cost, returns and targets per region, joins the blocks with UNION ALL,
 * and writes the result into the framework's temp table. GetReportTitles repeats the month list
 * and region filter with a lighter block to compute a single overall completion rate for the
 * report header.
 */
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace weltetra
{
    /// <summary>
    /// Report service for the region ranking grid; the framework asks it for settings, columns,
    /// summary fields, the temp-table build and the header titles.
    /// </summary>
    [Description("大区排名表")]
    public class DaQuPaiMinBaoBiao : SysReportBaseService
    {
        /// <summary>
        /// 报表初始化
        /// </summary>
        public override void Initialize()
        {
            // The base setup runs first, so the property values set below are applied after it.
            base.Initialize();
            // Names the row-identity column; the only column the build step adds beyond the
            // union's own columns comes from KSQL_SEQ, so that expression has to yield a column of
            // this name.
            this.ReportProperty.IdentityFieldName = "FIDENTITYID";
            this.ReportProperty.ReportType = ReportType.REPORTTYPE_NORMAL;
            // Turns on group summaries; the columns that are summed are the ones returned by
            // GetSummaryColumnInfo.
            this.ReportProperty.IsGroupSummary = true;
            this.ReportProperty.ReportName = new LocaleValue("浏览大区销售指标录入汇总表", base.Context.UserLocale.LCID);
            DecimalControlField decimalControlField = new DecimalControlField
            {
                ByDecimalControlFieldName = "XiaoShouEr",
                DecimalControlFieldName = "FAMOUNTDIGITS"
                // ByDecimalControlFieldName：需要控制小数位数的字段;
                //     DecimalControlFieldName：提取小数位数的值的字段
            };
        }

        public override ReportHeader GetReportHeaders(IRptParams filter)
        {
            //获取表头，该函数里的字段名称，应该与查询出来的DataTable列名一致。多个每一个Header的时候，会按照顺序挨个匹配
            ReportHeader reportHeader = new ReportHeader();
            // Only the region name and the completion rate are declared as headers. The temp table
            // also holds the month, sales, cost, profit, return and target columns, and these are
            // not shown as columns.
            reportHeader.AddChild("DaQuMinChen", new LocaleValue("大区名称", base.Context.UserLocale.LCID), SqlStorageType.Sqlvarchar, true);
            // The rate comes out of SQL as numeric(38,2); a region-month with a null or zero
            // target shows 0 here, not an error.
            reportHeader.AddChild("XiaoShouZhiBiaoWanChenLv", new LocaleValue("当月指标完成率(%)", base.Context.UserLocale.LCID), SqlStorageType.Decimal, true);
            return reportHeader;
        }

        /// <summary>
        /// All six summed columns exist in every month block's select list, so the SUM summaries
        /// are taken over the region-month rows of the temp table.
        /// </summary>
        public override List<SummaryField> GetSummaryColumnInfo(IRptParams filter)
        {
            //获取本次汇总合计显示字段
            return new List<SummaryField>
            {
                new SummaryField($"XiaoShouZhiBiao", Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM),
                new SummaryField($"XiaoShouEr", Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM),
                new SummaryField($"XiaoShouChenBen", Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM),
                new SummaryField($"MaoLi", Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM),
                new SummaryField($"TuiHuoJinEr", Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM),
              	new SummaryField($"ZuiZhongXiaoShouEr", Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM)  
            };
        }

        /// <summary>
        /// Fills tableName with one row per region per month: month text YueFeng, region key and
        /// name, target, sales, cost, profit, returns, net sales and completion rate, plus the
        /// KSQL_SEQ column. The rows are ordered by region name, then month. If the range yields no
        /// months, nothing is executed.
        /// </summary>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            // FDate, FDate1 and F_PAEZ_DaQu are the custom filter keys this method relies on.
            DynamicObject customFilter = filter.FilterParameter.CustomFilter;

            // Both dates stay strings. They are sent as string parameters and turned into
            // datetimes inside SQL by CONVERT, DATEADD and DATEDIFF.
            string FDate = customFilter["FDate"].ToString();
            string FDate1 = customFilter["FDate1"].ToString();

            // One parameter list serves both the month query and the final insert, so it also
            // carries the @DaQu parameters added below.
            var sqlParams = new List<SqlParam>
            {
                new SqlParam("@FDate", KDDbType.String, FDate),
                new SqlParam("@FDate1", KDDbType.String, FDate1)
            };

            var daqu = "";
            // With no region picked, daqu stays empty and the insert keeps every region that has a
            // non-empty key and name.
            if (((DynamicObjectCollection)(filter.FilterParameter.CustomFilter["F_PAEZ_DaQu"])).Count > 0)
            {
                int daquIndex = 0;
                foreach (DynamicObject dynamicObject in ((DynamicObjectCollection)(filter.FilterParameter.CustomFilter["F_PAEZ_DaQu"])))
                {
                    // Each picked region gets its own numbered parameter. For example, two picked
                    // regions give @DaQu0 and @DaQu1, daqu becomes "@DaQu0,@DaQu1," and then " and
                    // DaQuNeiMa in (@DaQu0,@DaQu1)".
                    string paramName = "@DaQu" + daquIndex;
                    daquIndex++;
                    // The region key is read from the F_PAEZ_DaQu_Id property of each picked entry
                    // and bound as a string, so it is compared with DaQuNeiMa from the sales
                    // documents.
                    sqlParams.Add(new SqlParam(paramName, KDDbType.String, Convert.ToString(dynamicObject["F_PAEZ_DaQu_Id"])));
                    daqu += paramName + ",";
                }
                // Substring drops the trailing comma left by the loop; this branch runs only when
                // at least one parameter was added, so the string is never empty here.
                daqu = " and DaQuNeiMa in (" + daqu.Substring(0, daqu.Length - 1) + ")";
            }

            //排序
            KSQL_SEQ = String.Format(KSQL_SEQ, "DaQuMinChen");

            try
            {
                // Lists each month from the month of FDate to the month of FDate1 as a yyyy-MM
                // string. SQL Server's spt_values rows of type 'p' supply the counters 0, 1, 2 and
                // so on. A range whose end falls three calendar months after its start gives
                // DATEDIFF 3, so counters 0 to 3 produce four month strings. An end before the
                // start gives a negative difference and no rows.
                var getYearMonth_sql = $@"/*dialect*/
select convert(varchar(7),DATEADD(month,number,@FDate),120) AS Year_Month  
from master.dbo.spt_values  
where type='p' AND number <= DATEDIFF(month,@FDate,@FDate1) ";
                // The result drives the loop below; each row produces one month block in unionSql.
                DataSet dataSet1 = DBUtils.ExecuteDataSet(Context, getYearMonth_sql, sqlParams);

                // Grows by one SELECT per month, each one ending in "union all ", so the finished
                // text needs only its last connector removed.
                var unionSql = string.Empty;
                var insertSql = string.Empty;//为了加工sql语句
                var newReportSql = string.Empty;//为了加工数据库插入语句
                var Year_Month = string.Empty;
                if (dataSet1.Tables.Count > 0)
                {
                    // Rows come back in counter order here, but the final ORDER BY sets the row
                    // order anyway.
                    for (int j = 0; j < dataSet1.Tables[0].Rows.Count; j++)
                    {
                        // Year_Month has the varchar(7) style-120 form yyyy-MM. It is written into
                        // the block as a literal and matched against the same conversion of each
                        // document's date, which selects that month's documents.
                        Year_Month = dataSet1.Tables[0].Rows[j][0].ToString();
                        // Each month's block works out sales, cost and gross profit from outbound
                        // sales documents of that month. It joins the region's summed target and
                        // that month's returns on the region key. In this block cost and gross
                        // profit are net of returns: cost minus the return cost TuihuoCB, profit
                        // minus the return amount plus the return cost. When the target is null or
                        // zero the completion rate is 0, so there is no divide by zero. Example:
                        // sales 120000, returns 20000 and target 80000 give
                        // (120000-20000)/80000*100 = 125.00. The month
                        // filter and the FDate..FDate1 filter both apply, so the first and last
                        // months only count the days inside the range. Cost uses the material
                        // decimal × 1.16 × cost price × quantity for groups whose number starts
                        // with '05'. Other groups use the highest default price from price lists
                        // that are not forbidden and cover the whole range, times quantity. A
                        // material with no such price gives a null cost term, which SUM skips.
                        // Only rows with Chinese-locale (2052) names for the material and group
                        // are counted.
                        unionSql += $@"/*dialect*/
                                    select 
                                    YueFeng,
                                    DaQuNeiMa,
                                    DaQuNeiMa1,
                                    DaQuMinChen,
                                    XiaoShouZhiBiao,
                                    XiaoShouEr ,
                                    XiaoShouChenBen-TuihuoCB XiaoShouChenBen,
                                    MaoLi,
                                    case when TuiHuoJinEr is null then 0 else  TuiHuoJinEr end as TuiHuoJinEr,
                                    DaQuNeiMa2,
                                    XiaoShouEr -  (case when TuiHuoJinEr is null then 0 else  TuiHuoJinEr end) as ZuiZhongXiaoShouEr,
                                    case when XiaoShouZhiBiao is null or XiaoShouZhiBiao=0 then 0 else 
                                    cast(round(((XiaoShouEr-(case when TuiHuoJinEr is null then 0 else  TuiHuoJinEr end))/XiaoShouZhiBiao)*100,100)  as  numeric(38,2)) end as  XiaoShouZhiBiaoWanChenLv 
                                    from (
                                    select 
                                    YueFeng,
                                    DaQuNeiMa,
                                    DaQuMinChen,
                                    XiaoShouEr,
                                    XiaoShouChenBen,
                                    MaoLi+(case when TuihuoCB is null then 0 else  TuihuoCB end)-(case when TuiHuoJinEr is null then 0 else  TuiHuoJinEr end) MaoLi,
                                    XiaoShouZhiBiao,
                                    DaQuNeiMa1,
                                    TuiHuoJinEr,
                                    case when TuihuoCB is null then 0 else  TuihuoCB end TuihuoCB,
                                    DaQuNeiMa2
                                    from(
                                    select 
                                    '{Year_Month}' YueFeng,
                                    XSCKD.F_kd_Assistant as DaQuNeiMa,
                                    DanXuanFuZhuZiLiao.FDATAVALUE as DaQuMinChen,
	
                                    cast(round(sum(XSCKD_TI_F.FALLAMOUNT_LC),100)   as  numeric(38,2))  as XiaoShouEr,
                                    cast(round(sum(case when  SUBSTRING(T_BD_MATERIALGROUP.FNUMBER,0,3) = '05' then T_BD_MATERIAL.F_KD_DECIMAL *                                      1.16 * XSCKD_TI_F.FCostPrice* (T_SAL_OUTSTOCKENTRY.FREALQTY) else  T_SAL_PRICELISTENTRY.FDEFAULTPRICEO*                                        (T_SAL_OUTSTOCKENTRY.FREALQTY) end),100) as  numeric(38,2)) as XiaoShouChenBen,
                                    cast(round((sum(XSCKD_TI_F.FALLAMOUNT_LC)- sum(case when  SUBSTRING(T_BD_MATERIALGROUP.FNUMBER,0,3) = '05' then                                      T_BD_MATERIAL.F_KD_DECIMAL * 1.16 * XSCKD_TI_F.FCostPrice* (T_SAL_OUTSTOCKENTRY.FREALQTY) else                                                 T_SAL_PRICELISTENTRY.FDEFAULTPRICEO*(T_SAL_OUTSTOCKENTRY.FREALQTY) end)),100) as  numeric(38,2))  as MaoLi
                                    from 
                                    T_SAL_OUTSTOCK XSCKD --销售出库单 
                                    left join T_SAL_OUTSTOCKENTRY_F XSCKD_TI_F --销售出库单明细表
                                    on XSCKD.FID = XSCKD_TI_F.FID  
                                    --left join T_SAL_OUTSTOCKENTRY_R XSCKD_TI_R 
                                    -- on XSCKD_TI_R.FID = XSCKD.FID
                                    left join T_BAS_ASSISTANTDATAENTRY_L DanXuanFuZhuZiLiao --单选辅助资料
                                    on DanXuanFuZhuZiLiao.FENTRYID =XSCKD.F_kd_Assistant
                                    left join T_SAL_OUTSTOCKENTRY on T_SAL_OUTSTOCKENTRY.FENTRYID=XSCKD_TI_F.FENTRYID
                                    left join T_BD_MATERIAL on T_SAL_OUTSTOCKENTRY.FMATERIALID=T_BD_MATERIAL.FMATERIALID --物料信息表
                                    left join T_BD_MATERIAL_L on T_BD_MATERIAL_L.FMATERIALID=T_BD_MATERIAL.FMATERIALID --物料信息表_L
                                    left join T_BD_MATERIALGROUP_L on T_BD_MATERIALGROUP_L.FID=T_BD_MATERIAL.FMATERIALGROUP --物料分组表_L
                                    left join (select T_BD_MATERIAL.FNUMBER,max(FDEFAULTPRICEO) FDEFAULTPRICEO from T_SAL_PRICELISTENTRY 
                                    left join T_SAL_PRICELIST  on T_SAL_PRICELIST.FID=T_SAL_PRICELISTENTRY.FID                      
                                    left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_PRICELISTENTRY.FMATERIALID  where                                                      T_SAL_PRICELIST.FFORBIDSTATUS='A' and T_SAL_PRICELISTENTRY.FEFFECTIVEDATE<=@FDate and                                                       T_SAL_PRICELISTENTRY.FEXPRIYDATE>=@FDate1  group by T_BD_MATERIAL.FNUMBER ) T_SAL_PRICELISTENTRY  on                                         T_BD_MATERIAL.FNUMBER=T_SAL_PRICELISTENTRY.FNUMBER --销售价目表_价格明细
                                    left join T_BD_MATERIALGROUP on T_BD_MATERIALGROUP.fid=T_BD_MATERIALGROUP_L.fid --物料分组表
                                    where (XSCKD.FDATE >= CONVERT(datetime ,@FDate,101) and XSCKD.FDATE <=CONVERT(datetime , @FDate1,101))
                                    and CONVERT(varchar(7),XSCKD.FDATE,120) = '{Year_Month}' and T_BD_MATERIAL_L.FLOCALEID=2052 and T_BD_MATERIALGROUP_L.FLOCALEID=2052
                                    --and XSCKD_TI_R.FSRCTYPE!='SAL_OUTSTOCK'
                                    group by DanXuanFuZhuZiLiao.FDATAVALUE,XSCKD.F_kd_Assistant
                                    ) table1 
                                    left join 
                                    (
                                    select 
                                    cast(round(sum(DQXSZBLRMX.F_PAEZ_DANYUEZHIBIAO),100)  as  numeric(38,2)) as XiaoShouZhiBiao,
                                    F_PAEZ_DAQU as DaQuNeiMa1
                                    from PAEZ_t_Cust_Entry100055 DQXSZBLRMX 
                                    left join PAEZ_t_Cust_Entry100054 DQXSZBLR on DQXSZBLRMX.FID = DQXSZBLR.FID 
                                    left join T_BAS_ASSISTANTDATAENTRY_L DanXuanFuZhuZiLiao --单选辅助资料 
                                    on DanXuanFuZhuZiLiao.FENTRYID =DQXSZBLRMX.F_PAEZ_DAQU
                                    where (DQXSZBLR.FDATECREATE >= CONVERT(datetime ,@FDate,101) and DQXSZBLR.FDATECREATE <=CONVERT(datetime , @FDate1,101))
                                    and CONVERT(varchar(7), DQXSZBLR.FDATECREATE,120) = '{Year_Month}'
                                    group by DanXuanFuZhuZiLiao.FDATAVALUE,F_PAEZ_DAQU
                                    )table2 on table2.DaQuNeiMa1 = table1.DaQuNeiMa 

                                    left join (
                                    select 
                                    cast(round( sum(XSTHDMX.FALLAMOUNT_LC),100) as  numeric(38,2)) as TuiHuoJinEr,cast(round(sum(case when  SUBSTRING(T_BD_MATERIALGROUP.FNUMBER,0,3) = '05' then T_BD_MATERIAL.F_KD_DECIMAL * 1.16 * XSTHDMX.FCOSTPRICE* (T_SAL_RETURNSTOCKENTRY.FREALQTY) else  T_SAL_PRICELISTENTRY.FDEFAULTPRICEO*(T_SAL_RETURNSTOCKENTRY.FREALQTY) end),100) as  numeric(38,2))  as TuihuoCB,
                                    DanXuanFuZhuZiLiao.FENTRYID as DaQuNeiMa2
                                    from T_SAL_RETURNSTOCKENTRY_F XSTHDMX --销售退货单明细 
                                    left join  T_SAL_RETURNSTOCK  XSTHD on XSTHD.FID  = XSTHDMX.FID--销售退货单 
                                    left join T_BAS_ASSISTANTDATAENTRY_L DanXuanFuZhuZiLiao --单选辅助资料 
                                    on DanXuanFuZhuZiLiao.FENTRYID = XSTHD.F_KD_ASSISTANT
                                    left join T_SAL_RETURNSTOCKENTRY on T_SAL_RETURNSTOCKENTRY.FENTRYID=XSTHDMX.FENTRYID
                                        left join T_BD_MATERIAL on T_SAL_RETURNSTOCKENTRY.FMATERIALID=T_BD_MATERIAL.FMATERIALID --物料信息表
left join T_BD_MATERIAL_L on T_BD_MATERIAL_L.FMATERIALID=T_BD_MATERIAL.FMATERIALID --物料信息表_L
left join T_BD_MATERIALGROUP_L on T_BD_MATERIALGROUP_L.FID=T_BD_MATERIAL.FMATERIALGROUP --物料分组表_L
left join (select T_BD_MATERIAL.FNUMBER,max(FDEFAULTPRICEO) FDEFAULTPRICEO from T_SAL_PRICELISTENTRY left join T_SAL_PRICELIST  on T_SAL_PRICELIST.FID=T_SAL_PRICELISTENTRY.FID left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_PRICELISTENTRY.FMATERIALID  where  T_SAL_PRICELIST.FFORBIDSTATUS='A' and T_SAL_PRICELISTENTRY.FEFFECTIVEDATE<=@FDate and T_SAL_PRICELISTENTRY.FEXPRIYDATE>=@FDate1  group by T_BD_MATERIAL.FNUMBER ) T_SAL_PRICELISTENTRY  on T_BD_MATERIAL.FNUMBER=T_SAL_PRICELISTENTRY.FNUMBER --销售价目表_价格明细
left join T_BD_MATERIALGROUP on T_BD_MATERIALGROUP.fid=T_BD_MATERIALGROUP_L.fid --物料分组表
                                    where(XSTHD.FDATE >= CONVERT(datetime ,@FDate,101) and XSTHD.FDATE <=CONVERT(datetime ,@FDate1,101))
                                    and CONVERT(varchar(7),XSTHD.FDATE,120) = '{Year_Month}' and T_BD_MATERIAL_L.FLOCALEID=2052 and T_BD_MATERIALGROUP_L.FLOCALEID=2052
                                    group by DanXuanFuZhuZiLiao.FENTRYID,DanXuanFuZhuZiLiao.FDATAVALUE
                                    
                                    ) table3 on table3.DaQuNeiMa2 = table1.DaQuNeiMa 

                                    )table4
                                    union all ";
                    }
                }
                // An empty unionSql means no months were listed. insertSql then stays empty, is
                // not executed below, and no temp table is created.
                if (unionSql != "")
                {
                    //去掉最后一个UNION ALL
                    unionSql = unionSql.Remove(unionSql.Length - 10, 10);
                    // newReportSql and insertSql are both empty at this point, so insertSql ends
                    // up as just the SELECT INTO below.
                    newReportSql = insertSql;
                    // SELECT ... INTO creates tableName from the unioned months. KSQL_SEQ was
                    // formatted earlier with DaQuMinChen, and its placeholder receives that column
                    // name. Rows with a null or empty region key or name are dropped, and the
                    // optional region IN list from daqu is applied on the outer query, after all
                    // months are combined.
                    insertSql = newReportSql + $@"/*dialect*/           
                            select *
                            ,{KSQL_SEQ} into {tableName}
                            from({unionSql})table5
                            where 1=1 
							and  DaQuNeiMa is not null  and DaQuNeiMa <> '' 
                            and  DaQuMinChen is not null   and DaQuMinChen <> '' 
                            {daqu}
                            order by DaQuMinChen,YueFeng ";
                }
                //执行sql语句生成临时表
                if (insertSql != "")
                {
                    // Runs the statement that creates and fills the temp table, binding @FDate,
                    // @FDate1 and any @DaQu parameters.
                    DBUtils.Execute(Context, insertSql, sqlParams);
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Builds the header titles: the two filter dates as given, plus one overall completion
        /// rate over every region-month that the grid's own filters keep.
        /// </summary>
        public override ReportTitles GetReportTitles(IRptParams filter)
        {
            //从查询界面的控制条件中获取日期范围，并构建表头显示内容
            ReportTitles reportTitles = new ReportTitles();
            string FDate = filter.FilterParameter.CustomFilter["FDate"].ToString();
            string FDate2 = filter.FilterParameter.CustomFilter["FDate1"].ToString();
            // Each date title is added only when its filter text is not empty.
            if (FDate != "" && FDate != null)
            {
                // The title keys F_PAEZ_Date, F_PAEZ_Date1 and F_PAEZ_Text name the header fields
                // that these values fill.
                reportTitles.AddTitle("F_PAEZ_Date", FDate);
            }
            if (FDate2 != "" && FDate2 != null)
            {
                reportTitles.AddTitle("F_PAEZ_Date1", FDate2);
            }

            #region 本期加工.
            // Reads the same filter values again, so the header rate covers the same months as the
            // grid.
            DynamicObject customFilter = filter.FilterParameter.CustomFilter;
            string startDate = customFilter["FDate"].ToString();
            string FDate1 = customFilter["FDate1"].ToString();
            // The picked regions narrow the header rate as they narrow the grid.
            var daqu = "";
            var content = string.Empty;

            var sqlParams = new List<SqlParam>
            {
                new SqlParam("@FDate", KDDbType.String, startDate),
                new SqlParam("@FDate1", KDDbType.String, FDate1)
            };
            // Builds the region IN list the same way as the temp-table build, using the same
            // @DaQuN names and the same " and DaQuNeiMa in (...)" form.
            if (((DynamicObjectCollection)(filter.FilterParameter.CustomFilter["F_PAEZ_DaQu"])).Count > 0)
            {
                int daquIndex = 0;
                foreach (DynamicObject dynamicObject in ((DynamicObjectCollection)(filter.FilterParameter.CustomFilter["F_PAEZ_DaQu"])))
                {
                    string paramName = "@DaQu" + daquIndex;
                    daquIndex++;
                    sqlParams.Add(new SqlParam(paramName, KDDbType.String, Convert.ToString(dynamicObject["F_PAEZ_DaQu_Id"])));
                    daqu += paramName + ",";
                }
                daqu = " and DaQuNeiMa in (" + daqu.Substring(0, daqu.Length - 1) + ")";
            }

            // Uses the same month list as the grid: one yyyy-MM string per calendar month from
            // FDate to FDate1.
            var getYearMonth_sql = $@"/*dialect*/
select convert(varchar(7),DATEADD(month,number,@FDate),120) AS Year_Month  
from master.dbo.spt_values  
where type='p' AND number <= DATEDIFF(month,@FDate,@FDate1) ";
            DataSet dataSet1 = DBUtils.ExecuteDataSet(Context, getYearMonth_sql, sqlParams);

            var unionSql = string.Empty;
            var Year_Month = string.Empty;
            if (dataSet1.Tables.Count > 0)
            {
                // Appends one lighter block per month, each ending in "union all ", just like the
                // grid loop.
                for (int j = 0; j < dataSet1.Tables[0].Rows.Count; j++)
                {
                    // The month string is written into the block as a literal and matched against
                    // the document dates, as in the grid query.
                    Year_Month = dataSet1.Tables[0].Rows[j][0].ToString();
                    // This month block differs from the one used for the grid. Cost and profit are
                    // not reduced by returns, and returns carry only the amount. The outer query
                    // below reads only XiaoShouZhiBiao and ZuiZhongXiaoShouEr, so only target and
                    // net sales affect the header.
                    unionSql += $@"/*dialect*/
                                    select 
                                    YueFeng,
                                    DaQuNeiMa,
                                    DaQuNeiMa1,
                                    DaQuMinChen,
                                    XiaoShouZhiBiao,
                                    XiaoShouEr ,
                                    XiaoShouChenBen,
                                    MaoLi,
                                    case when TuiHuoJinEr is null then 0 else  TuiHuoJinEr end as TuiHuoJinEr,
                                    DaQuNeiMa2,
                                    XiaoShouEr -  (case when TuiHuoJinEr is null then 0 else  TuiHuoJinEr end) as ZuiZhongXiaoShouEr,
                                    case when XiaoShouZhiBiao is null or XiaoShouZhiBiao=0 then 0 else 
                                    cast(round(((XiaoShouEr-(case when TuiHuoJinEr is null then 0 else  TuiHuoJinEr end))/XiaoShouZhiBiao)*100,100)  as  numeric(38,2)) end XiaoShouZhiBiaoWanChenLv 
                                    from (
                                    select 
                                    YueFeng,
                                    DaQuNeiMa,
                                    DaQuMinChen,
                                    XiaoShouEr,
                                    XiaoShouChenBen,
                                    MaoLi,
                                    XiaoShouZhiBiao,
                                    DaQuNeiMa1,
                                    TuiHuoJinEr,
                                    DaQuNeiMa2
                                    from(
                                    select 
                                    '{Year_Month}' YueFeng,
                                    XSCKD.F_kd_Assistant as DaQuNeiMa,
                                    DanXuanFuZhuZiLiao.FDATAVALUE as DaQuMinChen,
	
                                    cast(round(sum(XSCKD_TI_F.FALLAMOUNT_LC),100)   as  numeric(38,2))  as XiaoShouEr,
                                    cast(round(sum(case when  SUBSTRING(T_BD_MATERIALGROUP.FNUMBER,0,3) = '05' then T_BD_MATERIAL.F_KD_DECIMAL *                                      1.16 * XSCKD_TI_F.FCostPrice* (T_SAL_OUTSTOCKENTRY.FREALQTY) else  T_SAL_PRICELISTENTRY.FDEFAULTPRICEO*                                        (T_SAL_OUTSTOCKENTRY.FREALQTY) end),100) as  numeric(38,2)) as XiaoShouChenBen,
                                    cast(round((sum(XSCKD_TI_F.FALLAMOUNT_LC)- sum(case when  SUBSTRING(T_BD_MATERIALGROUP.FNUMBER,0,3) = '05' then                                      T_BD_MATERIAL.F_KD_DECIMAL * 1.16 * XSCKD_TI_F.FCostPrice* (T_SAL_OUTSTOCKENTRY.FREALQTY) else                                                 T_SAL_PRICELISTENTRY.FDEFAULTPRICEO*(T_SAL_OUTSTOCKENTRY.FREALQTY) end)),100) as  numeric(38,2))  as MaoLi
                                    from 
                                    T_SAL_OUTSTOCK XSCKD --销售出库单 
                                    left join T_SAL_OUTSTOCKENTRY_F XSCKD_TI_F --销售出库单明细表
                                    on XSCKD.FID = XSCKD_TI_F.FID  
                                    --left join T_SAL_OUTSTOCKENTRY_R XSCKD_TI_R 
                                    -- on XSCKD_TI_R.FID = XSCKD.FID
                                    left join T_BAS_ASSISTANTDATAENTRY_L DanXuanFuZhuZiLiao --单选辅助资料
                                    on DanXuanFuZhuZiLiao.FENTRYID =XSCKD.F_kd_Assistant
                                    left join T_SAL_OUTSTOCKENTRY on T_SAL_OUTSTOCKENTRY.FENTRYID=XSCKD_TI_F.FENTRYID
                                    left join T_BD_MATERIAL on T_SAL_OUTSTOCKENTRY.FMATERIALID=T_BD_MATERIAL.FMATERIALID --物料信息表
                                    left join T_BD_MATERIAL_L on T_BD_MATERIAL_L.FMATERIALID=T_BD_MATERIAL.FMATERIALID --物料信息表_L
                                    left join T_BD_MATERIALGROUP_L on T_BD_MATERIALGROUP_L.FID=T_BD_MATERIAL.FMATERIALGROUP --物料分组表_L
                                    left join (select T_BD_MATERIAL.FNUMBER,max(FDEFAULTPRICEO) FDEFAULTPRICEO from T_SAL_PRICELISTENTRY 
                                    left join T_SAL_PRICELIST  on T_SAL_PRICELIST.FID=T_SAL_PRICELISTENTRY.FID                      
                                    left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_PRICELISTENTRY.FMATERIALID  where                                                      T_SAL_PRICELIST.FFORBIDSTATUS='A' and T_SAL_PRICELISTENTRY.FEFFECTIVEDATE<=@FDate and                                                       T_SAL_PRICELISTENTRY.FEXPRIYDATE>=@FDate1  group by T_BD_MATERIAL.FNUMBER ) T_SAL_PRICELISTENTRY  on                                         T_BD_MATERIAL.FNUMBER=T_SAL_PRICELISTENTRY.FNUMBER --销售价目表_价格明细
                                    left join T_BD_MATERIALGROUP on T_BD_MATERIALGROUP.fid=T_BD_MATERIALGROUP_L.fid --物料分组表
                                    where (XSCKD.FDATE >= CONVERT(datetime ,@FDate,101) and XSCKD.FDATE <=CONVERT(datetime , @FDate1,101))
                                    and CONVERT(varchar(7),XSCKD.FDATE,120) = '{Year_Month}' and T_BD_MATERIAL_L.FLOCALEID=2052 and T_BD_MATERIALGROUP_L.FLOCALEID=2052
                                    --and XSCKD_TI_R.FSRCTYPE!='SAL_OUTSTOCK'
                                    group by DanXuanFuZhuZiLiao.FDATAVALUE,XSCKD.F_kd_Assistant
                                    ) table1 
                                    left join 
                                    (
                                    select 
                                    cast(round(sum(DQXSZBLRMX.F_PAEZ_DANYUEZHIBIAO),100)  as  numeric(38,2)) as XiaoShouZhiBiao,
                                    F_PAEZ_DAQU as DaQuNeiMa1
                                    from PAEZ_t_Cust_Entry100055 DQXSZBLRMX 
                                    left join PAEZ_t_Cust_Entry100054 DQXSZBLR on DQXSZBLRMX.FID = DQXSZBLR.FID 
                                    left join T_BAS_ASSISTANTDATAENTRY_L DanXuanFuZhuZiLiao --单选辅助资料 
                                    on DanXuanFuZhuZiLiao.FENTRYID =DQXSZBLRMX.F_PAEZ_DAQU
                                    where (DQXSZBLR.FDATECREATE >= CONVERT(datetime ,@FDate,101) and DQXSZBLR.FDATECREATE <=CONVERT(datetime , @FDate1,101))
                                    and CONVERT(varchar(7), DQXSZBLR.FDATECREATE,120) = '{Year_Month}'
                                    group by DanXuanFuZhuZiLiao.FDATAVALUE,F_PAEZ_DAQU
                                    )table2 on table2.DaQuNeiMa1 = table1.DaQuNeiMa 

                                    left join (
                                    select 
                                    cast(round( sum(XSTHDMX.FALLAMOUNT_LC),100) as  numeric(38,2)) as TuiHuoJinEr,
                                    DanXuanFuZhuZiLiao.FENTRYID as DaQuNeiMa2
                                    from T_SAL_RETURNSTOCKENTRY_F XSTHDMX --销售退货单明细 
                                    left join  T_SAL_RETURNSTOCK  XSTHD on XSTHD.FID  = XSTHDMX.FID--销售退货单 
                                    left join T_BAS_ASSISTANTDATAENTRY_L DanXuanFuZhuZiLiao --单选辅助资料 
                                    on DanXuanFuZhuZiLiao.FENTRYID = XSTHD.F_KD_ASSISTANT
                                    where(XSTHD.FDATE >= CONVERT(datetime ,@FDate,101) and XSTHD.FDATE <=CONVERT(datetime ,@FDate1,101))
                                    and CONVERT(varchar(7),XSTHD.FDATE,120) = '{Year_Month}'
                                    group by DanXuanFuZhuZiLiao.FENTRYID,DanXuanFuZhuZiLiao.FDATAVALUE
                                    
                                    ) table3 on table3.DaQuNeiMa2 = table1.DaQuNeiMa 

                                    )table4
                                    union all ";
                }
            }
            // Removing 10 characters drops exactly the final "union all ", which leaves a valid
            // UNION of the month blocks.
            if (unionSql != "")
            {
                //去掉最后一个UNION ALL
                unionSql = unionSql.Remove(unionSql.Length - 10, 10);
                // The header rate is the sum of net sales over the sum of targets, not an average
                // of the row rates. For example, region A with net sales 90000 and target 100000,
                // plus region B with 60000 and 50000, gives 150000/150000*100 = "100.00%", not the
                // average of 90% and 120%. A target sum of 0 gives '100%'. If every target is
                // null, the sum is null and neither case matches, so the result is null. Rows
                // without a target still add their net sales to the numerator.
                content += $@"/*dialect*/  
                                select
                                case 
                                when sum(XiaoShouZhiBiao) = 0   then '100%'    
                                when sum(XiaoShouZhiBiao) <> 0  
                                then CONVERT(varchar(10), cast( sum(ZuiZhongXiaoShouEr) / sum(XiaoShouZhiBiao) * 100 as numeric(38,2))) + '%' 
                                end  as XiaoShouZhiBiaoWanChenLvHuiZong 
                                from (           
                                select 
                                table5.XiaoShouZhiBiao  as  XiaoShouZhiBiao,
                                ZuiZhongXiaoShouEr
                                from({unionSql})table5
                                where 1=1 
                                and  DaQuNeiMa is not null  and DaQuNeiMa <> '' 
                                and  DaQuMinChen is not null   and DaQuMinChen <> '' 
                                {daqu} ) table9";
            }
            // With no months listed, content is empty and no rate title is added.
            if (content != "")
            {
                // An aggregate without GROUP BY returns exactly one row, even when no region-month
                // is left, so Rows[0] exists.
                DataSet Par = DBUtils.ExecuteDataSet(base.Context, content, sqlParams);
                // A null rate arrives as DBNull, and its ToString gives an empty title.
                reportTitles.AddTitle("F_PAEZ_Text", Par.Tables[0].Rows[0][0].ToString());
            }
            #endregion
            // The date titles are returned even when no rate title was added.
            return reportTitles;
        }

    }
}
