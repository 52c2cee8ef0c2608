/*
 * Runs after an operation on sales orders has committed. It logs in to the K3 Cloud Web API once,
 * then for each order in the batch it pushes the order's lines into other bills: every line goes
 * to a delivery notice, lines of materials whose FERPCLSID is 1 go to a purchase requisition, and
 * lines of materials whose FERPCLSID is 2 go to a production order. The requisition and production
 * pushes cover only the shortfall left after stock and other orders are counted. After each push
 * it sets quantities through Web API saves or sets status through direct table updates. Outcomes
 * and errors from the whole batch are gathered into one string and placed on the operation result
 * at the end.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.WebApi.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace WelteTra
{
    /// <summary>
    /// Operation service plugin. The framework calls OnAddValidators before the operation and
    /// AfterExecuteOperationTransaction after the operation's transaction, with the processed
    /// orders in e.DataEntitys.
    /// </summary>
    [Description("销售订单审核后根据物料属性生成不同的单据")]
    public class XSDDAudit : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// Adds no validators. It only turns on IsShowMessage, so the message assembled in
        /// AfterExecuteOperationTransaction is shown when the operation finishes.
        /// </summary>
        public override void OnAddValidators(AddValidatorsEventArgs e)
        {
            base.OperationResult.IsShowMessage = true;
            base.OnAddValidators(e);
        }
        /// <summary>
        /// Runs once the orders are committed, so the queries and pushes below see the saved
        /// orders. When the API reports a failed push or save, the text is added to sMessage and
        /// the loop goes on. Any exception propagates and stops the rest of the batch.
        /// </summary>
        public override void AfterExecuteOperationTransaction(Kingdee.BOS.Core.DynamicForm.PlugIn.Args.AfterExecuteOperationTransaction e)
        {
            base.AfterExecuteOperationTransaction(e);
            try
            {
                // Every push and save below goes through this one instance, after the login on it.
                K3CloudApiClient client = new K3CloudApiClient("https://erp.example/K3Cloud/");
                // One login, with the password of the ERP_API_PASSWORD setting, serves every
                // approved order in this batch.
                string sResult = client.ValidateLogin(base.Context.DBId, "Administrator", Environment.GetEnvironmentVariable("ERP_API_PASSWORD"), 2052);
                // LoginResultType is read once. Each push below runs only when it equals 1. With
                // any other value the queries still run, but nothing is pushed or saved, and the
                // final message stays empty.
                int iLoginResultType = JObject.Parse(sResult)["LoginResultType"].Value<int>();
                // sMessage collects outcomes for every order in the batch. Each success note ends
                // with ';', while failure notes are followed directly by the raw Errors JSON text.
                string sMessage = "";
                string sHandledIds = "";
                var boid = "";
                // Each order is handled in turn through three steps in a fixed order: delivery
                // notice, then purchase requisition, then production order.
                for (var i = 0; i < e.DataEntitys.Count(); i++)
                {
                    boid = e.DataEntitys[i]["Id"].ToString();
                    if (sHandledIds.Contains(boid))
                    { continue; }
                    string Id = e.DataEntitys[i]["Id"].ToString(); //用一个变量来记录当前表单
                    // The date is passed as text to @date. In both shortfall queries it caps the
                    // dates of the other orders that are counted as competing demand.
                    string date = e.DataEntitys[i]["Date"].ToString();
                    // noticeEntryIds feeds only the delivery notice push. entryIds, quantities and
                    // entryQuantities are declared per order, shared by the purchase and
                    // production steps, and cleared between those two steps.
                    string noticeEntryIds = "";
                    string entryIds = "";
                    string quantities = "";
                    string entryQuantities = "";
                    // Returns every line of this order. The joined stock subquery only adds a
                    // column, and left joins drop no line, so the delivery notice push receives
                    // all of the order's lines.
                    string sql6 = @"/*dialect*/select a.FBASEQTY,T_SAL_ORDERentry.FQTY,T_SAL_ORDERentry.FENTRYID from T_SAL_ORDERentry
left join T_SAL_ORDEr on T_SAL_ORDERentry.fid=T_SAL_ORDER.FID
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERentry.FMATERIALID
left join (select T_BD_MATERIAL.FNUMBER,sum(FBASEAVBQTY) FBASEQTY from  T_STK_INVENTORY 
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_STK_INVENTORY.FMATERIALID where FBASEQTY=0 group by T_BD_MATERIAL.FNUMBER ) a on a.FNUMBER=T_BD_MATERIAL.FNUMBER 
where T_SAL_ORDEr.fid =@fid";
                    var resultsql = DBUtils.ExecuteDataSet(base.Context, sql6, new List<SqlParam> { new SqlParam("@fid", KDDbType.String, Id) });
                    for (var m = 0; m < resultsql.Tables[0].Rows.Count; m++)
                    {
                        if (m == resultsql.Tables[0].Rows.Count - 1)
                        {
                            noticeEntryIds = noticeEntryIds + resultsql.Tables[0].Rows[m]["FENTRYID"].ToString();
                            if (iLoginResultType == 1)
                            {
                                // The request JSON is built by string concatenation. EntryIds
                                // carries the comma list, and RuleId selects the
                                // SaleOrder-DeliveryNotice conversion.
                                string Result = client.Push("SAL_SaleOrder", "{\"Ids\":\"\",\"Numbers\":[],\"EntryIds\":\"" + noticeEntryIds + "\",\"RuleId\":\"SaleOrder-DeliveryNotice\",\"TargetBillTypeId\":\"\",\"TargetOrgId\":0,\"TargetFormId\":\"\",\"IsEnableDefaultRule\":\"false\",\"IsDraftWhenSaveFail\":\"false\",\"CustomParams\":{}}");
                                JObject jo = (JObject)JsonConvert.DeserializeObject(Result);
                                // IsSuccess is a JSON boolean, and its ToString gives "True" or
                                // "False". The string comparison depends on that exact casing.
                                string s = jo["Result"]["ResponseStatus"]["IsSuccess"].ToString();
                                if (s == "True")
                                {
                                    // For each notice the push created, status 'C' is written
                                    // straight into T_SAL_DELIVERYNOTICE by its fid, and its bill
                                    // number is added to the message.
                                    var successEntitys = jo["Result"]["ResponseStatus"]["SuccessEntitys"];
                                    foreach (var entity in successEntitys)
                                    {
                                        var fid = entity["Id"].ToString();
                                        string Sql = "/*dialect*/UPDATE T_SAL_DELIVERYNOTICE set FDOCUMENTSTATUS='C' where fid=@fid";
                                        DBUtils.ExecuteDynamicObject(this.Context, Sql, null, null, CommandType.Text, new SqlParam("@fid", KDDbType.String, fid));
                                        sMessage = sMessage + entity["Number"].ToString() + "发货通知单下推成功;";
                                    }
                                }
                                else
                                {
                                    sMessage = sMessage + "发货通知单下推失败," + jo["Result"]["ResponseStatus"]["Errors"].ToString();
                                }
                            }

                        }
                        else
                        {
                            noticeEntryIds = noticeEntryIds + resultsql.Tables[0].Rows[m]["FENTRYID"].ToString() + ",";
                        }
                    }


                    // For each material of this order whose FERPCLSID is 1: j.FQTY (J) is its
                    // ordered total. a (A) is inventory in stocks whose name contains 成品仓, less
                    // reserved link quantity. c (C) is purchase order quantity from CGSQD07
                    // requisitions with nothing stocked in. b (B) is quantity on other orders with
                    // status C, all listed close, freeze, terminate and cancel statuses 'A', and
                    // dated up to @date. sl is J-(A+C-B) when A+C>=B, otherwise J. Only rows with
                    // J-(A+C-B)>0 are returned. Example: J=10, A=6, C=2, B=5 gives sl=7; with
                    // B=12, A+C<B, so sl=10.
                    string sql3 = @"/*dialect*/
select j.FQTY,j.fnumber,case when ((case when a.FBASEQTY is null then 0 else a.FBASEQTY end)+(case when c.FQTY is null then 0 else c.FQTY end)>=(case when b.FQTY is null then 0 else b.FQTY end)) then j.FQTY-((case when a.FBASEQTY is null then 0 else a.FBASEQTY end)+(case when c.FQTY is null then 0 else c.FQTY end)-(case when b.FQTY is null then 0 else b.FQTY end)) else  j.FQTY end sl from 
(select sum(T_SAL_ORDERentry.FQTY) FQTY,T_BD_MATERIAL.fnumber,T_SAL_ORDEr.fid,T_BD_MATERIALBASE.FERPCLSID from T_SAL_ORDERentry
left join T_SAL_ORDEr on T_SAL_ORDERentry.fid=T_SAL_ORDER.FID
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERentry.FMATERIALID
left join T_BD_MATERIALBASE on T_BD_MATERIAL.FMATERIALID=T_BD_MATERIALBASE.FMATERIALID group by T_BD_MATERIAL.fnumber,T_SAL_ORDEr.fid,T_BD_MATERIALBASE.FERPCLSID) j
left join (SELECT M.FNUMBER, sum(TI.FBASEQTY-(case when TSUB.FBASELOCKQTY is null then 0 else TSUB.FBASELOCKQTY end)) FBASEQTY  FROM T_STK_INVENTORY TI  INNER JOIN T_BD_MATERIAL M ON (M.FMASTERID = TI.FMATERIALID AND (M.FUSEORGID = TI.FSTOCKORGID OR EXISTS (SELECT 1 FROM T_META_BASEDATATYPE BT WHERE (BT.FBASEDATATYPEID = 'BD_MATERIAL' AND BT.FSTRATEGYTYPE = 1))))   LEFT OUTER JOIN (SELECT TLKE.FSUPPLYINTERID finventryid, SUM(TLKE.FBASEQTY) fbaselockqty, SUM(TLKE.FSECQTY) fseclockqty FROM T_PLN_RESERVELINKENTRY TLKE INNER JOIN T_PLN_RESERVELINK TLKH ON TLKE.FID = TLKH.FID WHERE (TLKE.FSUPPLYFORMID = 'STK_Inventory' ) GROUP BY TLKE.FSUPPLYINTERID) tsub ON TI.FID = TSUB.FINVENTRYID
left join T_BD_STOCK_L on T_BD_STOCK_L.FSTOCKID=TI.FSTOCKID where FBASEQTY!=0 and T_BD_STOCK_L.FNAME like '%成品仓%' group by M.FNUMBER) a on a.FNUMBER=j.FNUMBER
left join (select T_BD_MATERIAL.fnumber,sum(FQTY) FQTY from T_SAL_ORDERentry
left join T_SAL_ORDER on T_SAL_ORDERentry.FID=T_SAL_ORDER.FID
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERentry.FMATERIALID
 where FMRPCLOSESTATUS='A' and FMRPFREEZESTATUS='A' and T_SAL_ORDER.FCLOSESTATUS='A' and T_SAL_ORDER.FDOCUMENTSTATUS='C' and FMRPTERMINATESTATUS='A'
 and FCANCELSTATUS='A' and T_SAL_ORDEr.fid !=@fid and T_SAL_ORDEr.FDATE>='2020-01-01' and T_SAL_ORDEr.FDATE<=@date and FQTY>0 group by T_BD_MATERIAL.fnumber) b on b.fnumber=j.fnumber left join (select T_BD_MATERIAL.fnumber,sum(FQTY) FQTY from T_PUR_POORDERENTRY left join T_PUR_POORDERENTRY_R on T_PUR_POORDERENTRY.FENTRYID=T_PUR_POORDERENTRY_R.FENTRYID left join T_PUR_REQUISITION on T_PUR_REQUISITION.FBILLNO=T_PUR_POORDERENTRY_R.FSRCBILLNO left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_PUR_POORDERENTRY.FMATERIALID left join T_BAS_BILLTYPE on T_BAS_BILLTYPE.FBILLTYPEID=T_PUR_REQUISITION.FBILLTYPEID where FSRCBILLNO!='' and FSTOCKBASESTOCKINQTY=0 and T_BAS_BILLTYPE.FNUMBER='CGSQD07' group by T_BD_MATERIAL.fnumber) c on c.fnumber=j.fnumber where j.fid =@fid and  (j.FQTY-((case when a.FBASEQTY is null then 0 else a.FBASEQTY end)+(case when c.FQTY is null then 0 else c.FQTY end)-(case when b.FQTY is null then 0 else b.FQTY end))>0) and j.FERPCLSID=1";
                    // The same fid selects this order in j and excludes it from b, so the order's
                    // own lines are never counted as competing demand.
                    var result = DBUtils.ExecuteDataSet(base.Context, sql3, new List<SqlParam> { new SqlParam("@fid", KDDbType.String, Id), new SqlParam("@date", KDDbType.String, date) });
                    // Spreads each material's shortfall sl over that material's lines in this
                    // order, in the order the query returns them. allotted holds the amount
                    // already given out.
                    for (var j = 0; j < result.Tables[0].Rows.Count; j++)
                    {
                        // allotted restarts at 0 for each material. entryIds and the other strings
                        // keep growing across materials, so one push covers all of them.
                        decimal allotted = 0;
                        var sql = @"/*dialect*/
select FQTY,FENTRYID from T_SAL_ORDERentry
left join T_SAL_ORDEr on T_SAL_ORDERentry.fid=T_SAL_ORDER.FID
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERentry.FMATERIALID
where T_BD_MATERIAL.fnumber=@fnumber and T_SAL_ORDEr.fid =@fid";
                        // Fetches this order's lines for the material in the order the database
                        // returns them. That order decides which lines are filled first.
                        var result2 = DBUtils.ExecuteDataSet(base.Context, sql, new List<SqlParam> { new SqlParam("@fnumber", KDDbType.String, result.Tables[0].Rows[j]["fnumber"].ToString()), new SqlParam("@fid", KDDbType.String, Id) });
                        for (var z = 0; z < result2.Tables[0].Rows.Count; z++)
                        {
                            if (z == result2.Tables[0].Rows.Count - 1)
                            {

                                // The last line gets only the remainder sl-allotted, and only if it
                                // is positive and fits in that line. Otherwise the last line is left
                                // out.
                                if (System.Convert.ToDecimal(result2.Tables[0].Rows[z]["FQTY"].ToString()) >= System.Convert.ToDecimal(result.Tables[0].Rows[j]["sl"].ToString()) - allotted && System.Convert.ToDecimal(result.Tables[0].Rows[j]["sl"].ToString()) - allotted > 0)
                                {
                                    entryIds = entryIds + result2.Tables[0].Rows[z]["FENTRYID"].ToString() + ",";
                                    quantities = quantities + (System.Convert.ToDecimal(result.Tables[0].Rows[j]["sl"].ToString()) - allotted) + ",";
                                    // entryQuantities collects "entryId;qty" pairs separated by
                                    // commas, for setting quantities after the push. Example: sl=8
                                    // over lines of 5 and 6 gives "id1;5,id2;3".
                                    entryQuantities = entryQuantities + result2.Tables[0].Rows[z]["FENTRYID"].ToString() + ";" + (System.Convert.ToDecimal(result.Tables[0].Rows[j]["sl"].ToString()) - allotted) + ",";
                                }
                            }
                            else
                            {
                                // The line covers the rest of the shortfall, so it takes
                                // sl-allotted and no later lines are used.
                                if (System.Convert.ToDecimal(result2.Tables[0].Rows[z]["FQTY"].ToString()) >= System.Convert.ToDecimal(result.Tables[0].Rows[j]["sl"].ToString()) - allotted)
                                {
                                    entryIds = entryIds + result2.Tables[0].Rows[z]["FENTRYID"].ToString() + ",";
                                    quantities = quantities + (System.Convert.ToDecimal(result.Tables[0].Rows[j]["sl"].ToString()) - allotted) + ",";
                                    entryQuantities = entryQuantities + result2.Tables[0].Rows[z]["FENTRYID"].ToString() + ";" + (System.Convert.ToDecimal(result.Tables[0].Rows[j]["sl"].ToString()) - allotted) + ",";
                                    // allotted is set to sl to mark this material as fully covered
                                    // before the break.
                                    allotted = System.Convert.ToDecimal(result.Tables[0].Rows[j]["sl"].ToString());
                                    break;
                                }
                                else
                                {
                                    allotted = allotted + System.Convert.ToDecimal(result2.Tables[0].Rows[z]["FQTY"].ToString());
                                    entryIds = entryIds + result2.Tables[0].Rows[z]["FENTRYID"].ToString() + ",";
                                    quantities = quantities + result2.Tables[0].Rows[z]["FQTY"].ToString() + ",";
                                    entryQuantities = entryQuantities + result2.Tables[0].Rows[z]["FENTRYID"].ToString() + ";" + result2.Tables[0].Rows[z]["FQTY"].ToString() + ",";
                                }
                            }
                        }
                        // The push waits until the last material of sql3 has been allotted, so all
                        // purchased materials go out in one push. If sql3 returns no rows, no
                        // requisition is pushed.
                        if (j == result.Tables[0].Rows.Count - 1)
                        {
                            if (iLoginResultType == 1)
                            {
                                // Each list ends with a comma from the loops above. The last
                                // character is cut off before the lists are used.
                                entryIds = entryIds.Substring(0, entryIds.Length - 1);
                                quantities = quantities.Substring(0, quantities.Length - 1);
                                entryQuantities = entryQuantities.Substring(0, entryQuantities.Length - 1);


                                // RuleId SaleOrder-PurRequestion. The request carries only entry
                                // ids, not the allotted amounts; those are written afterwards by
                                // the saves below.
                                string Result = client.Push("SAL_SaleOrder", "{\"Ids\":\"\",\"Numbers\":[],\"EntryIds\":\"" + entryIds + "\",\"RuleId\":\"SaleOrder-PurRequestion\",\"TargetBillTypeId\":\"\",\"TargetOrgId\":0,\"TargetFormId\":\"\",\"IsEnableDefaultRule\":\"false\",\"IsDraftWhenSaveFail\":\"false\",\"CustomParams\":{}}");
                                JObject jo = (JObject)JsonConvert.DeserializeObject(Result);
                                string s = jo["Result"]["ResponseStatus"]["IsSuccess"].ToString();
                                if (s == "True")
                                {
                                    var successEntitys = jo["Result"]["ResponseStatus"]["SuccessEntitys"];
                                    // Only the first created requisition is used. Its fid scopes
                                    // the entry lookups and the status update, and its number goes
                                    // into the message.
                                    var fid = successEntitys[0]["Id"].ToString();
                                    sMessage = sMessage + successEntitys[0]["Number"].ToString() + "采购申请单下推成功;";
                                    // Each piece has the form "entryId;qty". r[0] is a sales order
                                    // entry id and r[1] is the quantity to write.
                                    var pieces = entryQuantities.Split(',');
                                    bool saved = false;
                                    foreach (var piece in pieces)
                                    {
                                        // A piece that fails is told in the message and the rest
                                        // still run.
                                        try
                                        {
                                            var r = piece.Split(';');
                                            // Finds the requisition entry whose link row FSID
                                            // equals the sales order entry id, within the pushed
                                            // requisition. If no entry matches, the piece is
                                            // skipped without a message.
                                            var sql10 = @"/*dialect*/select T_PUR_REQENTRY.FENTRYID from T_PUR_REQENTRY 
left join T_PUR_REQENTRY_LK on T_PUR_REQENTRY.FENTRYID=T_PUR_REQENTRY_LK.FENTRYID 
where T_PUR_REQENTRY.fid in (select fid from T_PUR_Requisition where fid=@fid) and T_PUR_REQENTRY_LK.FSID=@sid";
                                            var result10 = DBUtils.ExecuteDataSet(base.Context, sql10, new List<SqlParam> { new SqlParam("@fid", KDDbType.String, fid), new SqlParam("@sid", KDDbType.String, r[0]) });
                                            if (result10.Tables[0].Rows.Count > 0)
                                            {
                                                // Saves only FReqQty on that one entry.
                                                // IsDeleteEntry false keeps the requisition's other
                                                // entries, which are absent from this partial model.
                                                var Result1 = client.Save("PUR_Requisition", "{\"Creator\": \"\",\"IsDeleteEntry\":\"false\",\"Model\":{\"FID\":\"" + fid + "\",\"FEntity\": [{\"FEntryID\": \"" + result10.Tables[0].Rows[0]["FENTRYID"].ToString() + "\",\"FReqQty\": \"" + r[1] + "\"}]}}");
                                                JObject jo1 = (JObject)JsonConvert.DeserializeObject(Result1);
                                                string s1 = jo1["Result"]["ResponseStatus"]["IsSuccess"].ToString();
                                                if (s1 == "True")
                                                {
                                                    // saved becomes true as soon as any single save
                                                    // succeeds. Later failures do not clear it.
                                                    saved = true;
                                                }
                                                else
                                                {
                                                    // A failed save only adds the Errors text. The loop
                                                    // moves on to the next piece, and the status update
                                                    // still runs if another piece saved.
                                                    sMessage = sMessage + "采购申请单数量保存失败," + jo1["Result"]["ResponseStatus"]["Errors"].ToString();
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            sMessage = sMessage + "采购申请单数量保存失败," + ex.Message;
                                        }
                                    }
                                    // The requisition's status is set to 'C' in the table once the
                                    // quantity saves are done, if one of them succeeded, so that no
                                    // save meets an approved bill.
                                    if (saved)
                                    {
                                        string Sql = "/*dialect*/UPDATE T_PUR_Requisition set FDOCUMENTSTATUS='C' where fid=@fid";
                                        DBUtils.ExecuteDynamicObject(this.Context, Sql, null, null, CommandType.Text, new SqlParam("@fid", KDDbType.String, fid));
                                    }

                                }
                                else
                                {
                                    sMessage = sMessage + "采购申请单下推失败," + jo["Result"]["ResponseStatus"]["Errors"].ToString();
                                }
                            }

                        }
                    }

                    // Cleared so the production push receives only FERPCLSID 2 lines, not the
                    // lines already pushed to the requisition.
                    entryIds = "";
                    quantities = "";
                    entryQuantities = "";


                    // Same as the purchase shortfall query but for FERPCLSID 2, and without the
                    // open purchase term. sl is J-(A-B) when A>=B, otherwise J, and a row is kept
                    // only when J-(A-B)>0. Example: J=10, A=4, B=1 gives sl=7; with A=4, B=9, A<B,
                    // so sl=10.
                    string sql2 = @"/*dialect*/
select j.FQTY,j.fnumber,case when ((case when a.FBASEQTY is null then 0 else a.FBASEQTY end)>=(case when b.FQTY is null then 0 else b.FQTY end)) then j.FQTY-((case when a.FBASEQTY is null then 0 else a.FBASEQTY end)-(case when b.FQTY is null then 0 else b.FQTY end)) else  j.FQTY end sl from 
(select sum(T_SAL_ORDERentry.FQTY) FQTY,T_BD_MATERIAL.fnumber,T_SAL_ORDEr.fid,T_BD_MATERIALBASE.FERPCLSID from T_SAL_ORDERentry
left join T_SAL_ORDEr on T_SAL_ORDERentry.fid=T_SAL_ORDER.FID
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERentry.FMATERIALID
left join T_BD_MATERIALBASE on T_BD_MATERIAL.FMATERIALID=T_BD_MATERIALBASE.FMATERIALID group by T_BD_MATERIAL.fnumber,T_SAL_ORDEr.fid,T_BD_MATERIALBASE.FERPCLSID) j
left join (SELECT M.FNUMBER, sum(TI.FBASEQTY-(case when TSUB.FBASELOCKQTY is null then 0 else TSUB.FBASELOCKQTY end)) FBASEQTY  FROM T_STK_INVENTORY TI  INNER JOIN T_BD_MATERIAL M ON (M.FMASTERID = TI.FMATERIALID AND (M.FUSEORGID = TI.FSTOCKORGID OR EXISTS (SELECT 1 FROM T_META_BASEDATATYPE BT WHERE (BT.FBASEDATATYPEID = 'BD_MATERIAL' AND BT.FSTRATEGYTYPE = 1))))   LEFT OUTER JOIN (SELECT TLKE.FSUPPLYINTERID finventryid, SUM(TLKE.FBASEQTY) fbaselockqty, SUM(TLKE.FSECQTY) fseclockqty FROM T_PLN_RESERVELINKENTRY TLKE INNER JOIN T_PLN_RESERVELINK TLKH ON TLKE.FID = TLKH.FID WHERE (TLKE.FSUPPLYFORMID = 'STK_Inventory' ) GROUP BY TLKE.FSUPPLYINTERID) tsub ON TI.FID = TSUB.FINVENTRYID
left join T_BD_STOCK_L on T_BD_STOCK_L.FSTOCKID=TI.FSTOCKID where FBASEQTY!=0 and T_BD_STOCK_L.FNAME like '%成品仓%' group by M.FNUMBER) a on a.FNUMBER=j.FNUMBER
left join (select T_BD_MATERIAL.fnumber,sum(FQTY) FQTY from T_SAL_ORDERentry
left join T_SAL_ORDER on T_SAL_ORDERentry.FID=T_SAL_ORDER.FID
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERentry.FMATERIALID
 where FMRPCLOSESTATUS='A' and FMRPFREEZESTATUS='A' and T_SAL_ORDER.FCLOSESTATUS='A' and T_SAL_ORDER.FDOCUMENTSTATUS='C' and FMRPTERMINATESTATUS='A'
 and FCANCELSTATUS='A' and T_SAL_ORDEr.fid !=@fid and T_SAL_ORDEr.FDATE>='2020-01-01' and T_SAL_ORDEr.FDATE<=@date and FQTY>0 group by T_BD_MATERIAL.fnumber) b on b.fnumber=j.fnumber where j.fid =@fid and  (j.FQTY-((case when a.FBASEQTY is null then 0 else a.FBASEQTY end)-(case when b.FQTY is null then 0 else b.FQTY end))>0) and j.FERPCLSID=2";
                    var result1 = DBUtils.ExecuteDataSet(base.Context, sql2, new List<SqlParam> { new SqlParam("@fid", KDDbType.String, Id), new SqlParam("@date", KDDbType.String, date) });
                    for (var j = 0; j < result1.Tables[0].Rows.Count; j++)
                    {
                        // Same allotment as the purchase step. Earlier lines are taken whole until
                        // one line covers the rest. The last line gets only a positive remainder
                        // that fits its quantity; otherwise it is not pushed.
                        decimal allotted = 0;
                        var sql = @"/*dialect*/
select FQTY,FENTRYID from T_SAL_ORDERentry
left join T_SAL_ORDEr on T_SAL_ORDERentry.fid=T_SAL_ORDER.FID
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_ORDERentry.FMATERIALID
where T_BD_MATERIAL.fnumber=@fnumber and T_SAL_ORDEr.fid =@fid";
                        var result2 = DBUtils.ExecuteDataSet(base.Context, sql, new List<SqlParam> { new SqlParam("@fnumber", KDDbType.String, result1.Tables[0].Rows[j]["fnumber"].ToString()), new SqlParam("@fid", KDDbType.String, Id) });
                        for (var z = 0; z < result2.Tables[0].Rows.Count; z++)
                        {
                            if (z == result2.Tables[0].Rows.Count - 1)
                            {

                                if (System.Convert.ToDecimal(result2.Tables[0].Rows[z]["FQTY"].ToString()) >= System.Convert.ToDecimal(result1.Tables[0].Rows[j]["sl"].ToString()) - allotted && System.Convert.ToDecimal(result1.Tables[0].Rows[j]["sl"].ToString()) - allotted > 0)
                                {
                                    entryIds = entryIds + result2.Tables[0].Rows[z]["FENTRYID"].ToString() + ",";
                                    quantities = quantities + (System.Convert.ToDecimal(result1.Tables[0].Rows[j]["sl"].ToString()) - allotted) + ",";
                                    entryQuantities = entryQuantities + result2.Tables[0].Rows[z]["FENTRYID"].ToString() + ";" + (System.Convert.ToDecimal(result1.Tables[0].Rows[j]["sl"].ToString()) - allotted) + ",";
                                }
                            }
                            else
                            {
                                if (System.Convert.ToDecimal(result2.Tables[0].Rows[z]["FQTY"].ToString()) >= System.Convert.ToDecimal(result1.Tables[0].Rows[j]["sl"].ToString()) - allotted)
                                {
                                    entryIds = entryIds + result2.Tables[0].Rows[z]["FENTRYID"].ToString() + ",";
                                    quantities = quantities + (System.Convert.ToDecimal(result1.Tables[0].Rows[j]["sl"].ToString()) - allotted) + ",";
                                    entryQuantities = entryQuantities + result2.Tables[0].Rows[z]["FENTRYID"].ToString() + ";" + (System.Convert.ToDecimal(result1.Tables[0].Rows[j]["sl"].ToString()) - allotted) + ",";
                                    allotted = System.Convert.ToDecimal(result1.Tables[0].Rows[j]["sl"].ToString());
                                    break;
                                }
                                else
                                {
                                    allotted = allotted + System.Convert.ToDecimal(result2.Tables[0].Rows[z]["FQTY"].ToString());
                                    entryIds = entryIds + result2.Tables[0].Rows[z]["FENTRYID"].ToString() + ",";
                                    quantities = quantities + result2.Tables[0].Rows[z]["FQTY"].ToString() + ",";
                                    entryQuantities = entryQuantities + result2.Tables[0].Rows[z]["FENTRYID"].ToString() + ";" + result2.Tables[0].Rows[z]["FQTY"].ToString() + ",";
                                }
                            }
                        }
                        // One push for all FERPCLSID 2 materials, issued after the last one has
                        // been allotted. It is skipped when sql2 returns no rows.
                        if (j == result1.Tables[0].Rows.Count - 1)
                        {
                            if (iLoginResultType == 1)
                            {
                                entryIds = entryIds.Substring(0, entryIds.Length - 1);
                                quantities = quantities.Substring(0, quantities.Length - 1);
                                entryQuantities = entryQuantities.Substring(0, entryQuantities.Length - 1);


                                // RuleId PRD_SALEORDER2MO. As with the requisition, the request
                                // carries only entry ids, and quantities are saved afterwards.
                                string Result = client.Push("SAL_SaleOrder", "{\"Ids\":\"\",\"Numbers\":[],\"EntryIds\":\"" + entryIds + "\",\"RuleId\":\"PRD_SALEORDER2MO\",\"TargetBillTypeId\":\"\",\"TargetOrgId\":0,\"TargetFormId\":\"\",\"IsEnableDefaultRule\":\"false\",\"IsDraftWhenSaveFail\":\"false\",\"CustomParams\":{}}");
                                JObject jo = (JObject)JsonConvert.DeserializeObject(Result);
                                string s = jo["Result"]["ResponseStatus"]["IsSuccess"].ToString();
                                if (s == "True")
                                {
                                    var successEntitys = jo["Result"]["ResponseStatus"]["SuccessEntitys"];
                                    // The lookup below matches the production order on its bill
                                    // number.
                                    var billNo = successEntitys[0]["Number"].ToString();
                                    sMessage = sMessage + billNo + "生产订单下推成功;";
                                    // The same "entryId;qty" pieces are used here, written as FQty
                                    // on the production order entries.
                                    var pieces = entryQuantities.Split(',');
                                    foreach (var piece in pieces)
                                    {
                                        try
                                        {
                                            var r = piece.Split(';');
                                            // The production entry is found by bill number plus
                                            // link FSID. Its fid comes back from this query and is
                                            // used in the save, whereas the requisition step uses
                                            // the fid from the push result.
                                            var sql10 = @"/*dialect*/select T_PRD_MOENTRY.FENTRYID,T_PRD_MOENTRY.fid from T_PRD_MOENTRY 
left join T_PRD_MOENTRY_LK on T_PRD_MOENTRY.FENTRYID=T_PRD_MOENTRY_LK.FENTRYID 
where T_PRD_MOENTRY.fid in (select fid from T_PRD_MO where fbillno=@billno) and T_PRD_MOENTRY_LK.FSID=@sid";
                                            var result10 = DBUtils.ExecuteDataSet(base.Context, sql10, new List<SqlParam> { new SqlParam("@billno", KDDbType.String, billNo), new SqlParam("@sid", KDDbType.String, r[0]) });
                                            if (result10.Tables[0].Rows.Count > 0)
                                            {
                                                // Writes FQty on the matched entry only. No status
                                                // update follows, so the production order keeps the
                                                // status the push gave it.
                                                var Result1 = client.Save("PRD_MO", "{\"Creator\": \"\",\"IsDeleteEntry\":\"false\",\"Model\":{\"FID\":\"" + result10.Tables[0].Rows[0]["fid"].ToString() + "\",\"FEntity\": [{\"FEntryID\": \"" + result10.Tables[0].Rows[0]["FENTRYID"].ToString() + "\",\"FQty\": \"" + r[1] + "\"}]}}");
                                                JObject jo1 = (JObject)JsonConvert.DeserializeObject(Result1);
                                                if (jo1["Result"]["ResponseStatus"]["IsSuccess"].ToString() != "True")
                                                {
                                                    sMessage = sMessage + "生产订单数量保存失败," + jo1["Result"]["ResponseStatus"]["Errors"].ToString();
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            sMessage = sMessage + "生产订单数量保存失败," + ex.Message;
                                        }
                                    }
                                }
                                else
                                {
                                    sMessage = sMessage + "生产订单下推失败," + jo["Result"]["ResponseStatus"]["Errors"].ToString();
                                }
                            }

                        }
                    }
                }
                // Set once, after every order has been handled, and only on the first operation
                // result. The messages of the whole batch therefore appear together.
                base.OperationResult.OperateResult[0].Message = sMessage;
            }
            catch (Exception)
            {
                // Rethrows with the original stack. The remaining orders are not processed, and
                // the assignment above is skipped, so no message is written.
                throw;
            }
        }

    }
}
