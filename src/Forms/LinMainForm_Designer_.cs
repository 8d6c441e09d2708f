/*
 * Declares the menu strip, its Windows and LDF items, and the file dialog that the main form file
 * fills and merges, then lays them out in InitializeComponent. The LDFEditor item is wired to its
 * click handler here. The Load file item gets its per-module children and their click handler at
 * runtime, and the dialog lists only .ldf files.
 */
using System;
using System.Windows.Forms;

namespace LORREVEX.Forms
{
    public partial class LinMainForm
    {
        /// <summary>
        /// Specifies the LDF-Editor menu item.
        /// </summary>
        private ToolStripMenuItem lDFEditorToolStripMenuItem;
        
        /// <summary>
        /// Specifies the LDF menu.
        /// </summary>
        private ToolStripMenuItem lDFToolStripMenuItem;
        /// <summary>
        /// Specifies the openToolStrip menu item.
        /// </summary>
        private ToolStripMenuItem openToolStripMenuItem;
        /// <summary>
        /// Specifies the openFileDialog.
        /// </summary>
        private OpenFileDialog openFileDialog;
        /// <summary>
        /// Specifies the subMenustrip.
        /// </summary>
        private MenuStrip subMenuStrip;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Specifies the windows MenuStripItem.
        /// </summary>
        private ToolStripMenuItem windowsToolStripMenuItem;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the components container only when disposing is true and it exists;
            // base.Dispose runs in every case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.subMenuStrip = new System.Windows.Forms.MenuStrip();
            this.windowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lDFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lDFEditorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.subMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // subMenuStrip
            // 
            this.subMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.windowsToolStripMenuItem,
            this.lDFToolStripMenuItem});
            this.subMenuStrip.Location = new System.Drawing.Point(0, 24);
            this.subMenuStrip.Name = "subMenuStrip";
            this.subMenuStrip.Size = new System.Drawing.Size(281, 24);
            this.subMenuStrip.TabIndex = 5;
            this.subMenuStrip.Text = "menuStrip1";
            // 
            // windowsToolStripMenuItem
            // 
            this.windowsToolStripMenuItem.Name = "windowsToolStripMenuItem";
            this.windowsToolStripMenuItem.Size = new System.Drawing.Size(68, 20);
            this.windowsToolStripMenuItem.Text = "Windows";
            // 
            // lDFToolStripMenuItem
            // 
            this.lDFToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lDFEditorToolStripMenuItem,
            this.openToolStripMenuItem});
            this.lDFToolStripMenuItem.Name = "lDFToolStripMenuItem";
            this.lDFToolStripMenuItem.Size = new System.Drawing.Size(39, 20);
            this.lDFToolStripMenuItem.Text = "LDF";
            // 
            // lDFEditorToolStripMenuItem
            // 
            this.lDFEditorToolStripMenuItem.Name = "lDFEditorToolStripMenuItem";
            this.lDFEditorToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.lDFEditorToolStripMenuItem.Text = "LDFEditor";
            this.lDFEditorToolStripMenuItem.Click += new System.EventHandler(this.lDFEditorToolStripMenuItem_Click);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.openToolStripMenuItem.Text = "Load file...";

            this.openFileDialog.Filter = "ldf files (*.ldf)|*.ldf";
            // 
            // LinMainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(281, 286);
            this.Controls.Add(this.subMenuStrip);
            this.Name = "LinMainForm";

            this.Controls.SetChildIndex(this.subMenuStrip, 0);
            this.subMenuStrip.ResumeLayout(false);
            this.subMenuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
