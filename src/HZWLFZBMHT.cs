/*
 * After the save transaction, writes the material group codes of each saved contract's entries
 * into the FWLFZBMHJ header field of T_CRM_CONTRACT, with a semicolon after each. Groups are not
 * de-duplicated: two entries in group G1 and one in G2 give "G1;G1;G2;".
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
    [Description("销售合同保存汇总物料分组编码到表头上")]
    public class HZWLFZBMHT : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 销售合同保存汇总物料分组编码到表头上
        /// </summary>
        /// <param name="e"></param>
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)

        {
            base.AfterExecuteOperationTransaction(e);
            // Any exception is caught and dropped, so the remaining contracts in the batch are
            // skipped and no error reaches the user.
            try
            {
                // Each saved entity is handled in turn, so in a batch save every one of the
                // contracts is updated.
                for (int i = 0; i < e.DataEntitys.Count(); i++)
                {
                    string id = e.DataEntitys[i]["Id"].ToString();
                    string FWLFZBMHJ = "";
                    // Material and then material group are left-joined. An entry whose material
                    // has no group yields a null code, which appends just ";".
                    string sql = @"/*dialect*/select T_BD_MATERIALGROUP.fnumber from T_CRM_CONTRACTENTRY
left join T_BD_MATERIAL on T_BD_MATERIAL.FMATERIALID=T_CRM_CONTRACTENTRY.FMATERIALID
left join T_BD_MATERIALGROUP on T_BD_MATERIAL.FMATERIALGROUP=T_BD_MATERIALGROUP.FID
where T_CRM_CONTRACTENTRY.fid =@fid";

                    DataSet ds = DBUtils.ExecuteDataSet(this.Context, sql, new List<SqlParam> { new SqlParam("@fid", KDDbType.String, id) });
                    for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                    {
                        FWLFZBMHJ += ds.Tables[0].Rows[j]["fnumber"].ToString() + ";";
                    }

                    // The previous value is replaced in full. A contract without entries is set to
                    // an empty string.
                    string sql2 = @"/*dialect*/UPDATE T_CRM_CONTRACT set FWLFZBMHJ=@note where fid=@fid";


                    DBUtils.ExecuteDynamicObject(this.Context, sql2, null, null, CommandType.Text,
                        new SqlParam("@note", KDDbType.String, FWLFZBMHJ), new SqlParam("@fid", KDDbType.String, id));
                }

            }
            catch (Exception)
            {

            }
        }    }
}
