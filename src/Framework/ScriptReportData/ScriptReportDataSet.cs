using System.Data;

namespace LORREVEX.Framework.ScriptReportData
{
    /// <summary>
    /// Data set of a script report.
    /// </summary>
    public class ScriptReportDataSet : DataSet
    {
        /// <summary>
        /// The table a script report is made of.
        /// </summary>
        public class ScriptReportDataTable : DataTable
        {
        }
    }
}
