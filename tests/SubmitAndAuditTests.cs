/*
 * Runs the SubmitandAudit plug-in on bill ids 5 and 6 and checks the service calls it records and
 * the exceptions it raises. On success it submits, then audits. A failing submit stops before any
 * audit, while a failing audit ends the run after both calls. Each failure becomes a
 * KDBusinessException whose message depends on what the result carried.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Interaction;
using Xunit;

namespace Tests
{
    public class SubmitAndAuditTests
    {
        /// <summary>
        /// Expected record of the submit call, shared because each case starts with it.
        /// </summary>
        private const string Submit = "Submit ids=5,6 ignoreWarning=True";

        public SubmitAndAuditTests() => Db.Fresh();

        [Fact]
        public void SavedBillsAreSubmittedThenAudited()
        {
            Db.Run("SubmitandAudit", "Id=5,6");

            // The audit follows the submit with the same ids and keeps the warning override on.
            Assert.Equal(new[] { Submit, "Audit ids=5,6 entryKeys=[,] params=[1,] ignoreWarning=True" }, ServiceHelper.Calls);
        }

        [Fact]
        public void AFailedStepStopsTheRunWithItsReason()
        {
            // A question to the user goes onto the plug-in's own result; nothing is audited.
            ServiceHelper.Results[typeof(ISubmitService)] = new OperationResult
            {
                IsSuccess = false, InteractionContext = new InteractionContext { Message = "go on?" }, Sponsor = "checker"
            };
            KDBusinessException e = Assert.Throws<KDBusinessException>(() => Db.Run("SubmitandAudit", "Id=5,6"));
            Assert.Equal("本次操作需要用户确认是否继续，暂时中断", e.Message);
            Assert.Contains("interaction: go on? (sponsor checker)", Db.Output);
            Assert.Equal(new[] { Submit }, ServiceHelper.Calls);

            // A failure with no per-item results.
            ServiceHelper.Results[typeof(ISubmitService)] = new OperationResult { IsSuccess = false };
            // Without an interaction or per-item results, the plug-in falls back to a generic
            // failure message.
            e = Assert.Throws<KDBusinessException>(() => Db.Run("SubmitandAudit", "Id=5,6"));
            Assert.Equal("未知原因导致自动提交、审核失败！", e.Message);
            Assert.Equal(new[] { Submit }, ServiceHelper.Calls);

            // A failed audit: the validation errors, then each item's message, a line each.
            ServiceHelper.Results.Clear();
            // Clearing the stored results lets submit succeed, so only the audit fails.
            OperationResult audit = new OperationResult { IsSuccess = false, OperateResult = new List<OperateResult> { new OperateResult { Message = "bill 5 is locked" } } };
            audit.ValidationErrors.Add("bill 6 has no lines");
            ServiceHelper.Results[typeof(ISetStatusService)] = audit;
            e = Assert.Throws<KDBusinessException>(() => Db.Run("SubmitandAudit", "Id=5,6"));
            // The trailing empty string shows a newline after every reason, the last one included.
            Assert.Equal(string.Join(Environment.NewLine, "自动提交、审核失败，失败原因：", "bill 6 has no lines", "bill 5 is locked", ""), e.Message);
            // Both calls were made: submit succeeded before the audit failed.
            Assert.Equal(2, ServiceHelper.Calls.Count);
        }
    }
}
