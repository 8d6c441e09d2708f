using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Shows the data a script registers for reports (MainForm.RegisterUserData) as tables; the
    /// reporting engine itself is not part of this program. Every registered data set table or
    /// list becomes one table that the selection box offers.
    /// </summary>
    public class ReportView : Card
    {
        private readonly ComboBox tableSelection = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };

        /// <summary>
        /// The default name gets the view's index, so that several views have distinct names.
        /// </summary>
        public ReportView(Logger.Logger logger, ReportViewOptions reportViewOptions, List<LORREVEXForm> forms, int index, MainForm mainForm)
            : base(logger, null, "Report view " + index, reportViewOptions)
        {
            reportViewOptions.DefaultName = "ReportView" + index;
            Controls.Add(grid);
            Controls.Add(tableSelection);
            tableSelection.SelectedIndexChanged += (sender, e) => grid.DataSource = tableSelection.SelectedItem;
        }

        public void RegisterUserData(DataSet dataSet)
        {
            foreach (DataTable table in dataSet.Tables)
            {
                AddTable(table);
            }
        }

        /// <summary>
        /// One row per item: its public properties as columns, or the item itself for plain values.
        /// </summary>
        public void RegisterUserData(IEnumerable enumerable)
        {
            var table = new DataTable("Data " + (tableSelection.Items.Count + 1));
            PropertyInfo[] properties = null;
            foreach (object item in enumerable)
            {
                if (properties == null)
                {
                    properties = item == null || item is string || item.GetType().IsPrimitive ? new PropertyInfo[0] : item.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).ToArray();
                    foreach (string column in properties.Length == 0 ? new[] { "Value" } : properties.Select(p => p.Name))
                    {
                        table.Columns.Add(column);
                    }
                }
                table.Rows.Add(properties.Length == 0 ? new object[] { Convert.ToString(item) } : properties.Select(p => (object)Convert.ToString(p.GetValue(item, null))).ToArray());
            }
            AddTable(table);
        }

        public void ClearUserData()
        {
            grid.DataSource = null;
            tableSelection.Items.Clear();
        }

        private void AddTable(DataTable table)
        {
            tableSelection.Items.Add(table);
            if (tableSelection.SelectedIndex < 0)
            {
                tableSelection.SelectedIndex = 0;
            }
        }
    }
}
