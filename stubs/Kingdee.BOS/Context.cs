// Stand-in for the ERP host's API: the session context, localized text and the business exception.
using System;

namespace Kingdee.BOS
{
    /// <summary>The session the host hands to every plug-in.</summary>
    public class Context
    {
        public string DBId { get; set; } = "erp";
        public long UserId { get; set; }
        public UserLocale UserLocale { get; set; } = new UserLocale();
    }

    public class UserLocale
    {
        public int LCID { get; set; } = 2052;
    }

    public class LocaleValue
    {
        public LocaleValue(string value, int lcid) => Value = value;

        public string Value { get; }

        public override string ToString() => Value;
    }

    /// <summary>An error the host shows to the user as it is.</summary>
    public class KDBusinessException : Exception
    {
        public KDBusinessException(string code, string message) : base(message)
        {
        }
    }
}
