// Stand-in for the ERP host's API: report services, their headers, totals, titles and filter.
using System.Collections.Generic;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Enums
{
    public static class BOSEnums
    {
        public enum Enu_SummaryType
        {
            SUM
        }
    }
}

namespace Kingdee.BOS.Core.Report
{
    public enum ReportType
    {
        REPORTTYPE_NORMAL = 0,
        REPORT_NORMAL = REPORTTYPE_NORMAL
    }

    public enum SqlStorageType
    {
        Sqlvarchar,
        Varchar = Sqlvarchar,
        SqlDecimal,
        Decimal = SqlDecimal
    }

    public class ReportProperty
    {
        public string IdentityFieldName { get; set; }
        public ReportType ReportType { get; set; }
        public bool IsGroupSummary { get; set; }
        public LocaleValue ReportName { get; set; }
    }

    public class ReportHeader
    {
        public string FieldName { get; private set; }
        public LocaleValue Caption { get; private set; }
        public List<ReportHeader> Children { get; } = new List<ReportHeader>();

        /// <summary>
        /// This stub drops columnType and visible and keeps only the field name and caption, while
        /// the host's ReportHeader also keeps each child column's type and visibility.
        /// </summary>
        public ReportHeader AddChild(string fieldName, LocaleValue caption, SqlStorageType columnType, bool visible = true)
        {
            ReportHeader child = new ReportHeader { FieldName = fieldName, Caption = caption };
            Children.Add(child);
            return child;
        }
    }

    public class SummaryField
    {
        /// <summary>The host totals the field; SUM is the only summary type.</summary>
        public SummaryField(string fieldName, BOSEnums.Enu_SummaryType summaryType) => FieldName = fieldName;

        public string FieldName { get; }
    }

    public class ReportTitles
    {
        public List<KeyValuePair<string, string>> Titles { get; } = new List<KeyValuePair<string, string>>();

        public void AddTitle(string key, string value) => Titles.Add(new KeyValuePair<string, string>(key, value));
    }

    public class DecimalControlField
    {
        public string ByDecimalControlFieldName { get; set; }
        public string DecimalControlFieldName { get; set; }
    }

    public class FilterParameter
    {
        public DynamicObject CustomFilter { get; set; } = new DynamicObject();
    }

    public interface IRptParams
    {
        FilterParameter FilterParameter { get; }
    }

    public class RptParams : IRptParams
    {
        public FilterParameter FilterParameter { get; } = new FilterParameter();
    }
}

namespace Kingdee.BOS.Contracts.Report
{
    /// <summary>
    /// A report service. KSQL_SEQ is the select item that numbers the rows in the order of the
    /// sort column put in for {0}, as the identity column FIDENTITYID.
    /// </summary>
    public abstract class SysReportBaseService
    {
        public Context Context { get; set; }
        public ReportProperty ReportProperty { get; } = new ReportProperty();
        public string KSQL_SEQ { get; set; } = "ROW_NUMBER() OVER(ORDER BY {0}) FIDENTITYID";

        public virtual void Initialize()
        {
        }

        public virtual ReportHeader GetReportHeaders(IRptParams filter) => new ReportHeader();

        public virtual List<SummaryField> GetSummaryColumnInfo(IRptParams filter) => new List<SummaryField>();

        public virtual void BuilderReportSqlAndTempTable(IRptParams filter, string tableName)
        {
        }

        public virtual ReportTitles GetReportTitles(IRptParams filter) => new ReportTitles();
    }
}
