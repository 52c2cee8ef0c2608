/*
 * After the host operation's transaction, for each data entity it processed, the plug-in sets the
 * expiry date of every sales price-list entry row whose material matches the entity's Id to the
 * previous day. One update statement is run per entity, with the id bound as a parameter, and any
 * exception is rethrown unchanged.
 */
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Metadata;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.DataEntity;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.BusinessEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.BOS.WebApi.Client;
using Kingdee.BOS.WebApi.ServicesStub;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace WelteTra

{
    [Description("物料禁用后同步禁用销售价目表上对应物料记录失效")]
    public class WLJY : AbstractOperationServicePlugIn
    {
        /// <summary>
        /// 物料禁用操作后同步更改价目表对应禁用的物料失效
        /// </summary>
        /// <param name="e"></param>
        public override void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
            base.AfterExecuteOperationTransaction(e);
            try
            {

                for (int i = 0; i < e.DataEntitys.Count(); i++)
                {
                    // The entity's Id property is read as the material key and passed to the SQL
                    // as a string.
                    string id = e.DataEntitys[i]["Id"].ToString();//物料内码





                    // The date is yesterday in the current culture's short format; run on the 10th
                    // of a month, entries get the 9th and so are already past expiry.
                    string sql = "/*dialect*/UPDATE T_SAL_PRICELISTENTRY set FEXPRIYDATE='" + DateTime.Now.AddDays(-1).ToShortDateString() + "' where FMATERIALID=@MaterialId";

                    // The update is executed through ExecuteDynamicObject, and whatever it returns
                    // is not used.
                    DBUtils.ExecuteDynamicObject(base.Context, sql, null, null, CommandType.Text, new SqlParam("@MaterialId", KDDbType.String, id));

                }
            }
            catch (Exception)
            {
                // A failed update is shown to the user, not dropped.
                throw;
            }

        }
    }
}
