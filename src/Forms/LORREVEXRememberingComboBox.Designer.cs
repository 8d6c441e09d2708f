using System.Windows.Forms;

namespace LORREVEX.Forms {
    partial class LORREVEXRememberingComboBox {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.debugLineContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.importToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.exportToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem15 = new System.Windows.Forms.ToolStripSeparator();
            this.clearHistoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.debugLineContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // debugLineContextMenuStrip
            // 
            this.debugLineContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.importToolStripMenuItem1,
            this.exportToolStripMenuItem1,
            this.toolStripMenuItem15,
            this.clearHistoryToolStripMenuItem});
            this.debugLineContextMenuStrip.Name = "debugLineContextMenuStrip";
            this.debugLineContextMenuStrip.Size = new System.Drawing.Size(141, 76);
            // 
            // importToolStripMenuItem1
            // 
            this.importToolStripMenuItem1.Name = "importToolStripMenuItem1";
            this.importToolStripMenuItem1.Size = new System.Drawing.Size(140, 22);
            this.importToolStripMenuItem1.Text = "Import";
            // 
            // exportToolStripMenuItem1
            // 
            this.exportToolStripMenuItem1.Name = "exportToolStripMenuItem1";
            this.exportToolStripMenuItem1.Size = new System.Drawing.Size(140, 22);
            this.exportToolStripMenuItem1.Text = "Export";
            // 
            // toolStripMenuItem15
            // 
            this.toolStripMenuItem15.Name = "toolStripMenuItem15";
            this.toolStripMenuItem15.Size = new System.Drawing.Size(137, 6);
            // 
            // clearHistoryToolStripMenuItem
            // 
            this.clearHistoryToolStripMenuItem.Name = "clearHistoryToolStripMenuItem";
            this.clearHistoryToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.clearHistoryToolStripMenuItem.Text = "Clear history";
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "All files | *.*";
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.AddExtension = false;
            this.saveFileDialog.Filter = "All Files | *.*";
            // 
            // LORREVEXRememberingComboBox
            // 
            this.ContextMenuStrip = this.debugLineContextMenuStrip;
            this.Size = new System.Drawing.Size(444, 21);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LORREVEXRememberingTextBox_KeyDown);
            this.debugLineContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion Component Designer generated code

        ContextMenuStrip debugLineContextMenuStrip;
        ToolStripMenuItem importToolStripMenuItem1;
        ToolStripMenuItem exportToolStripMenuItem1;
        ToolStripSeparator toolStripMenuItem15;
        ToolStripMenuItem clearHistoryToolStripMenuItem;
        private OpenFileDialog openFileDialog;
        private SaveFileDialog saveFileDialog;
    }
}
