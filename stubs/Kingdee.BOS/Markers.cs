// Stand-in for the ERP host's API: namespaces the plug-ins import but whose types they never call,
// one empty marker each.
namespace Kingdee.BOS.App.ServicePlugIn
{
    /// <summary>
    /// Each marker is an empty class standing in for a whole namespace of the host's library. Only
    /// a using directive for that namespace compiles; none of the library's types in it are here.
    /// </summary>
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Contracts.Metadata
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Bill
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Bill.PlugIn
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.CommonFilter
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.ConvertElement.ServiceArgs
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.List
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.List.PlugIn.Args
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Message
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Metadata.DataEntity
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.NotifyMessage
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Report.PlugIn
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.Session
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Core.SqlBuilder
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.KDThread
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Log
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Orm.Metadata.BusinessEntity
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Resource
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.ServiceHelper
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.Util
{
    internal class NamespaceMarker
    {
    }
}

namespace Kingdee.BOS.WebApi.ServicesStub
{
    internal class NamespaceMarker
    {
    }
}
