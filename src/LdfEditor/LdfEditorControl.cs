using System;
using System.Drawing;
using System.Windows.Forms;
using LINLdfParser;

namespace LdfEditor
{
    /// <summary>
    /// Editor of an LDF text: the editable text, beside it the tree of the parsed file
    /// (LINLdf.FillTreeView) and below it the parser's warnings. Half a second after the last
    /// edit the text is parsed again; a parse error then shows in the warnings and the tree keeps
    /// the last parsed state.
    /// </summary>
    public class LdfEditorControl : UserControl
    {
        private readonly TextBox textBox = new TextBox
        {
            Dock = DockStyle.Fill, Multiline = true, AcceptsTab = true, WordWrap = false,
            ScrollBars = ScrollBars.Both, Font = new Font(FontFamily.GenericMonospace, 9)
        };
        private readonly TreeView treeView = new TreeView { Dock = DockStyle.Fill };
        private readonly ListBox warningsListBox = new ListBox { Dock = DockStyle.Bottom, Height = 80 };
        private readonly Timer parseTimer = new Timer { Interval = 500 };
        private string name = string.Empty;
        private bool setting;

        public LdfEditorControl()
        {
            var splitContainer = new SplitContainer { Size = new Size(960, 467), SplitterDistance = 250, FixedPanel = FixedPanel.Panel1, Dock = DockStyle.Fill };
            splitContainer.Panel1.Controls.Add(treeView);
            splitContainer.Panel2.Controls.Add(textBox);
            splitContainer.Panel2.Controls.Add(warningsListBox);
            Controls.Add(splitContainer);
            textBox.TextChanged += TextBox_TextChanged;
            parseTimer.Tick += ParseTimer_Tick;
        }

        /// <summary>
        /// Raised when the user edits the text.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Shows content under the given name and returns the parser's warnings. Content that
        /// does not parse throws, and the editor keeps what it showed.
        /// </summary>
        public string[] SetLdfContent(string content, string name)
        {
            var ldf = new LINLdf(content);
            this.name = name;
            setting = true;
            textBox.Text = content.Replace("\r\n", "\n").Replace("\n", "\r\n");
            setting = false;
            parseTimer.Stop();
            return ShowLdf(ldf);
        }

        public string GetLdfContent()
        {
            return textBox.Text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                parseTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        private string[] ShowLdf(LINLdf ldf)
        {
            string[] warnings = ldf.GetWarnings();
            treeView.BeginUpdate();
            treeView.Nodes.Clear();
            ldf.FillTreeView(treeView, name);
            treeView.Nodes[0].Expand();
            treeView.EndUpdate();
            warningsListBox.Items.Clear();
            warningsListBox.Items.AddRange(warnings);
            return warnings;
        }

        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            if (setting)
            {
                return;
            }
            parseTimer.Stop();
            parseTimer.Start();
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ParseTimer_Tick(object sender, EventArgs e)
        {
            parseTimer.Stop();
            try
            {
                ShowLdf(new LINLdf(textBox.Text));
            }
            catch (Exception ex)
            {
                warningsListBox.Items.Clear();
                warningsListBox.Items.Add("Error: " + ex.Message);
            }
        }
    }
}
