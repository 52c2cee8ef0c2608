/*
 * Scheduled job that runs several independent sync steps directly in the database and one through
 * the Web API. Sales invoices with no invoice number take the number of the linked tax invoice.
 * Receivables with no FFPH take the invoice number from the sales invoice whose entry cites them
 * as source bill. Outbound bills with a waybill but no trace carry number get a trace entry saved
 * through the Web API. Each SELECT only decides whether its UPDATE runs, and the UPDATE repeats
 * the same joins and filter. Each step writes a field that its own filter tests, so rows already
 * handled drop out of later runs.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.WebApi.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Linq;

namespace WelteTra
{
    /// <summary>
    /// 同步销售出库单运单号到已建销售发票
    /// </summary>
    public class KDDHFXFP : IScheduleService
    {
        /// <summary>
        /// 计划任务
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="schedule">定时任务实例</param>
        public void Run(Context ctx, Schedule schedule)
        {
            // fseq=1 matches each sales invoice through the link on its first entry only. Only
            // invoices with an empty FINVOICENO and a linked tax invoice with a number qualify.
            string sql = @"/*dialect*/select T_IV_SALESIC.FINVOICENO,T_IV_GTINVOICE.FIVNUMBER,T_IV_SALESIC.fbillno from T_IV_SALESIC 
left join T_IV_SALESICentry on T_IV_SALESIC.fid=T_IV_SALESICentry.fid
left join T_IV_GTINVOICEENTRY_LK on T_IV_SALESICentry.fentryid=T_IV_GTINVOICEENTRY_LK.fsid
left join T_IV_GTINVOICEENTRY on T_IV_GTINVOICEENTRY.fentryid=T_IV_GTINVOICEENTRY_LK.fentryid
left join T_IV_GTINVOICE on T_IV_GTINVOICE.fid=T_IV_GTINVOICEentry.fid
where T_IV_SALESICentry.fseq=1 and T_IV_SALESIC.FINVOICENO='' and T_IV_GTINVOICE.FIVNUMBER!=''";

            DataSet ds = DBUtils.ExecuteDataSet(ctx, sql);
            if (ds.Tables[0].Rows.Count > 0)
            {
                // UPDATE ... FROM with joins runs as native SQL. Both FBILLNO and FINVOICENO are
                // set to the tax invoice number, so FINVOICENO is no longer empty and the invoice
                // is not picked up again.
                string sql2 = @"/*dialect*/UPDATE T_IV_SALESIC set FBILLNO=T_IV_GTINVOICE.FIVNUMBER,FINVOICENO=T_IV_GTINVOICE.FIVNUMBER from T_IV_SALESIC 
left join T_IV_SALESICentry on T_IV_SALESIC.fid=T_IV_SALESICentry.fid
left join T_IV_GTINVOICEENTRY_LK on T_IV_SALESICentry.fentryid=T_IV_GTINVOICEENTRY_LK.fsid
left join T_IV_GTINVOICEENTRY on T_IV_GTINVOICEENTRY.fentryid=T_IV_GTINVOICEENTRY_LK.fentryid
left join T_IV_GTINVOICE on T_IV_GTINVOICE.fid=T_IV_GTINVOICEentry.fid
where T_IV_SALESICentry.fseq=1 and T_IV_SALESIC.FINVOICENO='' and T_IV_GTINVOICE.FIVNUMBER!=''";

                DBUtils.ExecuteDynamicObject(ctx, sql2);
            }
            //应收单回填发票号
            string sql3 = @"/*dialect*/select a.FINVOICENO,t_AR_receivable.fbillno,FFPH from t_AR_receivable left join (select distinct FSRCBILLNO,FINVOICENO from T_IV_SALESICENTRY left join T_IV_SALESIC
on T_IV_SALESIC.fid=T_IV_SALESICENTRY.fid where FINVOICENO is not null and fdate>='2020-01-01') a on a.FSRCBILLNO=t_AR_receivable.fbillno where fdate>='2020-01-01' and a.FINVOICENO is not null and FFPH is null";

            // The distinct subquery pairs each source bill number with an invoice number.
            // Receivables are matched on fbillno, with a lower bound on the date on both sides.
            // FFPH being null is the condition that limits the update to unfilled receivables.
            DataSet ds3 = DBUtils.ExecuteDataSet(ctx, sql3);
            if (ds3.Tables[0].Rows.Count > 0)
            {
                // This is the only step wrapped in a try. A failed update is dropped, and the job
                // still goes on to the waybill steps.
                try
                {

                    string sql2 = "/*dialect*/UPDATE t_AR_receivable set FFPH=a.FINVOICENO  from t_AR_receivable left join (select distinct FSRCBILLNO,FINVOICENO from T_IV_SALESICENTRY left join T_IV_SALESIC\r\non T_IV_SALESIC.fid=T_IV_SALESICENTRY.fid where FINVOICENO is not null and fdate>='2020-01-01') a on a.FSRCBILLNO=t_AR_receivable.fbillno where fdate>='2020-01-01' and a.FINVOICENO is not null and FFPH is null ";

                    DBUtils.ExecuteDynamicObject(ctx, sql2);
                }
                catch (Exception)
                {

                }
            }
            //将发货单的物流单号和物流公司回传发票
            string sql4 = @"/*dialect*/select FKUAIDINUM,T_BD_KD100LOGISTICSCOM.fname from T_SAL_KUAIDIBILL 
left join T_BD_KD100LOGISTICSCOM on T_BD_KD100LOGISTICSCOM.fid=T_SAL_KUAIDIBILL.FKUAIDICOMPANY 
left join T_IV_SALESIC on T_IV_SALESIC.fid=T_SAL_KUAIDIBILL.FSOURCEORDERID
where (T_SAL_KUAIDIBILL.FSOURCEBILL='IV_SALESOC' or T_SAL_KUAIDIBILL.FSOURCEBILL='IV_SALESIC') and FKUAIDINUM!='' and T_IV_SALESIC.F_KD_TEXT1=''";

            // Copies the courier number and courier company name from waybills whose source is
            // IV_SALESOC or IV_SALESIC into sales invoices whose F_KD_TEXT1 is still empty.
            DataSet ds4 = DBUtils.ExecuteDataSet(ctx, sql4);
            // After the update, F_KD_TEXT1 holds the courier number, so that invoice no longer
            // matches the filter.
            if (ds4.Tables[0].Rows.Count > 0)
            {
                string sql2 = @"/*dialect*/UPDATE T_IV_SALESIC set F_KD_TEXT1=FKUAIDINUM,F_KD_TEXT2=T_BD_KD100LOGISTICSCOM.fname from T_SAL_KUAIDIBILL 
left join T_BD_KD100LOGISTICSCOM on T_BD_KD100LOGISTICSCOM.fid=T_SAL_KUAIDIBILL.FKUAIDICOMPANY 
left join T_IV_SALESIC on T_IV_SALESIC.fid=T_SAL_KUAIDIBILL.FSOURCEORDERID
where (T_SAL_KUAIDIBILL.FSOURCEBILL='IV_SALESOC' or T_SAL_KUAIDIBILL.FSOURCEBILL='IV_SALESIC') and FKUAIDINUM!='' and T_IV_SALESIC.F_KD_TEXT1=''";

                DBUtils.ExecuteDynamicObject(ctx, sql2);
            }
            //同步寄件人手机号
            string sql5 = @"/*dialect*/select FKUAIDINUM,T_BD_KD100LOGISTICSCOM.FCODE,FSENDERPHONE,T_SAL_OUTSTOCK.fid from T_SAL_KUAIDIBILL 
left join T_BD_KD100LOGISTICSCOM on T_BD_KD100LOGISTICSCOM.fid=T_SAL_KUAIDIBILL.FKUAIDICOMPANY 
left join T_SAL_OUTSTOCK on T_SAL_OUTSTOCK.fid=T_SAL_KUAIDIBILL.FSOURCEORDERID
left join T_SAL_OUTSTOCKTRACE on T_SAL_OUTSTOCKTRACE.fid=T_SAL_OUTSTOCK.fid
where (T_SAL_KUAIDIBILL.FSOURCEBILL='SAL_OUTSTOCK') and FKUAIDINUM!='' and T_SAL_OUTSTOCKTRACE.FCARRYBILLNO is null and T_SAL_OUTSTOCK.fid is not null";

            // The trace table is left-joined, so a null FCARRYBILLNO covers outbound bills with no
            // trace entry at all as well as entries without a carry number. A non-null outbound
            // fid keeps out waybills whose source bill no longer exists.
            DataSet ds5 = DBUtils.ExecuteDataSet(ctx, sql5);


            // A new client is created on every run, and it must log in before any Save call.
            K3CloudApiClient client = new K3CloudApiClient("https://erp-server.example/K3Cloud/");

            // Logs in through the Web API with locale 2052 and the password of the ERP_API_PASSWORD
            // setting. When the login fails, no tracking rows are written.
            var loginResult = client.ValidateLogin(ctx.DBId, "Administrator", Environment.GetEnvironmentVariable("ERP_API_PASSWORD"), 2052);
            var resultJson = JObject.Parse(loginResult);
            // Any value other than 1 skips the loop, and the outbound bills wait for the next run.
            int loginResultType = resultJson["LoginResultType"].Value<int>();//1代表成功
            if (loginResultType == 1)
            {
                for (int i = 0; i < ds5.Tables[0].Rows.Count; i++)
                {
                    // FID targets the existing outbound bill, and FEntryID 0 adds a new trace
                    // entry. IsDeleteEntry false leaves the existing entries in place. The courier
                    // company is referenced by its code, and FDelTime is the job's run date as
                    // yyyy-MM-dd.
                    string saveResult = client.Save("SAL_OUTSTOCK",
                        @"{
	""Creator"": """",
    ""IsDeleteEntry"":""false"",
	""Model"": {
		""FID"": """+ ds5.Tables[0].Rows[i]["fid"].ToString() + @""",
		""FOutStockTrace"": [{
			""FEntryID"": ""0"",
			""FLogComId"": {
				""FCODE"": """+ ds5.Tables[0].Rows[i]["FCODE"].ToString() + @"""
			},
			""FPhoneNumber"": """+ ds5.Tables[0].Rows[i]["FSENDERPHONE"].ToString() + @""",
			""FDelTime"": """+ DateTime.Now.ToString("yyyy-MM-dd") + @""",
			""FCarryBillNo"": """+ ds5.Tables[0].Rows[i]["FKUAIDINUM"].ToString() + @"""
		}]
	}
}
");
                    // Once a save succeeds, the trace entry carries FCarryBillNo, so that bill
                    // falls out of the selection on the next run. A failed save leaves it to be
                    // sent again.
                    JObject responseObject = (JObject)JsonConvert.DeserializeObject(saveResult);
                    string IsSuccess = responseObject["Result"]["ResponseStatus"]["IsSuccess"].ToString();
                }
            }
        }
    }
}
