/*
 * Builds a filterable picker over the names that the main form reports as valid. The list is
 * rebuilt from mainForm each time the form becomes visible and on each keystroke in the filter
 * box, so it shows the names of that moment. The picked name leaves through SelectedName, which
 * stays empty when the form is cancelled or closed without a pick.
 */
using System;
using System.Windows.Forms;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Lists the valid virtual interface names of the main form and its cards ("Card.Name" or
    /// "Name") with their access types, filtered by the text typed above the list. Double-click or
    /// OK picks a name: SelectedName holds it, it is copied to the clipboard and the form closes
    /// with DialogResult.OK.
    /// </summary>
    public class VirtualInterfaceSelectorForm : Form
    {
        private readonly MainForm mainForm;
        private readonly TextBox filterTextBox = new TextBox { Dock = DockStyle.Top };
        private readonly ListView listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };

        public VirtualInterfaceSelectorForm(MainForm mainForm)
        {
            this.mainForm = mainForm;
            Text = "Virtual interface names";
            Size = new System.Drawing.Size(500, 500);
            StartPosition = FormStartPosition.CenterParent;
            // Starting empty means a caller that reads SelectedName after Cancel gets an empty
            // string, not null.
            SelectedName = string.Empty;
            listView.Columns.Add("Name", 300);
            listView.Columns.Add("Type", 160);
            // Double-click and OK both go to PickName, which does nothing without a selected row,
            // so OK with no row selected leaves the form open.
            listView.DoubleClick += (sender, e) => PickName();
            filterTextBox.TextChanged += (sender, e) => FillList();
            var okButton = new Button { Text = "OK", Dock = DockStyle.Bottom };
            okButton.Click += (sender, e) => PickName();
            // Cancel needs no click handler: its DialogResult closes a modal form, and
            // CancelButton maps Escape to it.
            var cancelButton = new Button { Text = "Cancel", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            CancelButton = cancelButton;
            // The Fill list is added first so that it is docked last and takes the space left
            // after the filter box and the bottom buttons are docked.
            Controls.Add(listView);
            Controls.Add(filterTextBox);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
        }

        public string SelectedName { get; private set; }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                FillList();
            }
        }

        private void FillList()
        {
            listView.BeginUpdate();
            listView.Items.Clear();
            foreach (ValidVirtualInterfaceName validName in mainForm.GetAllValidVirtualInterfaceNames(true))
            {
                // Card "Axis1" with name "Speed" gives "Axis1.Speed"; an empty card gives just
                // "Speed".
                string name = !string.IsNullOrEmpty(validName.Card) ? validName.Card + "." + validName.Name : validName.Name;
                // An empty filter matches every name, because IndexOf of "" returns 0; case is
                // ignored, so "speed" matches "Axis1.Speed".
                if (name.IndexOf(filterTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    listView.Items.Add(new ListViewItem(new[] { name, validName.InterfaceType.ToString() }));
                }
            }
            listView.EndUpdate();
        }

        private void PickName()
        {
            if (listView.SelectedItems.Count > 0)
            {
                // The item's Text is its first column, which is the full name built in FillList.
                SelectedName = listView.SelectedItems[0].Text;
                Clipboard.SetText(SelectedName);
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }
}
