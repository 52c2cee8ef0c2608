/*
 * Builds a salesperson ranking report for the Kingdee BOS report framework from outbound sales
 * orders, sales returns and monthly sales targets. BuilderReportSqlAndTempTable reads the custom
 * filter, which holds a start date, an end date and an optional salesperson id. It asks the
 * database for each year-month between the two dates and joins one SELECT per month with union
 * all, writing one row per salesperson and month into the temp table the framework passes in.
 * GetReportHeaders and GetSummaryColumnInfo name the columns shown and summed from that table, and
 * Initialize sets the identity column and switches on group summary. GetReportTitles builds a
 * similar month union to compute one overall completion percentage, alongside salesperson and date
 * titles.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Message;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.NotifyMessage;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Report.PlugIn;
using Kingdee.BOS.Core.Session;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace weltetra
{
    /// <summary>
    /// Report service whose overridden members all work from the same three filter values. The
    /// column names produced by the SQL must match the keys used in the header and summary lists.
    /// </summary>
    [Description("销售员排名表")]
    public class XiaoShouYuanPaiMinBaoBiao : SysReportBaseService
    {

        public override void Initialize()
        {
            // The base initialization runs first, so ReportProperty exists before the settings
            // below are written into it.
            base.Initialize();
            // The identity column named here has to exist in the table that
            // BuilderReportSqlAndTempTable creates. That statement appends the formatted KSQL_SEQ
            // expression after its data columns.
            this.ReportProperty.IdentityFieldName = "FIDENTITYID";
            this.ReportProperty.ReportType = ReportType.REPORTTYPE_NORMAL;
            // Group summary is switched on so that the SUM fields returned by GetSummaryColumnInfo
            // are applied to the listed rows.
            this.ReportProperty.IsGroupSummary = true;
            // The report name is localized with the current user's LCID, the same way the header
            // captions below are.
            this.ReportProperty.ReportName = new LocaleValue("浏览销售员销售指标录入明细表", this.Context.UserLocale.LCID);
            var decimalControlField = new DecimalControlField()
            {
                ByDecimalControlFieldName = "xiaoshouer",
                DecimalControlFieldName = "FAMOUNTDIGITS",
            };
        }

        public override ReportHeader GetReportHeaders(IRptParams filter)
        {
            // Only two columns are declared here. Their keys, XiaoShouYuanName and WanChenlv, must
            // match column names in the temp table, or the framework finds no data for them.
            var header = new ReportHeader();
            header.AddChild("XiaoShouYuanName", new LocaleValue("销售员", this.Context.UserLocale.LCID), SqlStorageType.Varchar);
            // WanChenlv is declared as decimal because the SQL casts it to numeric(38,2). It is a
            // percentage value, for example 125.00, not a fraction.
            header.AddChild("WanChenlv", new LocaleValue("当月指标完成率(%)", this.Context.UserLocale.LCID), SqlStorageType.Decimal);


            return header;

        }
        /// <summary>
        /// Each name in this list must be a column that the final SELECT writes into the temp
        /// table, and each is totalled with SUM. WanChenlv is left out of the list.
        /// </summary>
        public override List<SummaryField> GetSummaryColumnInfo(IRptParams filter)
        {
            //对这几个字段合计
            List<SummaryField> list = new List<SummaryField>() {
                new SummaryField($"XiaoShouZhiBiao", Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM) ,
                 new SummaryField($"XiaoShouEr", Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM) ,
                 new SummaryField($"XiaoShouChenBen", Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM) ,
                 new SummaryField($"MaoLi", Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM) ,
                 new SummaryField($"TuiHuoJinEr", Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM) ,
                 new SummaryField($"ZuiZhongXiaoShouEr", Kingdee.BOS.Core.Enums.BOSEnums.Enu_SummaryType.SUM) ,
            };
            return list;
        }

        /// <summary>
        /// Builds one SQL statement that creates and fills tableName with SELECT ... INTO, then
        /// runs it. Nothing is created when the month lookup returns no rows.
        /// </summary>
        public override void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
            #region 获取过滤条件
            // FDate, FDate1 and F_PAEZ_XiaoShouYuan_Id are the custom filter fields that every
            // query below depends on.
            DynamicObject _CustomFilterInfo = filter.FilterParameter.CustomFilter;
            // Both dates are cast straight to DateTime, so an empty date field fails here. The
            // text comes from DateTime.ToString with the thread culture and is placed inside
            // quoted SQL literals, where DATEADD, DATEDIFF and CONVERT style 101 parse it.
            string StartTime = ((DateTime)_CustomFilterInfo["FDate"]).ToString();
            string EndTime = ((DateTime)_CustomFilterInfo["FDate1"]).ToString();
            string FilterXiaoShouYuan = "";//筛选
            // A salesperson id of "0" or "-1" means none was chosen, so the filter string stays
            // empty and every salesperson is reported.
            if (_CustomFilterInfo["F_PAEZ_XiaoShouYuan_Id"].ToString() != "0" && _CustomFilterInfo["F_PAEZ_XiaoShouYuan_Id"].ToString() != "-1")
            {
                long XiaoShouYuanId;
                // If the text does not parse, TryParse leaves XiaoShouYuanId at 0.
                long.TryParse(_CustomFilterInfo["F_PAEZ_XiaoShouYuan_Id"].ToString(), out XiaoShouYuanId);
                // The filter compares names rather than ids. It turns the salesman id into the
                // employee FNAME through the same V_BD_SALESMAN to T_HR_EMPINFO to T_HR_EMPINFO_L
                // joins that the monthly blocks use for grouping, so both sides use the same name.
                FilterXiaoShouYuan = $" and XiaoShouYuanName = (select distinct FNAME  from V_BD_SALESMAN XSY --销售员表 \r\n                                        left join T_HR_EMPINFO YG--员工表\r\n                                        on YG.FSTAFFNUMBER=XSY.FNUMBER\r\n                                        left join T_HR_EMPINFO_L YG_TI--员工明细表\r\n                                        on YG_TI.FID=YG.FID \r\n\t\t\t\t\t\t\t\t\t    where XSY.fid = '{XiaoShouYuanId}'\r\n\t\t\t\t\t\t\t\t\t\t)";
            }
            #endregion 获取过滤条件
            // KSQL_SEQ is formatted with the column XiaoShouYuanName and is later placed in the
            // select list of the final SELECT ... INTO statement.
            KSQL_SEQ = string.Format(KSQL_SEQ, "XiaoShouYuanName");
            //创建表&获取数据

            try
            {

                //年月表
                string Sql_Time = $@"/*dialect*/
select convert(varchar(7),DATEADD(month,number,'{StartTime}'),120) AS Year_Month  
from master.dbo.spt_values  
where type='p' AND number <= DATEDIFF(month,'{StartTime}','{EndTime}') ";
                // spt_values rows of type 'p' supply the numbers 0 upward, and DATEDIFF in months
                // limits them. For example, an end date two calendar months after the start gives
                // DATEDIFF 2, so numbers 0, 1 and 2 yield three consecutive yyyy-MM strings.
                // CONVERT style 120 cut to varchar(7) keeps the year-month part.
                DataSet Time_CreateTable = DBUtils.ExecuteDataSet(base.Context, Sql_Time);
                // Month_Xiaoshou collects the per-month SELECTs, and End_Month_Xiaoshou holds the
                // final statement. It stays empty when no month rows come back.
                string Month_Xiaoshou = string.Empty;
                string End_Month_Xiaoshou = string.Empty;
                string Time = string.Empty;

                if (Time_CreateTable.Tables.Count > 0)
                {
                    // For each month, the block does the following. table1 sums local-currency
                    // sales amount and cost per salesman. table2 merges those sums by employee
                    // name. table4 adds that month's target per name. table5 adds that month's
                    // return amount and return cost per name. Each block ends with "union all ".
                    for (int i = 0; i < Time_CreateTable.Tables[0].Rows.Count; i++)
                    {
                        // Time has the form yyyy-MM. Outbound, return and target rows are kept
                        // only when their own date, converted the same way, equals it. That
                        // restriction sits on top of the overall start and end range.
                        Time = Time_CreateTable.Tables[0].Rows[i][0].ToString();
                        // Returns and return cost default to 0 when a salesperson has none.
                        // XiaoShouChenBen is sales cost minus return cost, and MaoLi is sales
                        // minus that net cost minus returns. For example, sales 10000, cost 6000,
                        // return cost 500 and returns 1000 give a cost of 5500 and a MaoLi of
                        // 3500. WanChenlv is (sales minus returns) divided by the target, times
                        // 100. With sales 12000, returns 2000 and target 8000 it is 125.00, and it
                        // is 0 when the target is null or 0.
                        Month_Xiaoshou += $@"/*dialect*/
                                        select  
                                        '{Time}' YueFeng,
                                        XiaoShouYuanName,
                                        XiaoShouZhiBiao, 
                                        XiaoShouEr,
                                        XiaoShouChenBen-(case when TuihuoCB is null then 0 else  TuihuoCB end) XiaoShouChenBen,
                                        XiaoShouEr - (XiaoShouChenBen-(case when TuihuoCB is null then 0 else  TuihuoCB end))-(case when TuiHuoJinEr is null then 0 else  TuiHuoJinEr end) MaoLi, 
                                        case when TuiHuoJinEr is null then 0 else  TuiHuoJinEr end as TuiHuoJinEr, 
                                        case when XiaoShouZhiBiao is null or XiaoShouZhiBiao=0 then 0 else 
                                        cast(round(((XiaoShouEr-(case when TuiHuoJinEr is null then 0 else  TuiHuoJinEr end))/XiaoShouZhiBiao)*100,100) as  numeric(38,2)) end as WanChenlv
                                        from(
                                        select    
                                        XiaoShouYuanName, 
                                        cast(round(sum(XiaoShouEr),100) as  numeric(38,2)) as XiaoShouEr, 
                                        cast(round(sum(XiaoShouCB),100) as  numeric(38,2)) as  XiaoShouChenBen
                                        from
                                        (
                                        select YG_TI.FNAME as XiaoShouYuanName,
                                        sum(FALLAMOUNT_LC) as XiaoShouEr,
                                        cast(round(sum(case when  SUBSTRING(T_BD_MATERIALGROUP.FNUMBER,0,3) = '05' then T_BD_MATERIAL.F_KD_DECIMAL * 1.16 * XSCKD_TI_F.FCostPrice* (T_SAL_OUTSTOCKENTRY.FREALQTY) else  T_SAL_PRICELISTENTRY.FDEFAULTPRICEO*(T_SAL_OUTSTOCKENTRY.FREALQTY) end),100) as  numeric(38,2))  as XiaoShouCB
                                        From T_SAL_OUTSTOCK XSCKD --销售出库单
                                        left join T_SAL_OUTSTOCKENTRY_F XSCKD_TI_F --销售出库单明细表
                                        on XSCKD.FID = XSCKD_TI_F.FID  
                                        --left join T_SAL_OUTSTOCKENTRY_R XSCKD_TI_R 
                                        --on XSCKD_TI_R.FID = XSCKD.FID
                                        left join V_BD_SALESMAN XSY --销售员表
                                        on  XSY.fid = XSCKD.FSALESMANID 
                                        left join T_HR_EMPINFO YG--员工表
                                        on YG.FSTAFFNUMBER=XSY.FNUMBER
                                        left join T_HR_EMPINFO_L YG_TI--员工明细表
                                        on YG_TI.FID=YG.FID 
                                        left join T_SAL_OUTSTOCKENTRY on T_SAL_OUTSTOCKENTRY.FENTRYID=XSCKD_TI_F.FENTRYID
									left join T_BD_MATERIAL on T_SAL_OUTSTOCKENTRY.FMATERIALID=T_BD_MATERIAL.FMATERIALID --物料信息表
left join T_BD_MATERIAL_L on T_BD_MATERIAL_L.FMATERIALID=T_BD_MATERIAL.FMATERIALID --物料信息表_L
left join T_BD_MATERIALGROUP_L on T_BD_MATERIALGROUP_L.FID=T_BD_MATERIAL.FMATERIALGROUP --物料分组表_L
left join (select T_BD_MATERIAL.FNUMBER,max(FDEFAULTPRICEO) FDEFAULTPRICEO from T_SAL_PRICELISTENTRY left join T_SAL_PRICELIST  on T_SAL_PRICELIST.FID=T_SAL_PRICELISTENTRY.FID left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_PRICELISTENTRY.FMATERIALID  where  T_SAL_PRICELIST.FFORBIDSTATUS='A' and T_SAL_PRICELISTENTRY.FEFFECTIVEDATE<='{StartTime}' and T_SAL_PRICELISTENTRY.FEXPRIYDATE>='{EndTime}'  group by T_BD_MATERIAL.FNUMBER ) T_SAL_PRICELISTENTRY  on T_BD_MATERIAL.FNUMBER=T_SAL_PRICELISTENTRY.FNUMBER --销售价目表_价格明细
left join T_BD_MATERIALGROUP on T_BD_MATERIALGROUP.fid=T_BD_MATERIALGROUP_L.fid --物料分组表
                                        where  
                                        (XSCKD.FDATE >= CONVERT(datetime ,'{StartTime}',101) 
                                        and XSCKD.FDATE <=CONVERT(datetime ,'{EndTime}',101))
                                        and CONVERT(varchar(7),XSCKD.FDATE,120) = '{Time}' and T_BD_MATERIAL_L.FLOCALEID=2052 and T_BD_MATERIALGROUP_L.FLOCALEID=2052
                                        --and XSCKD_TI_R.FSRCTYPE!='SAL_OUTSTOCK'
                                        group by XSY.fid,YG_TI.FNAME
                                        )table1
                                        group by XiaoShouYuanName

                                        )
                                        table2
                                        left  join  
                                        (
                                        select cast(round(F_PAEZ_DANYUEZHIBIAO,100) as  numeric(38,2)) as XiaoShouZhiBiao,FNAME from (
                                        select  sum(F_PAEZ_DANYUEZHIBIAO) as  F_PAEZ_DANYUEZHIBIAO ,  YG_TI.FNAME as FNAME
                                        from PAEZ_t_Cust_Entry100013 
                                        left join  PAEZ_t_Cust_Entry100012 on PAEZ_t_Cust_Entry100013.FID = PAEZ_t_Cust_Entry100012.FID  
                                        left join V_BD_SALESMAN XSY --销售员表
                                        on  XSY.fid = PAEZ_t_Cust_Entry100013.F_PAEZ_XIAOSHOURENYUAN 
                                        left join T_HR_EMPINFO YG--员工表
                                        on YG.FSTAFFNUMBER=XSY.FNUMBER
                                        left join T_HR_EMPINFO_L YG_TI--员工明细表
                                        on YG_TI.FID=YG.FID 
                                        and  (PAEZ_t_Cust_Entry100012.FDATECREATE >= CONVERT(datetime ,'{StartTime}',101) 
                                        and PAEZ_t_Cust_Entry100012.FDATECREATE <=CONVERT(datetime ,'{EndTime}',101)) 

                                        and CONVERT(varchar(7),PAEZ_t_Cust_Entry100012.FDATECREATE,120) = '{Time}'
                                        group by YG_TI.FNAME )table3


                                        )table4 on  table2.XiaoShouYuanName = table4.FNAME 
                                        
                                        
										left join (
										
										select  cast(round( sum(XSTHDMX.FALLAMOUNT_LC),100) as  numeric(38,2)) as TuiHuoJinEr,cast(round(sum(case when  SUBSTRING(T_BD_MATERIALGROUP.FNUMBER,0,3) = '05' then T_BD_MATERIAL.F_KD_DECIMAL * 1.16 * XSTHDMX.FCOSTPRICE* (T_SAL_RETURNSTOCKENTRY.FREALQTY) else  T_SAL_PRICELISTENTRY.FDEFAULTPRICEO*(T_SAL_RETURNSTOCKENTRY.FREALQTY) end),100) as  numeric(38,2))  as TuihuoCB,YG.FSTAFFNUMBER,YG_TI.FNAME  from 
										T_SAL_RETURNSTOCKENTRY_F XSTHDMX --销售退货单明细 
										left join  T_SAL_RETURNSTOCK  XSTHD on XSTHD.FID  = XSTHDMX.FID--销售退货单 
										left join V_BD_SALESMAN XSY --销售员表
										on  XSY.fid = XSTHD.FSALESMANID 
										left join T_HR_EMPINFO YG--员工表
										on YG.FSTAFFNUMBER = XSY.FNUMBER
										left join T_HR_EMPINFO_L YG_TI--员工明细表
										on YG_TI.FID=YG.FID 
                                        left join T_SAL_RETURNSTOCKENTRY on T_SAL_RETURNSTOCKENTRY.FENTRYID=XSTHDMX.FENTRYID
                                        left join T_BD_MATERIAL on T_SAL_RETURNSTOCKENTRY.FMATERIALID=T_BD_MATERIAL.FMATERIALID --物料信息表
left join T_BD_MATERIAL_L on T_BD_MATERIAL_L.FMATERIALID=T_BD_MATERIAL.FMATERIALID --物料信息表_L
left join T_BD_MATERIALGROUP_L on T_BD_MATERIALGROUP_L.FID=T_BD_MATERIAL.FMATERIALGROUP --物料分组表_L
left join (select T_BD_MATERIAL.FNUMBER,max(FDEFAULTPRICEO) FDEFAULTPRICEO from T_SAL_PRICELISTENTRY left join T_SAL_PRICELIST  on T_SAL_PRICELIST.FID=T_SAL_PRICELISTENTRY.FID left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_PRICELISTENTRY.FMATERIALID  where  T_SAL_PRICELIST.FFORBIDSTATUS='A' and T_SAL_PRICELISTENTRY.FEFFECTIVEDATE<='{StartTime}' and T_SAL_PRICELISTENTRY.FEXPRIYDATE>='{EndTime}'  group by T_BD_MATERIAL.FNUMBER ) T_SAL_PRICELISTENTRY  on T_BD_MATERIAL.FNUMBER=T_SAL_PRICELISTENTRY.FNUMBER --销售价目表_价格明细
left join T_BD_MATERIALGROUP on T_BD_MATERIALGROUP.fid=T_BD_MATERIALGROUP_L.fid --物料分组表
										where
                                        (XSTHD.FDATE >= CONVERT(datetime ,'{StartTime}',101) 
                                        and XSTHD.FDATE <=CONVERT(datetime ,'{EndTime}',101))
                                        and CONVERT(varchar(7),XSTHD.FDATE,120) = '{Time}' and T_BD_MATERIAL_L.FLOCALEID=2052 and T_BD_MATERIALGROUP_L.FLOCALEID=2052
										group by YG.FSTAFFNUMBER,YG_TI.FNAME
										)table5 on table5.FNAME = table2.XiaoShouYuanName


                                        union all ";
                    }

                    // Month_Xiaoshou is empty only when the month query returned no rows. In that
                    // case no final statement is built.
                    if (Month_Xiaoshou != "")
                    {
                        // The last 10 characters are exactly the trailing "union all " (five
                        // letters, a space, three letters and a space). Removing them leaves a
                        // valid chain of SELECTs with nothing dangling after the last month.
                        Month_Xiaoshou = Month_Xiaoshou.Remove(Month_Xiaoshou.Length - 10, 10);
                        // The outer SELECT adds ZuiZhongXiaoShouEr as sales minus returns and
                        // creates tableName with INTO. It drops rows whose name is null or empty,
                        // which are sales whose salesman has no matching employee name. It then
                        // applies the optional salesperson filter and orders the rows by name,
                        // then by month.
                        End_Month_Xiaoshou += $@"/*dialect*/           
                            select *,XiaoShouEr -  (case when TuiHuoJinEr is null then 0 else  TuiHuoJinEr end) as ZuiZhongXiaoShouEr
                            ,{KSQL_SEQ} into {tableName}
                            from({Month_Xiaoshou})table4 
                            where 1=1 
                            and  XiaoShouYuanName is not null  
                            and XiaoShouYuanName <> '' 
                            {FilterXiaoShouYuan}
                            order by XiaoShouYuanName,YueFeng ";//得到联合查询后的SQL
                    }

                }

                // Runs the statement that creates and fills tableName, when there is one. The
                // framework reads report rows from that table afterwards.
                if (End_Month_Xiaoshou != "")
                {
                    DBUtils.Execute(Context, End_Month_Xiaoshou);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the SQL calls is passed on to the caller. No partial result
                // is caught or kept here.
                throw ex;
            }

        }

        /// <summary>
        /// Builds the report titles: the chosen salesperson name, or "所有" when none is chosen, then
        /// the raw start and end dates. Last, one overall completion percentage, computed from a
        /// month union built like the one in BuilderReportSqlAndTempTable.
        /// </summary>
        public override ReportTitles GetReportTitles(IRptParams filter)
        {
            #region 获取过滤条件
            ReportTitles reportTitle = new ReportTitles();
            // These title dates use the filter objects' own ToString output, without the DateTime
            // cast used for the SQL below.
            string StartTime = filter.FilterParameter.CustomFilter["FDate"].ToString();
            string EndTime = filter.FilterParameter.CustomFilter["FDate1"].ToString();
            string FilterXiaoShouYuanFid = "";//筛选
            long XiaoShouYuanId;
            // As above, an id that does not parse leaves XiaoShouYuanId at 0. The same value feeds
            // both the fid filter and the later name filter.
            long.TryParse(filter.FilterParameter.CustomFilter["F_PAEZ_XiaoShouYuan_Id"].ToString(), out XiaoShouYuanId);
            FilterXiaoShouYuanFid = " and V_BD_SALESMAN_L.fid =" + XiaoShouYuanId;
            string Sql_XiaoShouYuan = "";
            // The same "0" and "-1" values mean that no salesperson was chosen.
            if (filter.FilterParameter.CustomFilter["F_PAEZ_XiaoShouYuan_Id"].ToString() != "0" && filter.FilterParameter.CustomFilter["F_PAEZ_XiaoShouYuan_Id"].ToString() != "-1")
            {
                Sql_XiaoShouYuan = $@"/*dialect*/
                                    select FNAME 
                                    from V_BD_SALESMAN_L
                                    where
                                    V_BD_SALESMAN_L.FLOCALEID ='2052' {FilterXiaoShouYuanFid}
                                    ";
                // The lookup reads V_BD_SALESMAN_L for locale 2052 with the chosen fid. The title
                // takes FNAME from the first returned row.
                DataSet XiaoShouYuan_Table = DBUtils.ExecuteDataSet(base.Context, Sql_XiaoShouYuan);
                reportTitle.AddTitle("F_PAEZ_XiaoShouRuan", XiaoShouYuan_Table.Tables[0].Rows[0][0].ToString());
            }
            else
            {
                // With no salesperson chosen, the title shows "所有" in place of a name.
                reportTitle.AddTitle("F_PAEZ_XiaoShouRuan", "所有");

            }
            // Each date title is added only when its text is neither null nor empty.
            if (StartTime != "" && StartTime != null)
            {
                reportTitle.AddTitle("F_PAEZ_Date", StartTime);
            }
            if (EndTime != "" && EndTime != null)
            {
                reportTitle.AddTitle("F_PAEZ_Date1", EndTime);
            }
            #endregion 获取过滤条件

            DynamicObject _CustomFilterInfo = filter.FilterParameter.CustomFilter;
            // Here the filter dates are cast to DateTime and formatted the same way as in
            // BuilderReportSqlAndTempTable, so the month list and date ranges match what the
            // report table was built from.
            string FilterStartTime = ((DateTime)_CustomFilterInfo["FDate"]).ToString();
            string FilterEndTime = ((DateTime)_CustomFilterInfo["FDate1"]).ToString();
            string FilterXiaoShouYuan = "";//筛选
            if (_CustomFilterInfo["F_PAEZ_XiaoShouYuan_Id"].ToString() != "0" && _CustomFilterInfo["F_PAEZ_XiaoShouYuan_Id"].ToString() != "-1")
            {
                // This builds the same name-based salesperson filter as
                // BuilderReportSqlAndTempTable. It restricts the title total to the chosen person.
                FilterXiaoShouYuan = $" and XiaoShouYuanName = (select distinct FNAME  from V_BD_SALESMAN XSY --销售员表 \r\n                                        left join T_HR_EMPINFO YG--员工表\r\n                                        on YG.FSTAFFNUMBER=XSY.FNUMBER\r\n                                        left join T_HR_EMPINFO_L YG_TI--员工明细表\r\n                                        on YG_TI.FID=YG.FID \r\n\t\t\t\t\t\t\t\t\t    where XSY.fid = '{XiaoShouYuanId}'\r\n\t\t\t\t\t\t\t\t\t\t)";
            }
            // KSQL_SEQ is formatted the same way here, although the title statement below does not
            // select it.
            KSQL_SEQ = string.Format(KSQL_SEQ, "XiaoShouYuanName");
            //年月表
            string Sql_Time = $@"/*dialect*/
select convert(varchar(7),DATEADD(month,number,'{FilterStartTime}'),120) AS Year_Month  
from master.dbo.spt_values  
where type='p' AND number <= DATEDIFF(month,'{FilterStartTime}','{FilterEndTime}') ";
            // This month list works as in BuilderReportSqlAndTempTable, giving one yyyy-MM string
            // per month from the start month to the end month.
            DataSet Time_CreateTable = DBUtils.ExecuteDataSet(base.Context, Sql_Time);
            // Sql_Title receives the total-percentage query, and the other strings mirror those in
            // BuilderReportSqlAndTempTable.
            string Month_Xiaoshou = string.Empty;
            string End_Month_Xiaoshou = string.Empty;
            string Sql_Title = string.Empty;
            string Time = string.Empty;

            if (Time_CreateTable.Tables.Count > 0)
            {
                // The per-month blocks are built in the same order and joined by "union all " the
                // same way.
                for (int i = 0; i < Time_CreateTable.Tables[0].Rows.Count; i++)
                {
                    Time = Time_CreateTable.Tables[0].Rows[i][0].ToString();
                    // This block keeps the same sales, target and return joins. It leaves out
                    // return cost, so its MaoLi is sales minus sales cost. Only XiaoShouEr,
                    // TuiHuoJinEr and XiaoShouZhiBiao feed the title total.
                    Month_Xiaoshou += $@"/*dialect*/
                                        select  
                                        '{Time}' YueFeng,
                                        XiaoShouYuanName,
                                        XiaoShouZhiBiao, 
                                        XiaoShouEr,
                                        XiaoShouChenBen,
                                        XiaoShouEr - XiaoShouChenBen MaoLi, 
                                        case when TuiHuoJinEr is null then 0 else  TuiHuoJinEr end as TuiHuoJinEr, 
                                        case when XiaoShouZhiBiao is null or XiaoShouZhiBiao=0 then 0 else 
                                       cast(round(((XiaoShouEr-(case when TuiHuoJinEr is null then 0 else  TuiHuoJinEr end))/XiaoShouZhiBiao)*100,100) as  numeric(38,2)) end as WanChenlv
                                        from(
                                        select    
                                        XiaoShouYuanName, 
                                        cast(round(sum(XiaoShouEr),100) as  numeric(38,2)) as XiaoShouEr, 
                                        cast(round(sum(XiaoShouCB),100) as  numeric(38,2)) as  XiaoShouChenBen
                                        from
                                        (
                                        select YG_TI.FNAME as XiaoShouYuanName,
                                        sum(FALLAMOUNT_LC) as XiaoShouEr,
                                        cast(round(sum(case when  SUBSTRING(T_BD_MATERIALGROUP.FNUMBER,0,3) = '05' then T_BD_MATERIAL.F_KD_DECIMAL * 1.16 * XSCKD_TI_F.FCostPrice* (T_SAL_OUTSTOCKENTRY.FREALQTY) else  T_SAL_PRICELISTENTRY.FDEFAULTPRICEO*(T_SAL_OUTSTOCKENTRY.FREALQTY) end),100) as  numeric(38,2))  as XiaoShouCB
                                        From T_SAL_OUTSTOCK XSCKD --销售出库单
                                        left join T_SAL_OUTSTOCKENTRY_F XSCKD_TI_F --销售出库单明细表
                                        on XSCKD.FID = XSCKD_TI_F.FID  
                                        --left join T_SAL_OUTSTOCKENTRY_R XSCKD_TI_R 
                                        --on XSCKD_TI_R.FID = XSCKD.FID
                                        left join V_BD_SALESMAN XSY --销售员表
                                        on  XSY.fid = XSCKD.FSALESMANID 
                                        left join T_HR_EMPINFO YG--员工表
                                        on YG.FSTAFFNUMBER=XSY.FNUMBER
                                        left join T_HR_EMPINFO_L YG_TI--员工明细表
                                        on YG_TI.FID=YG.FID 
                                        left join T_SAL_OUTSTOCKENTRY on T_SAL_OUTSTOCKENTRY.FENTRYID=XSCKD_TI_F.FENTRYID
									left join T_BD_MATERIAL on T_SAL_OUTSTOCKENTRY.FMATERIALID=T_BD_MATERIAL.FMATERIALID --物料信息表
left join T_BD_MATERIAL_L on T_BD_MATERIAL_L.FMATERIALID=T_BD_MATERIAL.FMATERIALID --物料信息表_L
left join T_BD_MATERIALGROUP_L on T_BD_MATERIALGROUP_L.FID=T_BD_MATERIAL.FMATERIALGROUP --物料分组表_L
left join (select T_BD_MATERIAL.FNUMBER,max(FDEFAULTPRICEO) FDEFAULTPRICEO from T_SAL_PRICELISTENTRY left join T_SAL_PRICELIST  on T_SAL_PRICELIST.FID=T_SAL_PRICELISTENTRY.FID left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_PRICELISTENTRY.FMATERIALID  where  T_SAL_PRICELIST.FFORBIDSTATUS='A' and T_SAL_PRICELISTENTRY.FEFFECTIVEDATE<='{FilterStartTime}' and T_SAL_PRICELISTENTRY.FEXPRIYDATE>='{FilterEndTime}'  group by T_BD_MATERIAL.FNUMBER ) T_SAL_PRICELISTENTRY  on T_BD_MATERIAL.FNUMBER=T_SAL_PRICELISTENTRY.FNUMBER --销售价目表_价格明细
left join T_BD_MATERIALGROUP on T_BD_MATERIALGROUP.fid=T_BD_MATERIALGROUP_L.fid --物料分组表
                                        where  
                                        (XSCKD.FDATE >= CONVERT(datetime ,'{FilterStartTime}',101) 
                                        and XSCKD.FDATE <=CONVERT(datetime ,'{FilterEndTime}',101))
                                        and CONVERT(varchar(7),XSCKD.FDATE,120) = '{Time}' and T_BD_MATERIAL_L.FLOCALEID=2052 and T_BD_MATERIALGROUP_L.FLOCALEID=2052
                                        --and XSCKD_TI_R.FSRCTYPE!='SAL_OUTSTOCK'
                                        group by XSY.fid,YG_TI.FNAME
                                        )table1
                                        group by XiaoShouYuanName

                                        )
                                        table2
                                        left  join  
                                        (
                                        select cast(round(F_PAEZ_DANYUEZHIBIAO,100) as  numeric(38,2)) as XiaoShouZhiBiao,FNAME from (
                                        select  sum(F_PAEZ_DANYUEZHIBIAO) as  F_PAEZ_DANYUEZHIBIAO ,  YG_TI.FNAME as FNAME
                                        from PAEZ_t_Cust_Entry100013 
                                        left join  PAEZ_t_Cust_Entry100012 on PAEZ_t_Cust_Entry100013.FID = PAEZ_t_Cust_Entry100012.FID  
                                        left join V_BD_SALESMAN XSY --销售员表
                                        on  XSY.fid = PAEZ_t_Cust_Entry100013.F_PAEZ_XIAOSHOURENYUAN 
                                        left join T_HR_EMPINFO YG--员工表
                                        on YG.FSTAFFNUMBER=XSY.FNUMBER
                                        left join T_HR_EMPINFO_L YG_TI--员工明细表
                                        on YG_TI.FID=YG.FID 
                                        and  (PAEZ_t_Cust_Entry100012.FDATECREATE >= CONVERT(datetime ,'{FilterStartTime}',101) 
                                        and PAEZ_t_Cust_Entry100012.FDATECREATE <=CONVERT(datetime ,'{FilterEndTime}',101)) 

                                        and CONVERT(varchar(7),PAEZ_t_Cust_Entry100012.FDATECREATE,120) = '{Time}'
                                        group by YG_TI.FNAME )table3


                                        )table4 on  table2.XiaoShouYuanName = table4.FNAME 
                                        
                                        
										left join (
										
										select  cast(round( sum(XSTHDMX.FALLAMOUNT_LC),100) as  numeric(38,2)) as TuiHuoJinEr,YG.FSTAFFNUMBER,YG_TI.FNAME  from 
										T_SAL_RETURNSTOCKENTRY_F XSTHDMX --销售退货单明细 
										left join  T_SAL_RETURNSTOCK  XSTHD on XSTHD.FID  = XSTHDMX.FID--销售退货单 
										left join V_BD_SALESMAN XSY --销售员表
										on  XSY.fid = XSTHD.FSALESMANID 
										left join T_HR_EMPINFO YG--员工表
										on YG.FSTAFFNUMBER = XSY.FNUMBER
										left join T_HR_EMPINFO_L YG_TI--员工明细表
										on YG_TI.FID=YG.FID 

										where
                                        (XSTHD.FDATE >= CONVERT(datetime ,'{FilterStartTime}',101) 
                                        and XSTHD.FDATE <=CONVERT(datetime ,'{FilterEndTime}',101))
                                        and CONVERT(varchar(7),XSTHD.FDATE,120) = '{Time}'
										group by YG.FSTAFFNUMBER,YG_TI.FNAME
										)table5 on table5.FNAME = table2.XiaoShouYuanName


                                        union all ";
                }

                // The title percentage is computed only when at least one month produced a block.
                if (Month_Xiaoshou != "")
                {
                    // As in BuilderReportSqlAndTempTable, this drops the final 10-character "union
                    // all ".
                    Month_Xiaoshou = Month_Xiaoshou.Remove(Month_Xiaoshou.Length - 10, 10);

                    //标题完成率
                    Sql_Title += $@"/*dialect*/     
                                                            select
                                                            case 
                                                            when sum(XiaoShouZhiBiao) = 0   then '100%'    
                                                            when sum(XiaoShouZhiBiao) <> 0  
                                                            then CONVERT(varchar(10), cast( sum(ZuiZhongXiaoShouEr) / sum(XiaoShouZhiBiao) * 100 as numeric(38,2))) + '%' 
                                                            end  as XiaoShouZhiBiaoWanChenLvHuiZong 
                                                            from (  
                                                            select *,
                                                            case 
                                                            when XiaoShouZhiBiao = 0   then 100 
                                                            when XiaoShouZhiBiao <> 0  then 
                                                            cast( ZuiZhongXiaoShouEr / XiaoShouZhiBiao * 100 as numeric(38,2))
                                                            end  as XiaoShouZhiBiaoWanChenLv
                                                            from (    
                                                            select *,
                                              
                                                            XiaoShouEr - (case when TuiHuoJinEr is null then 0 else  TuiHuoJinEr end) as ZuiZhongXiaoShouEr --最终销售额
                                                            from({Month_Xiaoshou})table4 )table8
                                                            where 1=1 
                                                            and  XiaoShouYuanName is not null  
                                                            and XiaoShouYuanName <> '' 
                                                            {FilterXiaoShouYuan} ) table9";

                    // The title query computes net sales per row, filters rows the same way as the
                    // report table, then divides total net sales by total target. For example,
                    // totals of 21000 and 20000 give "105.00%". A total target of 0 gives "100%".
                    // An aggregate with no GROUP BY always returns one row. With no rows to sum,
                    // both sums are NULL, neither WHEN matches, and the cell is NULL.
                    DataSet XiaoShouZhiBiaoWanChenLvHuiZong = DBUtils.ExecuteDataSet(base.Context, Sql_Title);
                    // Rows[0] always exists here because of the single aggregate row. A NULL cell
                    // arrives as DBNull, whose ToString is an empty string, so the title is then
                    // blank.
                    reportTitle.AddTitle("F_PAEZ_Text", XiaoShouZhiBiaoWanChenLvHuiZong.Tables[0].Rows[0][0].ToString());
                }
            }
            // When the month query returns nothing, the returned titles hold only the salesperson
            // and the dates, without F_PAEZ_Text.
            return reportTitle;

        }
    }
}
