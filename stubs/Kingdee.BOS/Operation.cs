// Stand-in for the ERP host's API: operation service plug-ins, their results and options, and the
// host's submit and status services.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata
{
    /// <summary>The bill's business metadata; the plug-ins only hand it on.</summary>
    public class BusinessInfo
    {
    }
}

namespace Kingdee.BOS.Core.Interaction
{
    /// <summary>A question the host puts to the user before an operation goes on.</summary>
    public class InteractionContext
    {
        public string Message { get; set; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm
{
    public class OperateResult
    {
        public string Message { get; set; }
    }

    public interface IOperationResult
    {
        bool IsSuccess { get; set; }
        bool IsShowMessage { get; set; }
        InteractionContext InteractionContext { get; set; }
        object Sponsor { get; set; }
        List<OperateResult> OperateResult { get; set; }
        List<string> ValidationErrors { get; }
        void MergeValidateErrors();
    }

    public class OperationResult : IOperationResult
    {
        public bool IsSuccess { get; set; } = true;
        public bool IsShowMessage { get; set; }
        public InteractionContext InteractionContext { get; set; }
        public object Sponsor { get; set; }
        public List<OperateResult> OperateResult { get; set; }
        public List<string> ValidationErrors { get; } = new List<string>();

        /// <summary>Moves the validation errors into the per-item results.</summary>
        public void MergeValidateErrors()
        {
            if (ValidationErrors.Count == 0)
            {
                return;
            }
            OperateResult = OperateResult ?? new List<OperateResult>();
            OperateResult.InsertRange(0, ValidationErrors.Select(message => new OperateResult { Message = message }));
            ValidationErrors.Clear();
        }
    }

    public class OperateOption
    {
        public bool IgnoreWarning { get; internal set; }

        public static OperateOption Create() => new OperateOption();
    }

    public static class OperateOptionUtils
    {
        public static void SetIgnoreWarning(OperateOption option, bool ignore) => option.IgnoreWarning = ignore;
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class AddValidatorsEventArgs
    {
        public AddValidatorsEventArgs(DynamicObject[] dataEntitys) => DataEntitys = dataEntitys;

        public DynamicObject[] DataEntitys { get; }
    }

    public class EndOperationTransactionArgs
    {
        public EndOperationTransactionArgs(DynamicObject[] dataEntitys) => DataEntitys = dataEntitys;

        public DynamicObject[] DataEntitys { get; }
    }

    public class AfterExecuteOperationTransaction
    {
        public AfterExecuteOperationTransaction(DynamicObject[] dataEntitys) => DataEntitys = dataEntitys;

        public DynamicObject[] DataEntitys { get; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    /// <summary>Runs inside a bill operation (save, approve, disable).</summary>
    public abstract class AbstractOperationServicePlugIn
    {
        public Context Context { get; set; }
        public BusinessInfo BusinessInfo { get; set; }
        public IOperationResult OperationResult { get; set; }

        public virtual void OnAddValidators(AddValidatorsEventArgs e)
        {
        }

        public virtual void EndOperationTransaction(EndOperationTransactionArgs e)
        {
        }

        public virtual void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
        }
    }
}

namespace Kingdee.BOS.Contracts
{
    public interface ISubmitService
    {
        IOperationResult Submit(Context ctx, BusinessInfo businessInfo, object[] ids, string operationNumber, OperateOption option);
    }

    public interface ISetStatusService
    {
        IOperationResult SetBillStatus(Context ctx, BusinessInfo businessInfo, List<KeyValuePair<object, object>> pkEntityKeys,
            List<object> paramList, string operationNumber, OperateOption option);
    }
}

namespace Kingdee.BOS.App
{
    using Kingdee.BOS.Contracts;

    /// <summary>
    /// The host's services. The submit and status services here are plain: each call is recorded
    /// in Calls and answers success, or the result a test put into Results for that service type.
    /// </summary>
    public static class ServiceHelper
    {
        public static readonly List<string> Calls = new List<string>();
        public static readonly Dictionary<Type, IOperationResult> Results = new Dictionary<Type, IOperationResult>();

        /// <summary>
        /// In this stub every T gets the same recording object, so a T other than ISubmitService or
        /// ISetStatusService fails the cast. The host's ServiceHelper hands out the service it has
        /// for T.
        /// </summary>
        public static T GetService<T>() => (T)(object)new PlainService();

        private class PlainService : ISubmitService, ISetStatusService
        {
            public IOperationResult Submit(Context ctx, BusinessInfo businessInfo, object[] ids, string operationNumber, OperateOption option)
            {
                // Nothing is submitted in this stub: the call is only recorded, and the answer is
                // success unless a test put a result into Results.
                Calls.Add($"{operationNumber} ids={string.Join(",", ids)} ignoreWarning={option.IgnoreWarning}");
                return Answer(typeof(ISubmitService));
            }

            public IOperationResult SetBillStatus(Context ctx, BusinessInfo businessInfo, List<KeyValuePair<object, object>> pkEntityKeys,
                List<object> paramList, string operationNumber, OperateOption option)
            {
                // Bill status is not changed in this stub either: ids, entry keys, parameters and
                // the warning flag are only written to Calls.
                Calls.Add($"{operationNumber} ids={string.Join(",", pkEntityKeys.Select(k => k.Key))}"
                    + $" entryKeys=[{string.Join(",", pkEntityKeys.Select(k => k.Value))}]"
                    + $" params=[{string.Join(",", paramList)}] ignoreWarning={option.IgnoreWarning}");
                return Answer(typeof(ISetStatusService));
            }

            private static IOperationResult Answer(Type service) =>
                Results.TryGetValue(service, out IOperationResult result) ? result : new OperationResult();
        }
    }
}
