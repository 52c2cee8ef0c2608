// Stand-in for the ERP host's API: form plug-ins, their view, model and entry grid.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel
{
    /// <summary>
    /// The selected rows are fixed when the grid is built in this stub, unlike the host's grid,
    /// where they follow what the user picked.
    /// </summary>
    public class EntryGrid
    {
        private readonly int[] selectedRows;

        public EntryGrid(params int[] selectedRows) => this.selectedRows = selectedRows;

        public int[] GetSelectedRows() => selectedRows;
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class BarItemClickEventArgs
    {
        public BarItemClickEventArgs(string barItemKey) => BarItemKey = barItemKey;

        public string BarItemKey { get; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm
{
    /// <summary>The form's data: its header object, whose entries are DynamicObjectCollections.</summary>
    public class DynamicFormModel
    {
        public DynamicFormModel(DynamicObject dataObject) => DataObject = dataObject;

        public DynamicObject DataObject { get; }

        /// <summary>Writes the field of the entry row; the form has one entry.</summary>
        public void SetValue(string key, object value, int row)
        {
            DynamicObjectCollection entry = DataObject.Names.Select(name => DataObject[name]).OfType<DynamicObjectCollection>().First();
            entry[row][key] = value;
        }
    }

    public class DynamicFormView
    {
        private readonly Dictionary<string, object> controls = new Dictionary<string, object>();

        public DynamicFormView(DynamicFormModel model) => Model = model;

        public DynamicFormModel Model { get; }

        public void AddControl(string key, object control) => controls[key] = control;

        public T GetControl<T>(string key) where T : class => controls[key] as T;
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    public abstract class AbstractDynamicFormPlugIn
    {
        public DynamicFormView View { get; set; }

        public Context Context { get; set; }

        public virtual void BarItemClick(BarItemClickEventArgs e)
        {
        }
    }
}
