/*
 * Fills the selected row of a courier-bill entry grid with receiver and sender details, found by
 * that row's source order number. When the toolbar button is clicked, the handler reads the order
 * number and courier company from the first selected row. It then runs two lookups with that
 * number, first against outbound bills (T_SAL_OUTSTOCK) and then against sales invoices
 * (T_IV_SALESIC). Each lookup that returns a row writes the receiver name, phone and address into
 * the grid row, and writes the salesman's name and mobile as the sender. The invoice lookup runs
 * second, so when both tables hold a bill with that number, its values replace the outbound ones.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;


namespace WelteTra
{
    /// <summary>
    /// Form plug-in that only reacts to BarItemClick; it keeps no state between clicks.
    /// </summary>
    [Description("获取电子面单界面根据单据信息携带收方、寄方信息")]
    public class GetDzmd : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// 获取电子面单界面根据单据信息携带收方信息，手机号
        /// </summary>
        /// <param name="e"></param>
        public override void BarItemClick(BarItemClickEventArgs e)

        {
            // Only the toolbar button with this key is handled. Only the first selected row is
            // used, and with no row selected nothing is done.
            if (e.BarItemKey == "tbButtonts")
            {
                // GetSelectedRows returns indices into the entry collection. selected[0] is used
                // both to index the rows and as the row argument of each SetValue call, so reads
                // and writes hit the same row.
                int[] selected = this.View.GetControl<Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel.EntryGrid>("FKuaidiEntity").GetSelectedRows();
                if (selected.Length == 0)
                {
                    return;
                }
                DynamicObjectCollection rows = this.View.Model.DataObject["FKuaidiEntity"] as DynamicObjectCollection;
                // The source order number is the only key for both lookups. It goes in as the
                // @billNo parameter and is matched against fbillno.
                string ddh = rows[selected[0]]["FSourceOrderNO"].ToString();
                DynamicObject company = rows[selected[0]]["FKuaidiCompany"] as DynamicObject;
                // Left joins fetch the customer name and the contact name in locale 2052, the
                // delivery address and contact mobile through the location that F_kd_Base1 points
                // to, and the salesman's employee name (alias g) and mobile (alias h). With left
                // joins, a missing link leaves those columns null but still returns the bill.
                string sql = @"/*dialect*/select T_BD_COMMONCONTACT_L.FNAME,T_BD_CUSTOMER_L.FNAME KH,T_SAL_OUTSTOCK.FSTOCKORGID,T_BD_CUSTLOCATION.FADDRESS,T_BD_COMMONCONTACT.FMOBILE,T_HR_EMPINFO_L.FNAME g,T_HR_EMPINFO.FMOBILE h from T_SAL_OUTSTOCK 
left join T_BD_CUSTOMER_L on T_BD_CUSTOMER_L.FCUSTID=T_SAL_OUTSTOCK.FCUSTOMERID and T_BD_CUSTOMER_L.FLOCALEID=2052
left join T_BD_CUSTLOCATION on T_SAL_OUTSTOCK.F_kd_Base1=T_BD_CUSTLOCATION.fentryid
left join T_BD_COMMONCONTACT on T_BD_COMMONCONTACT.FCONTACTID=T_BD_CUSTLOCATION.FTCONTACT
left join T_BD_COMMONCONTACT_L on T_BD_COMMONCONTACT.FCONTACTID=T_BD_COMMONCONTACT_L.FCONTACTID
 and T_BD_COMMONCONTACT_L.flocaleid=2052
left join V_BD_SALESMAN on V_BD_SALESMAN.fid=T_SAL_OUTSTOCK.FSALESMANID
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_HR_EMPINFO on T_HR_EMPINFO.fid=T_BD_STAFF.FEmpInfoId
left join T_HR_EMPINFO_L on T_HR_EMPINFO_L.FID=T_HR_EMPINFO.FID and T_HR_EMPINFO_L.FLOCALEID=2052
 where fbillno=@billNo";

                DataSet ds = DBUtils.ExecuteDataSet(this.Context, sql, new List<SqlParam> { new SqlParam("@billNo", KDDbType.String, ddh) });

                // Only the first result row is read, even when the joins return more than one.
                if (ds.Tables[0].Rows.Count > 0)

                {

                    // For courier code "shunfeng" the receiver is the contact name, a space, then
                    // the customer name, for example "Li Lei Acme Ltd". Other couriers, or none,
                    // get the contact name only.
                    if (company != null && company["Code"].ToString() == "shunfeng")
                    {
                        this.View.Model.SetValue("FReceiver", ds.Tables[0].Rows[0]["FNAME"] + " " + ds.Tables[0].Rows[0]["KH"], selected[0]);

                    }

                    else
                    {
                        this.View.Model.SetValue("FReceiver", ds.Tables[0].Rows[0]["FNAME"], selected[0]);

                    }
                    // The sender is the salesman linked to the bill through staff and employee
                    // info.
                    this.View.Model.SetValue("FReceiverPhone", ds.Tables[0].Rows[0]["FMOBILE"], selected[0]);
                    this.View.Model.SetValue("FToAddress", ds.Tables[0].Rows[0]["FADDRESS"], selected[0]);
                    this.View.Model.SetValue("FSender", ds.Tables[0].Rows[0]["g"], selected[0]);
                    this.View.Model.SetValue("FSenderPhone", ds.Tables[0].Rows[0]["h"], selected[0]);


                }

                // Same lookup against sales invoices: the address comes through F_kd_Base and the
                // salesman through FSALEERID. The aliases match the first query, so the
                // assignments below read the same column names.
                string sql2 = @"/*dialect*/select T_BD_COMMONCONTACT_L.FNAME,T_BD_CUSTLOCATION.FADDRESS,T_BD_COMMONCONTACT.FMOBILE,T_HR_EMPINFO_L.FNAME g,T_HR_EMPINFO.FMOBILE h,T_BD_CUSTOMER_L.FNAME KH,T_IV_SALESIC.FSETTLEORGID from T_IV_SALESIC 
left join T_BD_CUSTLOCATION on T_IV_SALESIC.F_kd_Base=T_BD_CUSTLOCATION.fentryid
left join T_BD_CUSTOMER_L on T_BD_CUSTOMER_L.FCUSTID=T_IV_SALESIC.FCUSTOMERID and T_BD_CUSTOMER_L.FLOCALEID=2052
left join T_BD_COMMONCONTACT on T_BD_COMMONCONTACT.FCONTACTID=T_BD_CUSTLOCATION.FTCONTACT
left join T_BD_COMMONCONTACT_L on T_BD_COMMONCONTACT.FCONTACTID=T_BD_COMMONCONTACT_L.FCONTACTID
 and T_BD_COMMONCONTACT_L.flocaleid=2052
left join V_BD_SALESMAN on V_BD_SALESMAN.fid=T_IV_SALESIC.FSALEERID
left join T_BD_STAFF on T_BD_STAFF.FSTAFFID=V_BD_SALESMAN.FSTAFFID
left join T_HR_EMPINFO on T_HR_EMPINFO.fid=T_BD_STAFF.FEmpInfoId
left join T_HR_EMPINFO_L on T_HR_EMPINFO_L.FID=T_HR_EMPINFO.FID and T_HR_EMPINFO_L.FLOCALEID=2052
 where fbillno=@billNo";

                DataSet ds2 = DBUtils.ExecuteDataSet(this.Context, sql2, new List<SqlParam> { new SqlParam("@billNo", KDDbType.String, ddh) });

                // Runs even when the outbound lookup already filled the row, so an invoice hit
                // overwrites every one of the five fields.
                if (ds2.Tables[0].Rows.Count > 0)

                {
                    // Same courier-code rule for the receiver name as in the outbound branch.
                    if (company != null && company["Code"].ToString() == "shunfeng")
                    {
                        this.View.Model.SetValue("FReceiver", ds2.Tables[0].Rows[0]["FNAME"] + " " + ds2.Tables[0].Rows[0]["KH"], selected[0]);

                    }

                    else
                    {
                        this.View.Model.SetValue("FReceiver", ds2.Tables[0].Rows[0]["FNAME"], selected[0]);
                    }
                    this.View.Model.SetValue("FReceiverPhone", ds2.Tables[0].Rows[0]["FMOBILE"], selected[0]);
                    this.View.Model.SetValue("FToAddress", ds2.Tables[0].Rows[0]["FADDRESS"], selected[0]);
                    this.View.Model.SetValue("FSender", ds2.Tables[0].Rows[0]["g"], selected[0]);
                    this.View.Model.SetValue("FSenderPhone", ds2.Tables[0].Rows[0]["h"], selected[0]);

                }
                    
                }
        }
                }
            }
