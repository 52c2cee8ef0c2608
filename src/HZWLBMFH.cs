/*
 * After the save transaction, rebuilds the FNOTE header field of each saved delivery notice
 * (T_SAL_DELIVERYNOTICE) from its entries' material codes, with a semicolon after each. For
 * example, entries with codes A01, A01 and C03 give "A01;A01;C03;".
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
    [Description("发货通知单保存汇总物料编码到表头上")]
    public class HZWLBMFH : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 发货通知单保存汇总物料编码到表头上
        /// </summary>
        /// <param name="e"></param>
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)

        {
            base.AfterExecuteOperationTransaction(e);
            // An exception is caught and dropped, which ends the loop. Entities after the failing
            // one keep their old FNOTE.
            try
            {
                // Each saved entity is handled in turn, so in a batch save every one of the
                // bills is updated.
                for (int i = 0; i < e.DataEntitys.Count(); i++)
                {
                    string id = e.DataEntitys[i]["Id"].ToString();
                    string FNOTE = "";
                    // There is no ORDER BY, so codes follow the order the database returns. A
                    // left-joined missing material contributes an empty code followed by ";".
                    string sql = @"/*dialect*/select T_BD_MATERIAL.fnumber from T_SAL_DELIVERYNOTICEENTRY
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_SAL_DELIVERYNOTICEENTRY.FMATERIALID
where T_SAL_DELIVERYNOTICEENTRY.fid =@fid";

                    DataSet ds = DBUtils.ExecuteDataSet(this.Context, sql, new List<SqlParam> { new SqlParam("@fid", KDDbType.String, id) });
                    for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                    {
                        FNOTE += ds.Tables[0].Rows[j]["fnumber"].ToString() + ";";
                    }

                    // The whole previous FNOTE is replaced. A notice with no entries ends up with
                    // an empty string.
                    string sql2 = @"/*dialect*/UPDATE T_SAL_DELIVERYNOTICE set FNOTE=@note where fid=@fid";
                    DBUtils.ExecuteDynamicObject(this.Context, sql2, null, null, CommandType.Text,
                        new SqlParam("@note", KDDbType.String, FNOTE), new SqlParam("@fid", KDDbType.String, id));
                }

            }
            catch (Exception)
            {

            }
        }

    }
}
