using System;
using System.Linq;
using System.Windows.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Shows the global variables (name, type, value) and lets the user set and delete them.
    /// Vector values are written as numbers or texts separated by ';'.
    /// </summary>
    public class GlobalVariables : DockForm
    {
        private readonly Logger.Logger logger;
        private readonly GlobalVariableList globalVariableList;
        private readonly ListView listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private readonly TextBox nameTextBox = new TextBox { Width = 120 };
        private readonly ComboBox typeComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
        private readonly TextBox valueTextBox = new TextBox { Width = 200 };

        public GlobalVariables(Logger.Logger logger, Trace trace, GlobalVariablesOptions globalVariablesOptions, GlobalVariableList globalVariableList)
        {
            this.logger = logger;
            this.globalVariableList = globalVariableList;
            Text = "Global variables";
            TabText = Text;
            listView.Columns.Add("Name", 150);
            listView.Columns.Add("Type", 90);
            listView.Columns.Add("Value", 400);
            listView.SelectedIndexChanged += OnSelectedIndexChanged;
            typeComboBox.Items.AddRange(new object[] { GlobalVariableType.Real, GlobalVariableType.String, GlobalVariableType.Vector, GlobalVariableType.StringVector });
            typeComboBox.SelectedIndex = 0;
            var setButton = new Button { Text = "Set" };
            setButton.Click += OnSetClick;
            var deleteButton = new Button { Text = "Delete" };
            deleteButton.Click += OnDeleteClick;
            var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            panel.Controls.AddRange(new Control[] { nameTextBox, typeComboBox, valueTextBox, setButton, deleteButton });
            Controls.Add(listView);
            Controls.Add(panel);
            globalVariableList.GlobalVariableChanged += OnGlobalVariableChanged;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                FillList();
            }
        }

        protected override void Dispose(bool disposing)
        {
            globalVariableList.GlobalVariableChanged -= OnGlobalVariableChanged;
            base.Dispose(disposing);
        }

        private void OnGlobalVariableChanged(object sender, GlobalVariableChangedEventArgs e)
        {
            if (!IsHandleCreated)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(FillList));
            }
            else
            {
                FillList();
            }
        }

        private void FillList()
        {
            listView.BeginUpdate();
            listView.Items.Clear();
            foreach (string name in globalVariableList.Names)
            {
                globalVariableList.GetGlobalVariable(name, out object value);
                string text = value is Array array ? string.Join("; ", array.Cast<object>()) : Convert.ToString(value);
                listView.Items.Add(new ListViewItem(new[] { name, globalVariableList.GetGlobalVariableType(name).ToString(), text }));
            }
            listView.EndUpdate();
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView.SelectedItems.Count > 0)
            {
                ListViewItem item = listView.SelectedItems[0];
                nameTextBox.Text = item.Text;
                typeComboBox.SelectedItem = Enum.Parse(typeof(GlobalVariableType), item.SubItems[1].Text);
                valueTextBox.Text = item.SubItems[2].Text;
            }
        }

        private void OnSetClick(object sender, EventArgs e)
        {
            string name = nameTextBox.Text.Trim();
            string[] parts = valueTextBox.Text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                if (name == string.Empty)
                {
                    throw new FormatException("A global variable needs a name.");
                }
                switch ((GlobalVariableType)typeComboBox.SelectedItem)
                {
                    case GlobalVariableType.Real:
                        globalVariableList.SetGlobalVariable(name, double.Parse(valueTextBox.Text));
                        break;
                    case GlobalVariableType.String:
                        globalVariableList.SetGlobalVariable(name, valueTextBox.Text);
                        break;
                    case GlobalVariableType.Vector:
                        globalVariableList.SetGlobalVariable(name, Array.ConvertAll(parts, part => double.Parse(part)));
                        break;
                    default:
                        globalVariableList.SetGlobalVariable(name, Array.ConvertAll(parts, part => part.Trim()));
                        break;
                }
            }
            catch (FormatException ex)
            {
                logger.Log(Text, LogLevel.Warning, ex);
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void OnDeleteClick(object sender, EventArgs e)
        {
            if (listView.SelectedItems.Count > 0)
            {
                globalVariableList.DeleteGlobalVariable(listView.SelectedItems[0].Text);
            }
        }
    }
}
