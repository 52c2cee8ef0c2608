// The host's part, as the ERP host calls each kind of plug-in (see ../shared/DESIGN.md). The
// example and the tests both run the plug-ins through Host.Run.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.WebApi.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Example
{
    public static class Host
    {
        /// <summary>
        /// Only these four exact patterns, read with the invariant culture, turn a value into a
        /// DateTime in Value; any other date text stays a string.
        /// </summary>
        private static readonly string[] DateFormats = { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "MM/dd/yyyy", "MM/dd/yyyy HH:mm:ss" };

        /// <summary>Loads the plug-in class by name and calls it as the host does.</summary>
        public static void Run(string className, string[] pairs, TextWriter output)
        {
            // The class is found by its simple name among all types in the assembly that holds
            // WelteTra.HZWLBM. SingleOrDefault throws if two types share the name, and no match
            // gives the ArgumentException.
            Type type = typeof(WelteTra.HZWLBM).Assembly.GetTypes().SingleOrDefault(t => t.Name == className)
                ?? throw new ArgumentException("no plug-in class " + className);
            // Each pair splits at its first '=' only, so "Note=a=b" gives Note → "a=b" and a bare
            // "Flag" gives Flag → "". A name given twice makes ToDictionary throw.
            Dictionary<string, string> input = pairs.Select(p => p.Split('=', 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
            Context context = new Context();
            // UserId is taken out of the input so it sets the session and never becomes an entity,
            // row or filter field; a value that is not a whole number makes long.Parse throw.
            if (input.Remove("UserId", out string userId))
            {
                context.UserId = long.Parse(userId);
            }
            // The recorded calls are static and outlive a run, so both logs are reset here; the
            // output then shows only this run's calls.
            ServiceHelper.Calls.Clear();
            K3CloudApiClient.Reset();
            object plugIn = Activator.CreateInstance(type);
            try
            {
                // The first case whose type matches wins. A class that matches none of them is
                // created but not run, and the finally block still prints the logs.
                switch (plugIn)
                {
                    case AbstractOperationServicePlugIn operation:
                        RunOperation(operation, context, input, output);
                        break;
                    case IScheduleService task:
                        // A scheduled task gets only the session and a new Schedule; the other
                        // Name=Value pairs are not used.
                        task.Run(context, new Schedule());
                        output.WriteLine("task ended");
                        break;
                    case AbstractDynamicFormPlugIn form:
                        RunForm(form, context, input, output);
                        break;
                    case SysReportBaseService report:
                        RunReport(report, context, input, output);
                        break;
                }
            }
            finally
            {
                // Runs in finally so calls made before a plug-in throws are still printed; the
                // exception then goes on to the caller.
                ServiceHelper.Calls.ForEach(call => output.WriteLine("service: " + call));
                K3CloudApiClient.Calls.ForEach(call => output.WriteLine($"webapi: {call.Method} {call.FormId} {Compact(call.Data)}"));
            }
        }

        /// <summary>A date becomes a DateTime, True and False booleans, the rest text.</summary>
        private static object Value(string text)
        {
            // The exact text "True" or "False" gives a bool, but "true" stays a string. Numbers
            // also stay strings: "12" gives "12", not 12.
            if (DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                return date;
            }
            return text == "True" ? true : text == "False" ? false : (object)text;
        }

        private static void RunOperation(AbstractOperationServicePlugIn plugIn, Context context, Dictionary<string, string> input, TextWriter output)
        {
            // Each id in the comma list gives its own entity, and every other field is copied onto
            // each one. For example, Id=1,2 with Status=A gives two entities whose Status is "A".
            // With no Id there is a single entity whose Id is "". Ids stay strings and never go
            // through Value.
            string[] ids = input.Remove("Id", out string id) ? id.Split(',') : new[] { "" };
            DynamicObject[] entities = ids.Select(entityId =>
            {
                DynamicObject entity = new DynamicObject { ["Id"] = entityId };
                foreach (KeyValuePair<string, string> field in input)
                {
                    entity[field.Key] = Value(field.Value);
                }
                return entity;
            }).ToArray();
            plugIn.Context = context;
            plugIn.BusinessInfo = new BusinessInfo();
            // One empty OperateResult per entity, in the same order, so a plug-in can put a
            // message on the result at an entity's index.
            plugIn.OperationResult = new OperationResult { OperateResult = entities.Select(e => new OperateResult()).ToList() };
            try
            {
                // The three events run in the host's order: validators, end of transaction, after
                // transaction. If one throws, the later ones are skipped, but the finally block
                // still prints the messages written so far.
                plugIn.OnAddValidators(new AddValidatorsEventArgs(entities));
                plugIn.EndOperationTransaction(new EndOperationTransactionArgs(entities));
                plugIn.AfterExecuteOperationTransaction(new AfterExecuteOperationTransaction(entities));
                output.WriteLine("operation ended");
            }
            finally
            {
                // Results left without a message are not printed. An interaction question is
                // printed with the sponsor the plug-in set.
                plugIn.OperationResult.OperateResult.Where(r => !string.IsNullOrEmpty(r.Message))
                    .ToList().ForEach(r => output.WriteLine("message: " + r.Message));
                if (plugIn.OperationResult.InteractionContext != null)
                {
                    output.WriteLine($"interaction: {plugIn.OperationResult.InteractionContext.Message} (sponsor {plugIn.OperationResult.Sponsor})");
                }
            }
        }

        private static void RunForm(AbstractDynamicFormPlugIn plugIn, Context context, Dictionary<string, string> input, TextWriter output)
        {
            // BarItemKey is taken out so it does not become a row field; when it is not given, the
            // event gets a null key.
            input.Remove("BarItemKey", out string barItemKey);
            DynamicObject row = new DynamicObject();
            foreach (KeyValuePair<string, string> field in input)
            {
                // FKuaidiCompany is held as an object with a Code field rather than as text; the
                // output loop below unwraps it back to its Code.
                row[field.Key] = field.Key == "FKuaidiCompany" ? new DynamicObject { ["Code"] = field.Value } : Value(field.Value);
            }
            // The bill has one entry, FKuaidiEntity, holding one row. The model writes SetValue
            // into the first entry it finds, so whatever the plug-in writes to row 0 lands in this
            // row and is printed afterwards.
            DynamicObject bill = new DynamicObject { ["FKuaidiEntity"] = new DynamicObjectCollection { row } };
            plugIn.Context = context;
            plugIn.View = new DynamicFormView(new DynamicFormModel(bill));
            // With no fields given, no row is selected.
            plugIn.View.AddControl("FKuaidiEntity", input.Count > 0 ? new EntryGrid(0) : new EntryGrid());
            plugIn.BarItemClick(new BarItemClickEventArgs(barItemKey));
            foreach (string name in row.Names)
            {
                // Fields are printed in the order they were first set, so fields the plug-in added
                // come after the input fields.
                output.WriteLine($"row: {name}={(row[name] is DynamicObject o ? o["Code"] : row[name])}");
            }
        }

        private static void RunReport(SysReportBaseService report, Context context, Dictionary<string, string> input, TextWriter output)
        {
            RptParams filter = new RptParams();
            DynamicObject custom = filter.FilterParameter.CustomFilter;
            // What the host gives for a filter field left empty: no picked items, an id of 0.
            custom["F_PAEZ_DaQu"] = new DynamicObjectCollection();
            custom["F_PAEZ_SF"] = new DynamicObjectCollection();
            custom["F_PAEZ_XiaoShouYuan_Id"] = 0;
            custom["F_kd_sqjl_Id"] = 0;
            custom["F_kd_CheckBox"] = false;
            custom["F_kd_CheckBox1"] = false;
            foreach (KeyValuePair<string, string> field in input)
            {
                // Fields preset as collections take a comma list, and each item becomes an object
                // under the field name plus "_Id". For example, F_PAEZ_DaQu=3,,5 gives two items
                // with F_PAEZ_DaQu_Id "3" and "5", because empty entries are dropped. Any other
                // field replaces its default with Value's result, so an id given as "7" becomes
                // the string "7" instead of the int 0.
                if (custom[field.Key] is DynamicObjectCollection picked)
                {
                    picked.AddRange(field.Value.Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(item => new DynamicObject { [field.Key + "_Id"] = item }));
                }
                else
                {
                    custom[field.Key] = Value(field.Value);
                }
            }
            report.Context = context;
            // Initialize comes first, then the headers, then the SQL that fills the table.
            report.Initialize();
            ReportHeader header = report.GetReportHeaders(filter);
            output.WriteLine("headers: " + string.Join(" | ", header.Children.Select(h => h.Caption)));
            // A new name for each run keeps runs from sharing a table; the "N" format gives 32 hex
            // digits with no hyphens, which is a valid identifier after "tmp".
            string tableName = "tmp" + Guid.NewGuid().ToString("N");
            report.BuilderReportSqlAndTempTable(filter, tableName);
            List<SqlParam> table = new List<SqlParam> { new SqlParam("@table", KDDbType.String, tableName) };
            // to_regclass gives null when no such table exists, so a report that built no table
            // skips the rows and totals but still prints its titles. The "is true" test reads the
            // boxed bool that the query returns.
            if (DBUtils.ExecuteDataSet(context, "select to_regclass(@table) is not null", table).Tables[0].Rows[0][0] is true)
            {
                // Rows are read ordered by the report's identity field, so the printed order is
                // the same on every run. The table is dropped once it has been read.
                DataTable rows = DBUtils.ExecuteDataSet(context, $"select * from {tableName} order by {report.ReportProperty.IdentityFieldName}").Tables[0];
                DBUtils.Execute(context, $"drop table {tableName}");
                foreach (DataRow row in rows.Rows)
                {
                    output.WriteLine("row: " + string.Join("; ", rows.Columns.Cast<DataColumn>().Select(c => $"{c.ColumnName}={row[c]}")));
                }
                // Only summary fields that are columns of the result are totalled. Null cells are
                // skipped, and the others are summed as decimals, so a column whose cells are all
                // null totals 0.
                foreach (SummaryField field in report.GetSummaryColumnInfo(filter).Where(f => rows.Columns.Contains(f.FieldName)))
                {
                    decimal total = rows.Rows.Cast<DataRow>().Where(r => r[field.FieldName] != DBNull.Value).Sum(r => Convert.ToDecimal(r[field.FieldName]));
                    output.WriteLine($"total: {field.FieldName}={total}");
                }
            }
            foreach (KeyValuePair<string, string> title in report.GetReportTitles(filter).Titles)
            {
                output.WriteLine($"title: {title.Key}={title.Value}");
            }
        }

        /// <summary>
        /// Valid JSON is reprinted on one line, so { "a": 1 } gives {"a":1}; text that does not
        /// parse as JSON is printed as it is.
        /// </summary>
        private static string Compact(string data)
        {
            try
            {
                return JToken.Parse(data).ToString(Formatting.None);
            }
            catch (JsonException)
            {
                return data;
            }
        }
    }
}
