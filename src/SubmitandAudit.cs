/*
 * After the host operation's transaction ends, the plug-in submits the operation's bills and then
 * audits them through the platform submit and set-status services, in that order. Both calls use
 * the keys taken from index 0 of each data entity and both ignore warnings. Each result goes
 * through CheckOpResult, which returns true only on success and otherwise throws a business
 * exception. It either hands a pending user confirmation to this operation's result or reports the
 * merged error messages, so a failed submit stops the audit from running.
 */
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.ServicePlugIn;
using Kingdee.BOS.Contracts;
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
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;

namespace WelteTra
{
    [Description("保存时自动提交、审核")]
    public class SubmitandAudit : AbstractOperationServicePlugIn
    {

        #region 自动提交、审核

        /// <summary>
        /// Audit runs on the same ids only after the submit result has passed CheckOpResult, so
        /// bills reach audit already submitted.
        /// </summary>
        public override void EndOperationTransaction(EndOperationTransactionArgs e)
        {

            // 获取当前保存单据的所有id
            object[] ids = e.DataEntitys.Select(p => p[0])
            .ToArray();

            // 准备操作参数
            OperateOption submitOption = OperateOption.Create();
            // 有可能检查引用跳过的警告
            OperateOptionUtils.SetIgnoreWarning(submitOption, true);
            // 获取系统提交服务
            ISubmitService submitService = ServiceHelper.GetService<ISubmitService>();
            // 执行提交操作
            IOperationResult submitResult = submitService.Submit(this.Context, this.BusinessInfo, ids, "Submit", submitOption);
            // 检查提交结果
            if (!CheckOpResult(submitResult))
            {
                return;
            }


            // 准备操作参数
            OperateOption auditOption = OperateOption.Create();
            // 有可能检查引用跳过的警告
            OperateOptionUtils.SetIgnoreWarning(auditOption, true);
            // 准备操作参数
            List<KeyValuePair<object, object>> pkEntityKeys = new List<KeyValuePair<object, object>>();
            foreach (object pkKey in ids)
            {
                // The set-status service takes key pairs, so each bill key is paired with an empty
                // string as its second value.
                pkEntityKeys.Add(new KeyValuePair<object, object>(pkKey, string.Empty));
            }
            List<object> eParams = new List<object> {
                      "1",
                       string.Empty
                     };
            // 调用系统服务，执行状态转更
            ISetStatusService statusService = ServiceHelper.GetService<ISetStatusService>();
            // Auditing goes through the generic set-status service with the "Audit" operation
            // number and the two-item parameter list above.
            IOperationResult auditResult = statusService.SetBillStatus(this.Context, this.BusinessInfo, pkEntityKeys, eParams, "Audit", auditOption);
            // 检查审核结果
            if (!CheckOpResult(auditResult))
            {
                return;
            }
        }
        #endregion

        #region 检查操作结果
        /// <summary>
        /// Returns true on success and throws in every other case, so callers continue only after a
        /// successful operation.
        /// </summary>
        private bool CheckOpResult(IOperationResult opResult)
        {
            if (opResult.IsSuccess)
            {
                return true;
            }

            // A non-null interaction context means the inner operation is waiting for user
            // confirmation; copying it and the sponsor onto this operation's result lets the
            // client show that prompt, and the throw halts the remaining steps.
            if (opResult.InteractionContext != null)
            {
                this.OperationResult.InteractionContext = opResult.InteractionContext;
                this.OperationResult.Sponsor = opResult.Sponsor;
                throw new KDBusinessException("", "本次操作需要用户确认是否继续，暂时中断");
            }

            // 合并校验错误信息，以便于在客户端窗体显示
            opResult.MergeValidateErrors();

            // With no per-item results there is no message to show, so a generic failure is raised
            // instead.
            if (opResult.OperateResult == null)
            {
                throw new KDBusinessException("", "未知原因导致自动提交、审核失败！");
            }
            // The message is a heading line plus one line per result, so two failed bills give
            // three lines.
            StringBuilder error = new StringBuilder();
            error.AppendLine("自动提交、审核失败，失败原因：");
            foreach (OperateResult item in opResult.OperateResult)
            {
                error.AppendLine(item.Message);
            }

            throw new KDBusinessException("", error.ToString());
        }
        #endregion
    }
}
