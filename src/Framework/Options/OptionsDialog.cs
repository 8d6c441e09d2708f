using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;

namespace LORREVEX.Framework.Options
{
    /// <summary>
    /// Options dialog. It edits a copy of the setup given to the constructor: OK returns
    /// DialogResult.OK and Apply DialogResult.Retry, both with the edited setup in Setup; Cancel
    /// leaves the setup unchanged. Derived dialogs add their pages in InitializeDialog.
    /// </summary>
    public class OptionsDialog : Form
    {
        /// <summary>
        /// Bounds and selected page of the last dialog, reused by the next one in this session.
        /// </summary>
        private static OptionsDialogLayout lastLayout;

        private readonly MainForm mainForm;
        private readonly OptionsBaseControl optionsBaseControl;
        private readonly List<OptionsControl> optionsControls = new List<OptionsControl>();

        public OptionsDialog(MainForm mainForm, string setup)
        {
            this.mainForm = mainForm;
            Setup = setup;

            Text = "Options";
            ClientSize = new Size(775, 548);
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(3) };
            var applyButton = new Button { Text = "Apply" };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var okButton = new Button { Text = "OK" };
            okButton.Click += (sender, e) => Accept(DialogResult.OK);
            applyButton.Click += (sender, e) => Accept(DialogResult.Retry);
            buttonPanel.Controls.AddRange(new Control[] { applyButton, cancelButton, okButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;

            optionsBaseControl = new OptionsBaseControl { Dock = DockStyle.Fill };
            Controls.Add(optionsBaseControl);
            Controls.Add(buttonPanel);
        }

        /// <summary>
        /// The setup XML; after OK or Apply it holds the edited options.
        /// </summary>
        public string Setup { get; private set; }

        /// <summary>
        /// The options being edited (valid from ShowOptionsDialog on).
        /// </summary>
        public OptionsData OptionsData { get; private set; }

        public DialogResult ShowOptionsDialog(Type optionsType)
        {
            OptionsData = (OptionsData)OptionsBase.LoadFromString(Setup, optionsType);
            AddOptionsControl(new GeneralOptionsControl());
            InitializeDialog();
            optionsBaseControl.TreeView.ExpandAll();
            OptionsBaseControl.TreeViewLayout treeLayout = new OptionsBaseControl.TreeViewLayout { Width = 180 };
            if (lastLayout != null)
            {
                StartPosition = FormStartPosition.Manual;
                Location = lastLayout.Location;
                Size = lastLayout.Size;
                treeLayout = lastLayout.TreeViewLayout;
            }
            optionsBaseControl.TreeLayout = treeLayout;

            DialogResult result = ShowDialog(mainForm);
            lastLayout = new OptionsDialogLayout { Location = Location, Size = Size, TreeViewLayout = optionsBaseControl.TreeLayout };
            return result;
        }

        /// <summary>
        /// Adds the program's own pages; called by ShowOptionsDialog after the General page.
        /// </summary>
        public virtual void InitializeDialog()
        {
        }

        public void AddOptionsControl(OptionsControl optionsControl)
        {
            optionsControl.Attach(OptionsData);
            optionsBaseControl.AddPage(optionsControl);
            optionsControl.LoadOptions();
            optionsControls.Add(optionsControl);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Pages that are not shown at the moment are not children of the dialog.
                foreach (OptionsControl optionsControl in optionsControls)
                {
                    optionsControl.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void Accept(DialogResult result)
        {
            foreach (OptionsControl optionsControl in optionsControls)
            {
                optionsControl.SaveOptions();
            }
            GeneralOptions general = OptionsData.GeneralOptions;
            if (general.EncryptSetup && (general.Password == string.Empty || general.Password != general.RepeatedPassword))
            {
                MessageBox.Show(this, "The password is empty or the two entries differ.", "Password configuration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Setup = OptionsData.SaveToString();
            DialogResult = result;
        }
    }
}
