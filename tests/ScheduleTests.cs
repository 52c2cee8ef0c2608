/*
 * Checks one run of the KDDHFXFP job against seeded rows. Sales invoices are matched to golden-tax
 * invoice numbers through entry links, and waybill numbers and carrier names are copied onto them.
 * Invoice numbers flow on to receivables, and an outbound bill with no carry trace is saved
 * through the Web API client. Results are read back with Db.Scalar and from the recorded client
 * calls.
 */
using System;
using System.Linq;
using Kingdee.BOS.WebApi.Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class ScheduleTests
    {
        public ScheduleTests() => Db.Fresh();

        [Fact]
        public void InvoiceReceivableAndWaybillNumbersAreCarriedOver()
        {
            DateTime day = new DateTime(2024, 1, 10), before2020 = new DateTime(2019, 12, 31);
            // Golden-tax invoice 1 (FP001) owns entry 11, which links to sales invoice entry 101
            // of bill 100; invoice 2 reaches bill 200 the same way through entries 12 and 201.
            Db.Insert("T_IV_GTINVOICE", "FID,FIVNUMBER", 1, "FP001", 2, "FP002");
            Db.Insert("T_IV_GTINVOICEENTRY", "FENTRYID,FID", 11, 1, 12, 2);
            Db.Insert("T_IV_GTINVOICEENTRY_LK", "FENTRYID,FSID", 11, 101, 12, 201);
            // Bill 100 has blank invoice and waybill fields, bill 200 already holds FP-OLD and
            // KD-OLD, and bills 300 and 400 carry their own invoice numbers.
            Db.Insert("T_IV_SALESIC", "FID,FBILLNO,FINVOICENO,FDATE,F_KD_TEXT1",
                100, "XSKP001", "", day, "", 200, "XSKP002", "FP-OLD", day, "KD-OLD", 300, "XSKP003", "FP003", day, null, 400, "XSKP004", "FP004", day, "");
            Db.Insert("T_IV_SALESICENTRY", "FENTRYID,FID,FSEQ,FSRCBILLNO", 101, 100, 1, "AR001", 201, 200, 1, "AR002", 301, 300, 1, "AR003");
            Db.Insert("t_AR_receivable", "FID,FBILLNO,FDATE", 1, "AR001", day, 2, "AR002", day, 3, "AR003", before2020);
            Db.Insert("T_BD_KD100LOGISTICSCOM", "FID,FNAME,FCODE", 1, "顺丰速运", "shunfeng");
            Db.Insert("T_SAL_OUTSTOCK", "FID,FBILLNO", 500, "XSCK500", 501, "XSCK501");
            Db.Insert("T_SAL_OUTSTOCKTRACE", "FENTRYID,FID,FCARRYBILLNO", 1, 501, "SF789");
            // Waybills name their source with IV_SALESOC, IV_SALESIC or SAL_OUTSTOCK; the two
            // outbound ones hold sender phones used in the saved trace.
            Db.Insert("T_SAL_KUAIDIBILL", "FID,FKUAIDINUM,FKUAIDICOMPANY,FSOURCEORDERID,FSOURCEBILL,FSENDERPHONE",
                1, "SF123", 1, 100, "IV_SALESOC", "", 2, "SF999", 1, 200, "IV_SALESOC", "",
                3, "SF456", 1, 500, "SAL_OUTSTOCK", "13800000000", 4, "SF789", 1, 501, "SAL_OUTSTOCK", "13800000001", 5, "SF400", 1, 400, "IV_SALESIC", "");

            Db.Run("KDDHFXFP");

            Assert.Equal("FP001|FP001|SF123|顺丰速运", Db.Scalar("select FBILLNO || '|' || FINVOICENO || '|' || F_KD_TEXT1 || '|' || F_KD_TEXT2 from T_IV_SALESIC where FID = 100"));
            Assert.Equal("SF400|顺丰速运", Db.Scalar("select F_KD_TEXT1 || '|' || F_KD_TEXT2 from T_IV_SALESIC where FID = 400"));
            // Bill 200 keeps its existing values even though FP002 and SF999 point at it.
            Assert.Equal("XSKP002|FP-OLD|KD-OLD", Db.Scalar("select FBILLNO || '|' || FINVOICENO || '|' || F_KD_TEXT1 from T_IV_SALESIC where FID = 200"));
            // AR002 takes FP-OLD from bill 200 rather than FP002; AR003, dated 2019-12-31, stays
            // empty although bill 300 has FP003.
            Assert.Equal("AR001=FP001,AR002=FP-OLD,AR003=", Db.Scalar("select string_agg(FBILLNO || '=' || coalesce(FFPH, ''), ',' order by FBILLNO) from t_AR_receivable"));
            // Only outbound bill 500 is saved, because 501 already has trace SF789; its trace row
            // gets the carrier code, the waybill's sender phone and today's date.
            ApiCall save = Assert.Single(K3CloudApiClient.Calls, c => c.Method == "Save");
            JObject trace = (JObject)JObject.Parse(save.Data)["Model"]["FOutStockTrace"][0];
            Assert.Equal("500", (string)JObject.Parse(save.Data)["Model"]["FID"]);
            Assert.Equal(new[] { "shunfeng", "13800000000", DateTime.Now.ToString("yyyy-MM-dd"), "SF456" },
                new[] { (string)trace["FLogComId"]["FCODE"], (string)trace["FPhoneNumber"], (string)trace["FDelTime"], (string)trace["FCarryBillNo"] });
        }
    }
}
