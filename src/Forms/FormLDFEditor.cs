/*
 * Wraps an LDF editor control in a window with menu commands to start a new file, open, save, save
 * as and close. The form keeps the current file path and a dirty flag: edits in the control set
 * the flag and add an asterisk to the title, while new, open and save clear it and show the path.
 * Closing is turned into hiding unless CanClose is set, after asking whether to save unsaved
 * edits, so the same instance and its state survive. Every handler catches exceptions and logs
 * them with their stack trace, and file operations also report them in a message box.
 */
using LdfEditor;
using LORREVEX;
using LORREVEX.Framework.Logger;
using LORREVEX.Framework.Options;
using LORREVEX.Options;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LORREVEX.Forms
{
    public class FormLDFEditor : Form
    {
        /// <summary>
        /// Dirty flag. It is set by the editor control's ValueChanged, cleared after new, a
        /// successful open or a completed save, and read only when the window is closing.
        /// </summary>
        private bool valueChanged = false;

        /// <summary>
        /// Konstruktor des Formulars
        /// </summary>
        /// <param name="logger">Logger der Applikation</param>
        /// <param name="ldfEditorOptions">Optionen für den LDFEditor</param>
        public FormLDFEditor(Logger logger, LDFEditorOptions ldfEditorOptions)
        {
            Logger = logger;

            InitializeComponent();
            // Subscribed after InitializeComponent because the control is created there.
            ldfEditorControl.ValueChanged += LDFEditorValueChanged;
        }

        /// <summary>
        /// Legt fest ob das Fenster geschlossen werden kann
        /// </summary>
        public bool CanClose { get; set; } = false;

        /// <summary>
        /// Logger  der Applikation.
        /// </summary>
        public Logger Logger { get; }

        /// <summary>
        /// EVENT: Close-Menüpunkt wird angeklickt
        /// </summary>
        /// <param name="sender">SENDER: ?</param>
        /// <param name="e">EVENTARGS: ?</param>
        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Close raises FormClosing, which cancels the close and hides the window unless
                // CanClose is true.
                Close();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        /// <summary>
        /// EVENT: Fenster wird geschlossen
        /// </summary>
        /// <param name="sender">SENDER: ?</param>
        /// <param name="e">EVENTARGS: ?</param>
        private void formLDFEditor_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (!CanClose)
                {
                    // Cancelling keeps the form alive, so the editor content and path are still
                    // there when it is shown again. With CanClose true the close proceeds without
                    // a save prompt.
                    e.Cancel = true;

                    if (valueChanged)
                    {
                        // Yes saves and then hides, No hides without saving, and Cancel matches no
                        // case and leaves the window open. If save throws, Hide is skipped and the
                        // catch below logs the error.
                        DialogResult discardOrSAve = MessageBox.Show("Do you want to save changes?", "LDF editor closing", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                        switch (discardOrSAve)
                        {
                            case DialogResult.Yes:
                                save();
                                Hide();
                                break;
                            case DialogResult.No:
                                Hide();
                                break;
                        }
                    }
                    else { Hide(); }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        /// <summary>
        /// EVENT: New-Menüpunkt wird angeklickt
        /// </summary>
        /// <param name="sender">SENDER: ?</param>
        /// <param name="e">EVENTARGS: ?</param>
        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Clearing the path makes the next Save go through the Save-as dialog.
                path = "";

                ldfEditorControl.SetLdfContent("", "New");

                Text = "LDF editor";

                valueChanged = false;
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        /// <summary>
        /// EVENT: Open-Menüpunkt wird angeklickt
        /// </summary>
        /// <param name="sender">SENDER: ?</param>
        /// <param name="e">EVENTARGS: ?</param>
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                DialogResult newPath = openFileDialog.ShowDialog(this);

                // A cancelled dialog returns without touching the current content or path.
                if (newPath != DialogResult.OK) { return; }

                string filename = openFileDialog.FileName;

                // The thrown exception is caught below and shown in the error message box like any
                // other open error.
                if (!File.Exists(filename)) { throw new Exception("Could not open file " + filename); }

                string ldfContent = File.ReadAllText(filename);
                // The path is taken over only after SetLdfContent returns, so a file that throws
                // while loading leaves the previous path and title in place.
                string[] warnings = ldfEditorControl.SetLdfContent(ldfContent, filename);

                path = filename;

                if (warnings.Length > 0)
                {
                    // Every warning is logged, from last to first, but the message box shows only
                    // the first one.
                    for (int curWarning = warnings.Length - 1; curWarning >= 0; curWarning--)
                    {
                        string warning = warnings[curWarning];
                        Logger.Log(GetType().ToString(), LogLevel.CriticalWarning, warning);
                    }

                    // The format uses {0} twice, so the newline appears twice and leaves a blank
                    // line before the warning text.
                    MessageBox.Show(String.Format("Warning in LDF - file:{0}{0}{1}", Environment.NewLine, warnings[0]), "Warning in LDF file", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                Text = String.Format("LDF editor ({0})", path);
                valueChanged = false;
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
                MessageBox.Show(String.Format("Error in LDF - file:{0}{0}{1}", Environment.NewLine, ex.Message), "Error in LDF file", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Speichert den Inhalt des LDF-Editors in einem neuen Pfad
        /// </summary>
        private void saveAs()
        {
            // Returns silently when the dialog is cancelled, so callers such as save cannot tell
            // whether anything was written.
            DialogResult newPath = saveFileDialog.ShowDialog(this);

            if (newPath != DialogResult.OK) { return; }

            // The path is stored before writing. If WriteAllText throws, path already names the
            // new file while the title and dirty flag stay as they were.
            path = saveFileDialog.FileName;

            string ldfContent = ldfEditorControl.GetLdfContent();
            File.WriteAllText(path, ldfContent);

            Text = String.Format("LDF editor ({0})", path);
            valueChanged = false;
        }

        /// <summary>
        /// EVENT: Save-As-Menüpunkt wird angeklickt
        /// </summary>
        /// <param name="sender">SENDER: ?</param>
        /// <param name="e">EVENTARGS: ?</param>
        private void saveAsUnterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                saveAs();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
                MessageBox.Show(String.Format("Error saving LDF - file:{0}{0}{1}", Environment.NewLine, ex.Message), "Error saving LDF file", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// EVENT: Save-Menüpunkt wird angeklickt
        /// </summary>
        /// <param name="sender">SENDER: ?</param>
        /// <param name="e">EVENTARGS: ?</param>
        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                save();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
                MessageBox.Show(String.Format("Error saving LDF - file:{0}{0}{1}", Environment.NewLine, ex.Message), "Error saving LDF file", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Speichert den Inhalt des LDF-Editors im aktuell gültigen Pfad
        /// </summary>
        /// <exception cref="Exception">Fehler beim speichern des LDF's</exception>
        private void save()
        {
            // Without a known path this falls through to the Save-as dialog, which may be
            // cancelled.
            if (string.IsNullOrEmpty(path)) { saveAs(); }
            else
            {
                string ldfContent = ldfEditorControl.GetLdfContent();
                // Replaces the whole file with the control's current text.
                File.WriteAllText(path, ldfContent);

                Text = String.Format("LDF editor ({0})", path);
                valueChanged = false;
            }
        }

        /// <summary>
        /// EVENT: Wert des LDF-Editors geändert
        /// </summary>
        /// <param name="sender">SENDER: ?</param>
        /// <param name="e">EVENTARGS: ?</param>
        private void LDFEditorValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Marks the title with an asterisk while edits are unsaved. The next save or open
                // rewrites the title without it.
                if (path != "") { Text = String.Format("LDF editor ({0} *)", path); }
                else { Text = "LDF editor (*)"; }
                valueChanged = true;
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        /// <summary>
        /// Gibt die Ressourcen des Formulars frei
        /// </summary>
        /// <param name="disposing">DISPOSING: ?</param>
        protected override void Dispose(bool disposing)
        {
            // The component container is disposed only on an explicit Dispose and only if it
            // exists.
            if (disposing && (components != null)) { components.Dispose(); }
            base.Dispose(disposing);
        }

        #region Designer class

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLDFEditor));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.dateiToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ladenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.speichernToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.speichernUnterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.ldfEditorControl = new LdfEditor.LdfEditorControl();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.dateiToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(960, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // dateiToolStripMenuItem
            // 
            this.dateiToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.ladenToolStripMenuItem,
            this.speichernToolStripMenuItem,
            this.speichernUnterToolStripMenuItem,
            this.toolStripSeparator1,
            this.closeToolStripMenuItem});
            this.dateiToolStripMenuItem.Name = "dateiToolStripMenuItem";
            this.dateiToolStripMenuItem.Size = new System.Drawing.Size(50, 20);
            this.dateiToolStripMenuItem.Text = "Editor";
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.newToolStripMenuItem.Text = "New";
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            // 
            // ladenToolStripMenuItem
            // 
            this.ladenToolStripMenuItem.Name = "ladenToolStripMenuItem";
            this.ladenToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.ladenToolStripMenuItem.Text = "Open";
            this.ladenToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // speichernToolStripMenuItem
            // 
            this.speichernToolStripMenuItem.Name = "speichernToolStripMenuItem";
            this.speichernToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.speichernToolStripMenuItem.Text = "Save";
            this.speichernToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // speichernUnterToolStripMenuItem
            // 
            this.speichernUnterToolStripMenuItem.Name = "speichernUnterToolStripMenuItem";
            this.speichernUnterToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.speichernUnterToolStripMenuItem.Text = "Save as...";
            this.speichernUnterToolStripMenuItem.Click += new System.EventHandler(this.saveAsUnterToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(149, 6);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.closeToolStripMenuItem.Text = "Close";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.FileName = "openFileDialog";
            this.openFileDialog.Filter = "(*.ldf)|*.ldf";
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.Filter = "(*.ldf)|*.ldf";
            // 
            // ldfEditorControl
            // 
            this.ldfEditorControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ldfEditorControl.Location = new System.Drawing.Point(0, 24);
            this.ldfEditorControl.Name = "ldfEditorControl";
            this.ldfEditorControl.Size = new System.Drawing.Size(960, 467);
            this.ldfEditorControl.TabIndex = 0;
            // 
            // FormLDFEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(960, 491);
            this.Controls.Add(this.ldfEditorControl);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "FormLDFEditor";
            this.Text = "LDF editor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.formLDFEditor_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private MenuStrip menuStrip1;
        private ToolStripMenuItem dateiToolStripMenuItem;
        private ToolStripMenuItem speichernToolStripMenuItem;
        private ToolStripMenuItem speichernUnterToolStripMenuItem;
        private ToolStripMenuItem ladenToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem closeToolStripMenuItem;
        private OpenFileDialog openFileDialog;
        private SaveFileDialog saveFileDialog;
        private ToolStripMenuItem newToolStripMenuItem;
        private LdfEditorControl ldfEditorControl;
        /// <summary>
        /// Empty while no file is associated. Open and save as set it, new clears it, and save
        /// falls back to saveAs while it is empty.
        /// </summary>
        private string path = "";
    }
}
