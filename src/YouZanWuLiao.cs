/*
 * Declares a scheduled service whose Run method has an empty body, so each run does nothing.
 */
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;

namespace WelteTra
{
    public class YouZanWuLiao : IScheduleService
    {
        public void Run(Context ctx, Schedule schedule)
        {

        }
    }
}
