// Stand-in for the ERP host's API: the data entities of bills, filters and query rows.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Orm.DataEntity
{
    /// <summary>Named fields in the order they were set; a field not set reads as null.</summary>
    public class DynamicObject
    {
        private readonly List<string> names = new List<string>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string name]
        {
            get => values.TryGetValue(name, out object value) ? value : null;
            set
            {
                if (!values.ContainsKey(name))
                {
                    names.Add(name);
                }
                values[name] = value;
            }
        }

        public object this[int index] => values[names[index]];

        public IReadOnlyList<string> Names => names;
    }

    public class DynamicObjectCollection : List<DynamicObject>
    {
    }
}
