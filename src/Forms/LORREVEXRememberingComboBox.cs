/*
 * Keeps a most-recent-first history of entered texts in the combo box's Items and in the options'
 * RemeberedItems list, which Remember rebuilds together so they stay in the same order. Pressing
 * Enter records the current text and then raises EnterPressed. The context menu items wired in the
 * constructors import the history from a file, export it to a file, or clear it, one line per
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LORREVEX.Options;

namespace LORREVEX.Forms
{
    public partial class LORREVEXRememberingComboBox : Framework.Controls.LORREVEXComboBox
    {
        #region Fields

        /// <summary>
        /// Default history store for the parameterless constructor; SetOptions replaces it.
        /// </summary>
        LORREVEXRememberingComboBoxOptions options = new LORREVEXRememberingComboBoxOptions();

        #endregion Fields

        #region Constructors

        public LORREVEXRememberingComboBox()
        {
            this.InitializeComponent();
            this.importToolStripMenuItem1.Click += this.ImportToolStripMenuItem1_Click;
            this.exportToolStripMenuItem1.Click += this.ExportToolStripMenuItem1_Click;
            this.clearHistoryToolStripMenuItem.Click += this.ClearHistoryToolStripMenuItem_Click;
        }

        public LORREVEXRememberingComboBox(LORREVEXRememberingComboBoxOptions options)
        {
            this.InitializeComponent();
            // Runs after InitializeComponent so the saved entries are added to an already built
            // control.
            SetOptions(options);
            this.importToolStripMenuItem1.Click += this.ImportToolStripMenuItem1_Click;
            this.exportToolStripMenuItem1.Click += this.ExportToolStripMenuItem1_Click;
            this.clearHistoryToolStripMenuItem.Click += this.ClearHistoryToolStripMenuItem_Click;
        }

        #endregion Constructors

        #region Methods

        public void Export(string path = null)
        {
            DialogResult result;
            // With no path the save dialog is shown; if it is cancelled, path stays empty and
            // nothing is written.
            if (string.IsNullOrEmpty(path))
            {
                result = this.saveFileDialog.ShowDialog(this);
                if (result == DialogResult.OK)
                {
                    path = this.saveFileDialog.FileName;
                }
            }

            if (string.IsNullOrEmpty(path))
                return;

            System.IO.StreamWriter sw = new System.IO.StreamWriter(path);
            // Writes entries newest first, the same order Import expects, so an export followed by
            // an import keeps the order.
            foreach (string entry in this.options.RemeberedItems)
            {
                sw.WriteLine(entry);
            }
            sw.Close();
        }

        public void Forget()
        {
            this.Items.Clear();
            // A new list is assigned, so the options end up with an empty history.
            this.options.RemeberedItems = new List<string>();
        }

        public delegate void EnterPressedEventHandler(object sender, EventArgs e);

        public event EnterPressedEventHandler EnterPressed;

        public void Import(string path = null)
        {
            DialogResult result;
            if (string.IsNullOrEmpty(path))
            {
                result = this.openFileDialog.ShowDialog(this);
                if (result == DialogResult.OK)
                {
                    path = this.openFileDialog.FileName;
                }
            }

            if (string.IsNullOrEmpty(path))
                return;

            System.IO.StreamReader sw = new System.IO.StreamReader(path);
            List<string> lines = new List<string>();
            string text;
            while ((text = sw.ReadLine()) != null)
            {
                lines.Add(text);
            }
            sw.Close();
            // Lines are remembered in reverse because each Remember puts its entry on top; for a
            // file a, b, c, remembering c, then b, then a leaves a, b, c at the top.
            lines.Reverse();
            foreach (string line in lines)
            {
                this.Remember(line);
            }
        }

        public void Remember(string input = null)
        {
            string text = this.Text;
            if (input != null)
                text = input;
            // Empty text is never stored, whether it comes from input or from the control's Text,
            // so blank lines in an imported file are skipped.
            if (string.IsNullOrEmpty(text) && string.IsNullOrEmpty(input))
            {
                return;
            }

            if (this.Items.Count > 0 && this.Items.Contains(text))
            {
                // Removing an existing copy first moves a repeated entry to the top instead of
                // listing it twice.
                this.options.RemeberedItems.Remove(text);
            }
            this.Items.Clear();
            this.Items.Add(text);
            this.Items.AddRange(this.options.RemeberedItems.ToArray());

            // The list is rebuilt from Items so the two keep the same entries in the same order.
            this.options.RemeberedItems = new List<string>();
            foreach (object entry in this.Items)
            {
                this.options.RemeberedItems.Add((string)entry);
            }
        }

        public void SetOptions(LORREVEXRememberingComboBoxOptions options)
        {
            this.options = options;
            // Items is not cleared here, so the saved entries are added after whatever it already
            // holds.
            this.Items.AddRange(options.RemeberedItems.ToArray());
        }

        void ClearHistoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Errors are swallowed, so a failed clear gives no message.
                this.Forget();
            }
            catch
            {
            }
        }

        void ExportToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            try
            {
                this.Export(null);
            }
            catch (Exception ex)
            {
                // Only export reports its errors; import and clear fail silently.
                MessageBox.Show(this, ex.Message, "Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        void ImportToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            try
            {
                this.Import(null);
            }
            catch
            {
            }
        }

        void LORREVEXRememberingTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode != Keys.Enter)
                    return;

                // The text is recorded before EnterPressed is raised, so handlers already see it
                // at the top of the list.
                this.Remember(null);
                if (this.EnterPressed != null)
                    this.EnterPressed(this, new EventArgs());
            }
            catch (Exception)
            {
            }
        }

        #endregion Methods
    }
}
