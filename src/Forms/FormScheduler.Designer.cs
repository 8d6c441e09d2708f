using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Forms;

namespace LORREVEX.Forms
{
    partial class FormScheduler
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormScheduler));
            this.selectionLorrevexListView = new LORREVEX.Framework.Controls.LORREVEXListView();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.scheduleLorrevexListView = new LORREVEX.Framework.Controls.LORREVEXListView();
            this.tsStandard = new System.Windows.Forms.ToolStrip();
            this.runOnceToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.runToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.pauseToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.stopToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.abortToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.scheduleTimer = new System.Windows.Forms.Timer(this.components);
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tsStandard.SuspendLayout();
            this.SuspendLayout();
            // 
            // selectionLorrevexListView
            // 
            this.selectionLorrevexListView.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.selectionLorrevexListView.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.selectionLorrevexListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.selectionLorrevexListView.DoubleBuffered = false;
            this.selectionLorrevexListView.HideSelection = false;
            this.selectionLorrevexListView.Location = new System.Drawing.Point(3, 16);
            this.selectionLorrevexListView.MultiSelect = false;
            this.selectionLorrevexListView.Name = "selectionLorrevexListView";
            this.selectionLorrevexListView.Size = new System.Drawing.Size(175, 336);
            this.selectionLorrevexListView.TabIndex = 0;
            this.selectionLorrevexListView.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.selectionLorrevexListView.UseCompatibleStateImageBehavior = false;
            this.selectionLorrevexListView.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.selectionLorrevexListView.SelectedIndexChanged += new System.EventHandler(this.selectionLorrevexListView_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBox1.Controls.Add(this.selectionLorrevexListView);
            this.groupBox1.Location = new System.Drawing.Point(12, 28);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(181, 355);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Selection";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.scheduleLorrevexListView);
            this.groupBox2.Location = new System.Drawing.Point(199, 28);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(520, 355);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Schedule";
            // 
            // scheduleLorrevexListView
            // 
            this.scheduleLorrevexListView.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.scheduleLorrevexListView.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.scheduleLorrevexListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scheduleLorrevexListView.DoubleBuffered = false;
            this.scheduleLorrevexListView.Location = new System.Drawing.Point(3, 16);
            this.scheduleLorrevexListView.MultiSelect = false;
            this.scheduleLorrevexListView.Name = "scheduleLorrevexListView";
            this.scheduleLorrevexListView.Size = new System.Drawing.Size(514, 336);
            this.scheduleLorrevexListView.TabIndex = 1;
            this.scheduleLorrevexListView.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.scheduleLorrevexListView.UseCompatibleStateImageBehavior = false;
            this.scheduleLorrevexListView.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // tsStandard
            // 
            this.tsStandard.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsStandard.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.runOnceToolStripButton,
            this.runToolStripButton,
            this.toolStripSeparator3,
            this.pauseToolStripButton,
            this.stopToolStripButton,
            this.toolStripSeparator2,
            this.abortToolStripButton,
            this.toolStripProgressBar});
            this.tsStandard.Location = new System.Drawing.Point(0, 0);
            this.tsStandard.Name = "tsStandard";
            this.tsStandard.Size = new System.Drawing.Size(731, 25);
            this.tsStandard.TabIndex = 17;
            this.tsStandard.Text = "Tools";
            // 
            // runOnceToolStripButton
            // 
            this.runOnceToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.runOnceToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("runOnceToolStripButton.Image")));
            this.runOnceToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.runOnceToolStripButton.Name = "runOnceToolStripButton";
            this.runOnceToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.runOnceToolStripButton.Text = "Run once";
            this.runOnceToolStripButton.Click += new System.EventHandler(this.runOnceButton_Click);
            // 
            // runToolStripButton
            // 
            this.runToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.runToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("runToolStripButton.Image")));
            this.runToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.runToolStripButton.Name = "runToolStripButton";
            this.runToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.runToolStripButton.Text = "Run";
            this.runToolStripButton.Click += new System.EventHandler(this.startToolStripButton_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // pauseToolStripButton
            // 
            this.pauseToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pauseToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("pauseToolStripButton.Image")));
            this.pauseToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pauseToolStripButton.Name = "pauseToolStripButton";
            this.pauseToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.pauseToolStripButton.Text = "Pause";
            this.pauseToolStripButton.Click += new System.EventHandler(this.pauseToolStripButton_Click);
            // 
            // stopToolStripButton
            // 
            this.stopToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.stopToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("stopToolStripButton.Image")));
            this.stopToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.stopToolStripButton.Name = "stopToolStripButton";
            this.stopToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.stopToolStripButton.Text = "Stop";
            this.stopToolStripButton.Click += new System.EventHandler(this.stopToolStripButton_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // abortToolStripButton
            // 
            this.abortToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.abortToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("abortToolStripButton.Image")));
            this.abortToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.abortToolStripButton.Name = "abortToolStripButton";
            this.abortToolStripButton.Size = new System.Drawing.Size(23, 22);
            this.abortToolStripButton.Text = "Abort";
            this.abortToolStripButton.Click += new System.EventHandler(this.abortToolStripButton_Click);
            // 
            // toolStripProgressBar
            // 
            this.toolStripProgressBar.MarqueeAnimationSpeed = 1;
            this.toolStripProgressBar.Name = "toolStripProgressBar";
            this.toolStripProgressBar.Size = new System.Drawing.Size(100, 22);
            // 
            // scheduleTimer
            // 
            this.scheduleTimer.Interval = 1000;
            this.scheduleTimer.Tick += new System.EventHandler(this.scheduleTimer_Tick);
            // 
            // FormScheduler
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(731, 395);
            this.Controls.Add(this.tsStandard);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "FormScheduler";
            this.TabText = "Schedule";
            this.Text = "Schedule";
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.tsStandard.ResumeLayout(false);
            this.tsStandard.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private LORREVEXListView selectionLorrevexListView;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private LORREVEXListView scheduleLorrevexListView;
        private System.Windows.Forms.ToolStrip tsStandard;
		private System.Windows.Forms.ToolStripButton runToolStripButton;
		private System.Windows.Forms.ToolStripButton pauseToolStripButton;
		private System.Windows.Forms.ToolStripButton stopToolStripButton;
        private System.Windows.Forms.Timer scheduleTimer;
		private System.Windows.Forms.ToolStripButton runOnceToolStripButton;
		private System.Windows.Forms.ToolStripButton abortToolStripButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
    }
}
