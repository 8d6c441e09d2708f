namespace LORREVEX.Options
{
    partial class LINOptionsControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.comPortLabel = new System.Windows.Forms.Label();
            this.titleTextBox = new LORREVEX.Framework.Controls.LORREVEXTextBox();
            this.titleLabel = new System.Windows.Forms.Label();
            this.commentLabel = new System.Windows.Forms.Label();
            this.commentTextBox = new LORREVEX.Framework.Controls.LORREVEXTextBox();
            this.activeCheckBox = new LORREVEX.Framework.Controls.LORREVEXCheckBox();
            this.applicationLabel = new System.Windows.Forms.Label();
            this.applicationTextBox = new LORREVEX.Framework.Controls.LORREVEXTextBox();
            this.openFileDialogLorrevexButton = new LORREVEX.Framework.Controls.LORREVEXButton();
            this.pathLorrevexTextBox = new LORREVEX.Framework.Controls.LORREVEXTextBox();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.label1 = new System.Windows.Forms.Label();
            this.masterCheckBox = new LORREVEX.Framework.Controls.LORREVEXCheckBox();
            this.baudRateComboBox = new LORREVEX.Framework.Controls.LORREVEXComboBox();
            this.baudRateLabel = new System.Windows.Forms.Label();
            this.lorrevexComboBox1 = new LORREVEX.Framework.Controls.LORREVEXComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.numericUpDown2 = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.testerPresentLorrevexTextBox = new LORREVEX.Framework.Controls.LORREVEXTextBox();
            this.testerPresentCycleTimeLorrevexNumericUpDown = new LORREVEX.Framework.Controls.LORREVEXNumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.useLDFGroupBox = new System.Windows.Forms.GroupBox();
            this.dontuseLDFGroupBox = new System.Windows.Forms.GroupBox();
            this.useLDFmcdCheckBox = new LORREVEX.Framework.Controls.LORREVEXCheckBox();
            this.label10 = new System.Windows.Forms.Label();
            this.deviceLorrevexComboBox = new LORREVEX.Framework.Controls.LORREVEXComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.numericUpDown3 = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.testerPresentCycleTimeLorrevexNumericUpDown)).BeginInit();
            this.useLDFGroupBox.SuspendLayout();
            this.dontuseLDFGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown3)).BeginInit();
            this.SuspendLayout();
            // 
            // comPortLabel
            // 
            this.comPortLabel.AutoSize = true;
            this.comPortLabel.Location = new System.Drawing.Point(3, 57);
            this.comPortLabel.Name = "comPortLabel";
            this.comPortLabel.Size = new System.Drawing.Size(26, 13);
            this.comPortLabel.TabIndex = 152;
            this.comPortLabel.Text = "Port";
            // 
            // titleTextBox
            // 
            this.titleTextBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.titleTextBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.titleTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.titleTextBox.DoubleValue = 0D;
            this.titleTextBox.Location = new System.Drawing.Point(120, 3);
            this.titleTextBox.Name = "titleTextBox";
            this.titleTextBox.Persistent = false;
            this.titleTextBox.SetEvent = null;
            this.titleTextBox.SetString = null;
            this.titleTextBox.SetValue = null;
            this.titleTextBox.Size = new System.Drawing.Size(337, 20);
            this.titleTextBox.StringValue = null;
            this.titleTextBox.TabIndex = 155;
            this.titleTextBox.Tag = "Text:LinesOptions.LineOptions%.CardName";
            this.titleTextBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.titleTextBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.titleTextBox.TextChanged += new System.EventHandler(this.TitleTextBoxTextChanged);
            // 
            // titleLabel
            // 
            this.titleLabel.AutoSize = true;
            this.titleLabel.Location = new System.Drawing.Point(3, 6);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(27, 13);
            this.titleLabel.TabIndex = 156;
            this.titleLabel.Text = "Title";
            // 
            // commentLabel
            // 
            this.commentLabel.AutoSize = true;
            this.commentLabel.Location = new System.Drawing.Point(3, 32);
            this.commentLabel.Name = "commentLabel";
            this.commentLabel.Size = new System.Drawing.Size(51, 13);
            this.commentLabel.TabIndex = 158;
            this.commentLabel.Text = "Comment";
            // 
            // commentTextBox
            // 
            this.commentTextBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.commentTextBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.commentTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.commentTextBox.DoubleValue = 0D;
            this.commentTextBox.Location = new System.Drawing.Point(120, 29);
            this.commentTextBox.Name = "commentTextBox";
            this.commentTextBox.Persistent = false;
            this.commentTextBox.SetEvent = null;
            this.commentTextBox.SetString = null;
            this.commentTextBox.SetValue = null;
            this.commentTextBox.Size = new System.Drawing.Size(337, 20);
            this.commentTextBox.StringValue = null;
            this.commentTextBox.TabIndex = 157;
            this.commentTextBox.Tag = "Text:LinesOptions.LineOptions%.Comment";
            this.commentTextBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.commentTextBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // activeCheckBox
            // 
            this.activeCheckBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.activeCheckBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.activeCheckBox.AutoSize = true;
            this.activeCheckBox.DoubleValue = 0D;
            this.activeCheckBox.Location = new System.Drawing.Point(121, 55);
            this.activeCheckBox.Name = "activeCheckBox";
            this.activeCheckBox.Persistent = false;
            this.activeCheckBox.SetEvent = null;
            this.activeCheckBox.SetString = null;
            this.activeCheckBox.SetValue = null;
            this.activeCheckBox.Size = new System.Drawing.Size(56, 17);
            this.activeCheckBox.StringValue = null;
            this.activeCheckBox.TabIndex = 159;
            this.activeCheckBox.Tag = "Checked:LinesOptions.LineOptions%.Active";
            this.activeCheckBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.activeCheckBox.Text = "Active";
            this.activeCheckBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.activeCheckBox.UseVisualStyleBackColor = true;
            this.activeCheckBox.CheckedChanged += new System.EventHandler(this.ActiveCheckBoxCheckedChanged);
            // 
            // applicationLabel
            // 
            this.applicationLabel.AutoSize = true;
            this.applicationLabel.Location = new System.Drawing.Point(3, 86);
            this.applicationLabel.Name = "applicationLabel";
            this.applicationLabel.Size = new System.Drawing.Size(59, 13);
            this.applicationLabel.TabIndex = 194;
            this.applicationLabel.Text = "Application";
            // 
            // applicationTextBox
            // 
            this.applicationTextBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.applicationTextBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.applicationTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.applicationTextBox.DoubleValue = 0D;
            this.applicationTextBox.Location = new System.Drawing.Point(120, 83);
            this.applicationTextBox.Name = "applicationTextBox";
            this.applicationTextBox.Persistent = false;
            this.applicationTextBox.SetEvent = null;
            this.applicationTextBox.SetString = null;
            this.applicationTextBox.SetValue = null;
            this.applicationTextBox.Size = new System.Drawing.Size(337, 20);
            this.applicationTextBox.StringValue = null;
            this.applicationTextBox.TabIndex = 193;
            this.applicationTextBox.Tag = "Text:LinesOptions.LineOptions%.Application";
            this.applicationTextBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.applicationTextBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // openFileDialogLorrevexButton
            // 
            this.openFileDialogLorrevexButton.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.openFileDialogLorrevexButton.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.openFileDialogLorrevexButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.openFileDialogLorrevexButton.Condition = null;
            this.openFileDialogLorrevexButton.DoubleValue = 0D;
            this.openFileDialogLorrevexButton.Location = new System.Drawing.Point(411, 19);
            this.openFileDialogLorrevexButton.Name = "openFileDialogLorrevexButton";
            this.openFileDialogLorrevexButton.SetEvent = "";
            this.openFileDialogLorrevexButton.SetString = "";
            this.openFileDialogLorrevexButton.SetValue = "";
            this.openFileDialogLorrevexButton.Size = new System.Drawing.Size(24, 23);
            this.openFileDialogLorrevexButton.StringValue = "";
            this.openFileDialogLorrevexButton.TabIndex = 209;
            this.openFileDialogLorrevexButton.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.openFileDialogLorrevexButton.Text = "...";
            this.openFileDialogLorrevexButton.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.openFileDialogLorrevexButton.UseVisualStyleBackColor = true;
            this.openFileDialogLorrevexButton.Click += new System.EventHandler(this.openFileDialogLorrevexButton_Click);
            // 
            // pathLorrevexTextBox
            // 
            this.pathLorrevexTextBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.pathLorrevexTextBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.pathLorrevexTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pathLorrevexTextBox.DoubleValue = 0D;
            this.pathLorrevexTextBox.Location = new System.Drawing.Point(123, 21);
            this.pathLorrevexTextBox.Name = "pathLorrevexTextBox";
            this.pathLorrevexTextBox.Persistent = false;
            this.pathLorrevexTextBox.SetEvent = null;
            this.pathLorrevexTextBox.SetString = null;
            this.pathLorrevexTextBox.SetValue = null;
            this.pathLorrevexTextBox.Size = new System.Drawing.Size(282, 20);
            this.pathLorrevexTextBox.StringValue = "";
            this.pathLorrevexTextBox.TabIndex = 208;
            this.pathLorrevexTextBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.pathLorrevexTextBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.pathLorrevexTextBox.TextChanged += new System.EventHandler(this.pathLorrevexTextBox_TextChanged);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "\"ldf files (*.ldf)|*.ldf";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(93, 13);
            this.label1.TabIndex = 210;
            this.label1.Text = "LDF file on startup";
            // 
            // masterCheckBox
            // 
            this.masterCheckBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.masterCheckBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.masterCheckBox.AutoSize = true;
            this.masterCheckBox.DoubleValue = 0D;
            this.masterCheckBox.Location = new System.Drawing.Point(194, 55);
            this.masterCheckBox.Name = "masterCheckBox";
            this.masterCheckBox.Persistent = false;
            this.masterCheckBox.SetEvent = null;
            this.masterCheckBox.SetString = null;
            this.masterCheckBox.SetValue = null;
            this.masterCheckBox.Size = new System.Drawing.Size(58, 17);
            this.masterCheckBox.StringValue = null;
            this.masterCheckBox.TabIndex = 211;
            this.masterCheckBox.Tag = "Checked:LinesOptions.LineOptions%.Master";
            this.masterCheckBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.masterCheckBox.Text = "Master";
            this.masterCheckBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.masterCheckBox.UseVisualStyleBackColor = true;
            // 
            // baudRateComboBox
            // 
            this.baudRateComboBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.baudRateComboBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.baudRateComboBox.DoubleValue = -1D;
            this.baudRateComboBox.Items.AddRange(new object[] {
            "115200",
            "57600",
            "38400",
            "19200",
            "10400",
            "9600",
            "4800",
            "2400",
            "1200",
            "600",
            "300"});
            this.baudRateComboBox.Location = new System.Drawing.Point(123, 23);
            this.baudRateComboBox.Name = "baudRateComboBox";
            this.baudRateComboBox.Persistent = false;
            this.baudRateComboBox.SetEvent = null;
            this.baudRateComboBox.SetString = null;
            this.baudRateComboBox.SetValue = null;
            this.baudRateComboBox.Size = new System.Drawing.Size(106, 21);
            this.baudRateComboBox.StringValue = "9600";
            this.baudRateComboBox.TabIndex = 213;
            this.baudRateComboBox.Tag = "Text:LinesOptions.LineOptions%.Baudrate";
            this.baudRateComboBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.baudRateComboBox.Text = "9600";
            this.baudRateComboBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // baudRateLabel
            // 
            this.baudRateLabel.AutoSize = true;
            this.baudRateLabel.Location = new System.Drawing.Point(6, 26);
            this.baudRateLabel.Name = "baudRateLabel";
            this.baudRateLabel.Size = new System.Drawing.Size(53, 13);
            this.baudRateLabel.TabIndex = 212;
            this.baudRateLabel.Text = "Baud rate";
            // 
            // lorrevexComboBox1
            // 
            this.lorrevexComboBox1.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexComboBox1.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.lorrevexComboBox1.DoubleValue = -1D;
            this.lorrevexComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.lorrevexComboBox1.Items.AddRange(new object[] {
            "1.3",
            "2.0",
            "2.1"});
            this.lorrevexComboBox1.Location = new System.Drawing.Point(123, 50);
            this.lorrevexComboBox1.Name = "lorrevexComboBox1";
            this.lorrevexComboBox1.Persistent = false;
            this.lorrevexComboBox1.SetEvent = null;
            this.lorrevexComboBox1.SetString = null;
            this.lorrevexComboBox1.SetValue = null;
            this.lorrevexComboBox1.Size = new System.Drawing.Size(106, 21);
            this.lorrevexComboBox1.StringValue = "2.1";
            this.lorrevexComboBox1.TabIndex = 215;
            this.lorrevexComboBox1.Tag = "Text:LinesOptions.LineOptions%.LINVersion";
            this.lorrevexComboBox1.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexComboBox1.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 53);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(61, 13);
            this.label2.TabIndex = 214;
            this.label2.Text = "LIN version";
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Location = new System.Drawing.Point(121, 139);
            this.numericUpDown1.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(106, 20);
            this.numericUpDown1.TabIndex = 216;
            this.numericUpDown1.Tag = "Value:LinesOptions.LineOptions%.STMin";
            // 
            // numericUpDown2
            // 
            this.numericUpDown2.Location = new System.Drawing.Point(121, 165);
            this.numericUpDown2.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.numericUpDown2.Name = "numericUpDown2";
            this.numericUpDown2.Size = new System.Drawing.Size(106, 20);
            this.numericUpDown2.TabIndex = 217;
            this.numericUpDown2.Tag = "Value:LinesOptions.LineOptions%.P2";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(4, 141);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(38, 13);
            this.label3.TabIndex = 218;
            this.label3.Text = "STMin";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(4, 167);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(40, 13);
            this.label4.TabIndex = 219;
            this.label4.Text = "P2Max";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(233, 141);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(20, 13);
            this.label5.TabIndex = 220;
            this.label5.Text = "ms";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(233, 167);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(20, 13);
            this.label6.TabIndex = 221;
            this.label6.Text = "ms";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 84);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(75, 13);
            this.label7.TabIndex = 223;
            this.label7.Text = "Tester present";
            // 
            // testerPresentLorrevexTextBox
            // 
            this.testerPresentLorrevexTextBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.testerPresentLorrevexTextBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.testerPresentLorrevexTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.testerPresentLorrevexTextBox.DoubleValue = 0D;
            this.testerPresentLorrevexTextBox.Location = new System.Drawing.Point(123, 81);
            this.testerPresentLorrevexTextBox.Name = "testerPresentLorrevexTextBox";
            this.testerPresentLorrevexTextBox.Persistent = false;
            this.testerPresentLorrevexTextBox.SetEvent = null;
            this.testerPresentLorrevexTextBox.SetString = null;
            this.testerPresentLorrevexTextBox.SetValue = null;
            this.testerPresentLorrevexTextBox.Size = new System.Drawing.Size(321, 20);
            this.testerPresentLorrevexTextBox.StringValue = "";
            this.testerPresentLorrevexTextBox.TabIndex = 222;
            this.testerPresentLorrevexTextBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.testerPresentLorrevexTextBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.testerPresentLorrevexTextBox.TextChanged += new System.EventHandler(this.testerPresentLorrevexTextBox_TextChanged);
            // 
            // testerPresentCycleTimeLorrevexNumericUpDown
            // 
            this.testerPresentCycleTimeLorrevexNumericUpDown.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.testerPresentCycleTimeLorrevexNumericUpDown.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.testerPresentCycleTimeLorrevexNumericUpDown.DoubleValue = 0D;
            this.testerPresentCycleTimeLorrevexNumericUpDown.Location = new System.Drawing.Point(124, 107);
            this.testerPresentCycleTimeLorrevexNumericUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.testerPresentCycleTimeLorrevexNumericUpDown.Name = "testerPresentCycleTimeLorrevexNumericUpDown";
            this.testerPresentCycleTimeLorrevexNumericUpDown.Persistent = false;
            this.testerPresentCycleTimeLorrevexNumericUpDown.SetEvent = null;
            this.testerPresentCycleTimeLorrevexNumericUpDown.SetString = null;
            this.testerPresentCycleTimeLorrevexNumericUpDown.SetValue = null;
            this.testerPresentCycleTimeLorrevexNumericUpDown.Size = new System.Drawing.Size(63, 20);
            this.testerPresentCycleTimeLorrevexNumericUpDown.StringValue = null;
            this.testerPresentCycleTimeLorrevexNumericUpDown.TabIndex = 224;
            this.testerPresentCycleTimeLorrevexNumericUpDown.Tag = "";
            this.testerPresentCycleTimeLorrevexNumericUpDown.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.testerPresentCycleTimeLorrevexNumericUpDown.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.testerPresentCycleTimeLorrevexNumericUpDown.ValueChanged += new System.EventHandler(this.testerPresentCycleTimeLorrevexNumericUpDown_ValueChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(6, 109);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(55, 13);
            this.label8.TabIndex = 225;
            this.label8.Text = "Cycle time";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(194, 109);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(20, 13);
            this.label9.TabIndex = 226;
            this.label9.Text = "ms";
            // 
            // useLDFGroupBox
            // 
            this.useLDFGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.useLDFGroupBox.Controls.Add(this.label1);
            this.useLDFGroupBox.Controls.Add(this.pathLorrevexTextBox);
            this.useLDFGroupBox.Controls.Add(this.openFileDialogLorrevexButton);
            this.useLDFGroupBox.Location = new System.Drawing.Point(7, 265);
            this.useLDFGroupBox.Name = "useLDFGroupBox";
            this.useLDFGroupBox.Size = new System.Drawing.Size(450, 57);
            this.useLDFGroupBox.TabIndex = 229;
            this.useLDFGroupBox.TabStop = false;
            this.useLDFGroupBox.Text = "Use with LDF file";
            // 
            // dontuseLDFGroupBox
            // 
            this.dontuseLDFGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dontuseLDFGroupBox.Controls.Add(this.baudRateLabel);
            this.dontuseLDFGroupBox.Controls.Add(this.baudRateComboBox);
            this.dontuseLDFGroupBox.Controls.Add(this.label2);
            this.dontuseLDFGroupBox.Controls.Add(this.lorrevexComboBox1);
            this.dontuseLDFGroupBox.Controls.Add(this.label9);
            this.dontuseLDFGroupBox.Controls.Add(this.label7);
            this.dontuseLDFGroupBox.Controls.Add(this.label8);
            this.dontuseLDFGroupBox.Controls.Add(this.testerPresentLorrevexTextBox);
            this.dontuseLDFGroupBox.Controls.Add(this.testerPresentCycleTimeLorrevexNumericUpDown);
            this.dontuseLDFGroupBox.Location = new System.Drawing.Point(7, 328);
            this.dontuseLDFGroupBox.Name = "dontuseLDFGroupBox";
            this.dontuseLDFGroupBox.Size = new System.Drawing.Size(450, 140);
            this.dontuseLDFGroupBox.TabIndex = 230;
            this.dontuseLDFGroupBox.TabStop = false;
            this.dontuseLDFGroupBox.Text = "Use without LDF file";
            // 
            // useLDFmcdCheckBox
            // 
            this.useLDFmcdCheckBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.useLDFmcdCheckBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.useLDFmcdCheckBox.AutoSize = true;
            this.useLDFmcdCheckBox.Checked = true;
            this.useLDFmcdCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.useLDFmcdCheckBox.DoubleValue = 1D;
            this.useLDFmcdCheckBox.Location = new System.Drawing.Point(7, 233);
            this.useLDFmcdCheckBox.Name = "useLDFmcdCheckBox";
            this.useLDFmcdCheckBox.Persistent = false;
            this.useLDFmcdCheckBox.SetEvent = null;
            this.useLDFmcdCheckBox.SetString = null;
            this.useLDFmcdCheckBox.SetValue = null;
            this.useLDFmcdCheckBox.Size = new System.Drawing.Size(84, 17);
            this.useLDFmcdCheckBox.StringValue = "True";
            this.useLDFmcdCheckBox.TabIndex = 231;
            this.useLDFmcdCheckBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.useLDFmcdCheckBox.Text = "Use LDF file";
            this.useLDFmcdCheckBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.useLDFmcdCheckBox.UseVisualStyleBackColor = true;
            this.useLDFmcdCheckBox.CheckedChanged += new System.EventHandler(this.useLDFmcdCheckBox_CheckedChanged);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(3, 115);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(41, 13);
            this.label10.TabIndex = 232;
            this.label10.Text = "Device";
            // 
            // deviceLorrevexComboBox
            // 
            this.deviceLorrevexComboBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.deviceLorrevexComboBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.deviceLorrevexComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.deviceLorrevexComboBox.DoubleValue = -1D;
            this.deviceLorrevexComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.deviceLorrevexComboBox.Location = new System.Drawing.Point(121, 112);
            this.deviceLorrevexComboBox.Name = "deviceLorrevexComboBox";
            this.deviceLorrevexComboBox.Persistent = false;
            this.deviceLorrevexComboBox.SetEvent = null;
            this.deviceLorrevexComboBox.SetString = null;
            this.deviceLorrevexComboBox.SetValue = null;
            this.deviceLorrevexComboBox.Size = new System.Drawing.Size(336, 21);
            this.deviceLorrevexComboBox.StringValue = "2.1";
            this.deviceLorrevexComboBox.TabIndex = 233;
            this.deviceLorrevexComboBox.Tag = "Text:LinesOptions.LineOptions%.Port";
            this.deviceLorrevexComboBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.deviceLorrevexComboBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(233, 193);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(20, 13);
            this.label11.TabIndex = 236;
            this.label11.Text = "ms";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(4, 193);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(37, 13);
            this.label12.TabIndex = 235;
            this.label12.Text = "P2Min";
            // 
            // numericUpDown3
            // 
            this.numericUpDown3.Location = new System.Drawing.Point(121, 191);
            this.numericUpDown3.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.numericUpDown3.Name = "numericUpDown3";
            this.numericUpDown3.Size = new System.Drawing.Size(106, 20);
            this.numericUpDown3.TabIndex = 234;
            this.numericUpDown3.Tag = "Value:LinesOptions.LineOptions%.P2Min";
            // 
            // LINOptionsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.numericUpDown3);
            this.Controls.Add(this.deviceLorrevexComboBox);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.useLDFmcdCheckBox);
            this.Controls.Add(this.dontuseLDFGroupBox);
            this.Controls.Add(this.useLDFGroupBox);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.numericUpDown2);
            this.Controls.Add(this.numericUpDown1);
            this.Controls.Add(this.masterCheckBox);
            this.Controls.Add(this.applicationLabel);
            this.Controls.Add(this.applicationTextBox);
            this.Controls.Add(this.activeCheckBox);
            this.Controls.Add(this.commentLabel);
            this.Controls.Add(this.commentTextBox);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.titleTextBox);
            this.Controls.Add(this.comPortLabel);
            this.InstanceNameDataSource = "LinesOptions.LineOptions%.CardName";
            this.Name = "LINOptionsControl";
            this.Nodes = new string[0];
            this.Size = new System.Drawing.Size(466, 476);
            this.Title = "LIN";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.testerPresentCycleTimeLorrevexNumericUpDown)).EndInit();
            this.useLDFGroupBox.ResumeLayout(false);
            this.useLDFGroupBox.PerformLayout();
            this.dontuseLDFGroupBox.ResumeLayout(false);
            this.dontuseLDFGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown3)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label comPortLabel;
        private LORREVEX.Framework.Controls.LORREVEXTextBox titleTextBox;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Label commentLabel;
        private LORREVEX.Framework.Controls.LORREVEXTextBox commentTextBox;
        private LORREVEX.Framework.Controls.LORREVEXCheckBox activeCheckBox;
        private System.Windows.Forms.Label applicationLabel;
        private LORREVEX.Framework.Controls.LORREVEXTextBox applicationTextBox;
        private LORREVEX.Framework.Controls.LORREVEXButton openFileDialogLorrevexButton;
        private LORREVEX.Framework.Controls.LORREVEXTextBox pathLorrevexTextBox;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.Label label1;
        private LORREVEX.Framework.Controls.LORREVEXCheckBox masterCheckBox;
        private LORREVEX.Framework.Controls.LORREVEXComboBox baudRateComboBox;
        private System.Windows.Forms.Label baudRateLabel;
        private LORREVEX.Framework.Controls.LORREVEXComboBox lorrevexComboBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.NumericUpDown numericUpDown2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private LORREVEX.Framework.Controls.LORREVEXTextBox testerPresentLorrevexTextBox;
        private LORREVEX.Framework.Controls.LORREVEXNumericUpDown testerPresentCycleTimeLorrevexNumericUpDown;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.GroupBox useLDFGroupBox;
        private System.Windows.Forms.GroupBox dontuseLDFGroupBox;
        private LORREVEX.Framework.Controls.LORREVEXCheckBox useLDFmcdCheckBox;
        private System.Windows.Forms.Label label10;
        private LORREVEX.Framework.Controls.LORREVEXComboBox deviceLorrevexComboBox;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.NumericUpDown numericUpDown3;
    }
}
