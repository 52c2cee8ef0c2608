using System;
using System.Linq;
using Kingdee.BOS.WebApi.Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class SalesOrderApprovalTests
    {
        private static readonly DateTime OrderDate = new DateTime(2024, 1, 10);

        /// <summary>
        /// Order 1 has lines 11 and 12 (5 and 6) of the purchased P01 and line 13 (10) of the
        /// self-made M01. Open order 2 holds 5 of P01 and 1 of M01.
        /// </summary>
        public SalesOrderApprovalTests()
        {
            Db.Fresh();
            Db.Insert("T_BD_MATERIAL", "FMATERIALID,FNUMBER,FMASTERID,FUSEORGID", 1, "P01", 1, 1, 2, "M01", 2, 1);
            Db.Insert("T_BD_MATERIALBASE", "FMATERIALID,FERPCLSID", 1, 1, 2, 2);
            // Order 2 is approved and dated earlier; its 5 of P01 and 1 of M01 count against the
            // same stock.
            Db.Insert("T_SAL_ORDER", "FID,FDATE,FDOCUMENTSTATUS,FCLOSESTATUS,FCANCELSTATUS",
                1, OrderDate, "B", "A", "A", 2, new DateTime(2024, 1, 5), "C", "A", "A");
            Db.Insert("T_SAL_ORDERENTRY", "FENTRYID,FID,FMATERIALID,FQTY,FMRPCLOSESTATUS,FMRPFREEZESTATUS,FMRPTERMINATESTATUS",
                11, 1, 1, 5m, "A", "A", "A", 12, 1, 1, 6m, "A", "A", "A", 13, 1, 2, 10m, "A", "A", "A",
                41, 2, 1, 5m, "A", "A", "A", 42, 2, 2, 1m, "A", "A", "A");
            Db.Insert("T_BD_STOCK_L", "FSTOCKID,FNAME", 70, "成品仓");
            Db.Insert("T_SAL_DELIVERYNOTICE", "FID,FDOCUMENTSTATUS", 1, "A");
        }

        /// <summary>P01: 6 in stock with 1 reserved, 3 on a purchase order from a CGSQD07 requisition.</summary>
        private static void StockAndPurchases(decimal stockOfP01)
        {
            // M01's stock row always holds 4; P01's holds what the test passes.
            Db.Insert("T_STK_INVENTORY", "FID,FMATERIALID,FSTOCKORGID,FSTOCKID,FBASEQTY", 61, 1, 1, 70, stockOfP01, 62, 2, 1, 70, 4m);
            Db.Insert("T_PLN_RESERVELINK", "FID", 80);
            // Reserves 1 of P01's stock row, so free P01 stock is its stock less 1.
            Db.Insert("T_PLN_RESERVELINKENTRY", "FENTRYID,FID,FSUPPLYINTERID,FSUPPLYFORMID,FBASEQTY,FSECQTY", 1, 80, 61, "STK_Inventory", 1m, 0m);
            Db.Insert("T_PUR_POORDERENTRY", "FENTRYID,FID,FMATERIALID,FQTY", 51, 5, 1, 3m);
            // Nothing has been received yet, so these 3 count as pending. Their source bill
            // CGSQ001 is an approved requisition of type CGSQD07.
            Db.Insert("T_PUR_POORDERENTRY_R", "FENTRYID,FSRCBILLNO,FSTOCKBASESTOCKINQTY", 51, "CGSQ001", 0m);
            Db.Insert("T_PUR_REQUISITION", "FID,FBILLNO,FBILLTYPEID,FDOCUMENTSTATUS", 90, "CGSQ001", 7, "C");
            Db.Insert("T_BAS_BILLTYPE", "FBILLTYPEID,FNUMBER", 7, "CGSQD07");
        }

        /// <summary>
        /// For each recorded push in call order: the rule id and the pushed entry ids sorted, for
        /// example SaleOrder-PurRequestion:11,12.
        /// </summary>
        private static string[] Pushes() => K3CloudApiClient.Calls.Where(c => c.Method == "Push")
            .Select(c => (string)JObject.Parse(c.Data)["RuleId"] + ":" + string.Join(",", ((string)JObject.Parse(c.Data)["EntryIds"]).Split(',').Order()))
            .ToArray();

        private static string[] Saves() => K3CloudApiClient.Calls.Where(c => c.Method == "Save").Select(c =>
        {
            JObject model = (JObject)JObject.Parse(c.Data)["Model"];
            JObject line = (JObject)model["FEntity"][0];
            // Requisition lines carry FReqQty and production lines FQty; the 0.## format drops
            // trailing zeros, so 5.0 prints as 5.
            return $"{c.FormId} {model["FID"]}/{line["FEntryID"]}={decimal.Parse((string)(line["FReqQty"] ?? line["FQty"])):0.##}";
        }).ToArray();

        [Fact]
        public void ApprovalPushesNoticeRequisitionAndProductionOrderWithTheShortfall()
        {
            // P01: 11 ordered, 5 free, 3 pending, 5 on other orders: 8 short, over 5 and 6 lines 5 and 3.
            // M01: 10 ordered, 4 free, 1 on other orders: 7 short.
            StockAndPurchases(6m);
            Db.Insert("T_PUR_REQUISITION", "FID,FDOCUMENTSTATUS", 2, "A");
            Db.Insert("T_PUR_REQENTRY", "FENTRYID,FID", 21, 2, 22, 2);
            Db.Insert("T_PUR_REQENTRY_LK", "FENTRYID,FSID", 21, 11, 22, 12);
            Db.Insert("T_PRD_MO", "FID,FBILLNO", 3, "BILL000003");
            Db.Insert("T_PRD_MOENTRY", "FENTRYID,FID", 31, 3);
            Db.Insert("T_PRD_MOENTRY_LK", "FENTRYID,FSID", 31, 13);

            Db.Run("XSDDAudit", "Id=1", "Date=2024-01-10");

            Assert.Equal(new[] { "SaleOrder-DeliveryNotice:11,12,13", "SaleOrder-PurRequestion:11,12", "PRD_SALEORDER2MO:13" }, Pushes());
            Assert.Equal(new[] { "PUR_Requisition 2/21=5", "PUR_Requisition 2/22=3", "PRD_MO 3/31=7" }, Saves());
            Assert.Equal("C", Db.Scalar("select FDOCUMENTSTATUS from T_SAL_DELIVERYNOTICE where FID = 1"));
            Assert.Equal("C", Db.Scalar("select FDOCUMENTSTATUS from T_PUR_REQUISITION where FID = 2"));
            // Each pushed bill's number is followed by its success text, in push order.
            Assert.Contains("message: BILL000001发货通知单下推成功;BILL000002采购申请单下推成功;BILL000003生产订单下推成功;", Db.Output);
        }

        [Fact]
        public void ShortfallSpreadStockThatCoversAndFailures()
        {
            // 11 ordered, 8 free, 3 pending, 5 on other orders: 5 short, all on the first line.
            StockAndPurchases(9m);
            Db.Run("XSDDAudit", "Id=1", "Date=2024-01-10");
            // Index 1 is the requisition, since the delivery notice is always pushed first.
            Assert.Equal("SaleOrder-PurRequestion:11", Pushes()[1]);

            // Stock for all of P01 and M01: only the delivery notice.
            Db.Scalar("update T_STK_INVENTORY set FBASEQTY = $1", 20m);
            Db.Run("XSDDAudit", "Id=1", "Date=2024-01-10");
            Assert.Equal(new[] { "SaleOrder-DeliveryNotice:11,12,13" }, Pushes());

            // A refused push is told in the message; the other pushes still run.
            K3CloudApiClient.FailNext = "Push";
            // The first push, the delivery notice's, uses up FailNext. With all stock covered, no
            // other push follows.
            Db.Run("XSDDAudit", "Id=1", "Date=2024-01-10");
            Assert.StartsWith("message: 发货通知单下推失败,", Db.Output.Single(l => l.StartsWith("message: ")));
            Assert.Contains("push refused", string.Join("\n", Db.Output));

            // A refused quantity save is told in the message, for a requisition (push 2) and for a
            // production order (push 3, P01 covered again).
            Db.Insert("T_PUR_REQUISITION", "FID,FDOCUMENTSTATUS", 2, "A");
            Db.Insert("T_PUR_REQENTRY", "FENTRYID,FID", 21, 2);
            Db.Insert("T_PUR_REQENTRY_LK", "FENTRYID,FSID", 21, 11);
            // With P01 covered, the production order is the second push and gets BILL000002, the
            // number this row carries.
            Db.Insert("T_PRD_MO", "FID,FBILLNO", 3, "BILL000002");
            Db.Insert("T_PRD_MOENTRY", "FENTRYID,FID", 31, 3);
            Db.Insert("T_PRD_MOENTRY_LK", "FENTRYID,FSID", 31, 13);
            // M01 drops back to 4, so it needs a production order again.
            Db.Scalar("update T_STK_INVENTORY set FBASEQTY = $1 where FID = 62", 4m);
            foreach (decimal stockOfP01 in new[] { 9m, 20m })
            {
                Db.Scalar("update T_STK_INVENTORY set FBASEQTY = $1 where FID = 61", stockOfP01);
                // Only the first Save fails. With P01 at 9 that is the requisition's save, and at
                // 20 the production order's.
                K3CloudApiClient.FailNext = "Save";
                Db.Run("XSDDAudit", "Id=1", "Date=2024-01-10");
                Assert.Contains(stockOfP01 == 9m ? "采购申请单数量保存失败," : "生产订单数量保存失败,", Db.Output.Single(l => l.StartsWith("message: ")));
            }

            // A refused login pushes nothing.
            K3CloudApiClient.FailNext = "ValidateLogin";
            // With the login refused, no push is recorded.
            Db.Run("XSDDAudit", "Id=1", "Date=2024-01-10");
            Assert.Empty(Pushes());
        }
    }
}
