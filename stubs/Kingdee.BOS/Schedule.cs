// Stand-in for the ERP host's API: scheduled tasks.
namespace Kingdee.BOS.Core
{
    /// <summary>The schedule entry that started the task.</summary>
    public class Schedule
    {
    }
}

namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core;

    public interface IScheduleService
    {
        void Run(Context ctx, Schedule schedule);
    }
}
