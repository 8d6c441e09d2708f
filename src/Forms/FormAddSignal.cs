/*
 * Dialog that collects one LIN signal definition: a name, a frame, a start index, a size and a
 * value. Each control's change handler copies its value into a public property, so the caller
 * reads Frame, SignalName, StartIndex, SignalSize and Value after the form closes, once
 * WasOKClicked is true. When an existing signal is passed in, its data prefills the controls. That
 * signal's own name is exempt from the duplicate-name check, which runs both while typing and on
 * Define.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LORREVEX.Model;

namespace LORREVEX.Forms
{
    public class FormAddSignal : Form
    {
        private readonly List<LINFrame> frames;
        private readonly List<string>   signalNames;
        private readonly LINSignal      currentSignal;

        private Framework.Controls.LORREVEXButton
            cancelLorrevexButton,
            defineLorrevexButton;

        private NumericUpDown
            startIndexNumericUpDown,
            sizeNumericUpDown;

        private Framework.Controls.LORREVEXTextBox nameLorrevexTextBox;

        private Framework.Controls.LORREVEXComboBox framesLorrevexComboBox;

        private Framework.Controls.LORREVEXLabel
            lorrevexLabel2,
            lorrevexLabel3,
            lorrevexLabel4,
            lorrevexLabel5,
            lorrevexLabel1;

        private NumericUpDown valueNumericUpDown;

        public LINFrame Frame { get; private set; }
        public ulong    Value { get; private set; }

        /// <summary>
        /// Set to true only by the Define button, so closing the window any other way leaves it
        /// false.
        /// </summary>
        public bool WasOKClicked { get; private set; }

        public string SignalName { get; private set; } = "";

        public int StartIndex { get; set; }
        public int SignalSize { get; set; }



        public FormAddSignal(List<LINFrame> frames, List<string> signalNames, LINSignal currentSignal)
        {
            this.frames        = frames;
            this.signalNames   = signalNames;
            this.currentSignal = currentSignal;

            InitializeComponent();

            foreach (var frame in frames)
            {
                framesLorrevexComboBox.Items.Add(frame.Name);
            }

            if (frames.Count > 0)
            {
                // Selecting index 0 raises SelectedIndexChanged, so Frame already holds the first
                // frame before the user acts; with no frames, Frame stays null.
                framesLorrevexComboBox.SelectedIndex = 0;
            }

            //if there is a current signal populate the form with the data from that signal
            if (currentSignal != null)
            {
                // Each assignment here raises the matching change handler, so the public
                // properties mirror the prefilled values without further code.
                nameLorrevexTextBox.Text = currentSignal.Name;
                framesLorrevexComboBox.Text = currentSignal.Frame?.Name;
                valueNumericUpDown.Value = currentSignal.GetCurrentValue();
                // Size and start index keep NumericUpDown's default 0 to 100 range, so the
                // signal's values must fall inside it.
                sizeNumericUpDown.Value = currentSignal.Size;
                startIndexNumericUpDown.Value = currentSignal.StartIndex;
            }
        }
        
        private void cancelLorrevexButton_Click(object sender, EventArgs e)
        {
            WasOKClicked = false;

            Close();
        }

        private void defineLorrevexButton_Click(object sender, EventArgs e)
        {
            // SignalName is "" both for an empty box and for a rejected duplicate. Example: with
            // names A and B while editing A, the name A passes, but B leaves SignalName "" and the
            // form stays open.
            if (SignalName == "" || (signalNames.Contains(SignalName) && SignalName != currentSignal?.Name))
            {
                nameLorrevexTextBox.BackColor = Color.IndianRed;
            }
            else
            {
                nameLorrevexTextBox.BackColor = Color.White;

                WasOKClicked             = true;
                Close();
            }
        }

        private void nameLorrevexTextBox_TextChanged(object sender, EventArgs e)
        {
            var currentText = nameLorrevexTextBox.Text;

            // When adding a new signal, currentSignal?.Name is null, so every listed name counts
            // as a duplicate.
            if (signalNames.Contains(currentText) && currentText != currentSignal?.Name)
            {
                SignalName               = "";
                nameLorrevexTextBox.BackColor = Color.IndianRed;
            }
            else
            {
                SignalName               = nameLorrevexTextBox.Text;
                nameLorrevexTextBox.BackColor = Color.White;
            }
        }

        private void framesLorrevexComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var nodeName = framesLorrevexComboBox.Text;
            // Picks the first frame with that name, or null if none matches.
            Frame = frames.FirstOrDefault(linFrame => linFrame.Name == nodeName);
        }

        private void startIndexNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            StartIndex = (int)startIndexNumericUpDown.Value;
        }

        private void sizeNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            SignalSize = (int)sizeNumericUpDown.Value;
        }

        private void valueNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            Value = (ulong)valueNumericUpDown.Value;
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.nameLorrevexTextBox = new LORREVEX.Framework.Controls.LORREVEXTextBox();
            this.framesLorrevexComboBox = new LORREVEX.Framework.Controls.LORREVEXComboBox();
            this.cancelLorrevexButton = new LORREVEX.Framework.Controls.LORREVEXButton();
            this.defineLorrevexButton = new LORREVEX.Framework.Controls.LORREVEXButton();
            this.startIndexNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.sizeNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.lorrevexLabel2 = new LORREVEX.Framework.Controls.LORREVEXLabel();
            this.lorrevexLabel3 = new LORREVEX.Framework.Controls.LORREVEXLabel();
            this.lorrevexLabel4 = new LORREVEX.Framework.Controls.LORREVEXLabel();
            this.lorrevexLabel5 = new LORREVEX.Framework.Controls.LORREVEXLabel();
            this.lorrevexLabel1 = new LORREVEX.Framework.Controls.LORREVEXLabel();
            this.valueNumericUpDown = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.startIndexNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sizeNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.valueNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // nameLorrevexTextBox
            // 
            this.nameLorrevexTextBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.nameLorrevexTextBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.nameLorrevexTextBox.DoubleValue = 0D;
            this.nameLorrevexTextBox.Location = new System.Drawing.Point(12, 26);
            this.nameLorrevexTextBox.Name = "nameLorrevexTextBox";
            this.nameLorrevexTextBox.Persistent = false;
            this.nameLorrevexTextBox.SetEvent = null;
            this.nameLorrevexTextBox.SetString = null;
            this.nameLorrevexTextBox.SetValue = null;
            this.nameLorrevexTextBox.Size = new System.Drawing.Size(100, 20);
            this.nameLorrevexTextBox.StringValue = "";
            this.nameLorrevexTextBox.TabIndex = 0;
            this.nameLorrevexTextBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.nameLorrevexTextBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.nameLorrevexTextBox.TextChanged += new System.EventHandler(this.nameLorrevexTextBox_TextChanged);
            // 
            // framesLorrevexComboBox
            // 
            this.framesLorrevexComboBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.framesLorrevexComboBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.framesLorrevexComboBox.DoubleValue = -1D;
            this.framesLorrevexComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.framesLorrevexComboBox.Location = new System.Drawing.Point(118, 26);
            this.framesLorrevexComboBox.Name = "framesLorrevexComboBox";
            this.framesLorrevexComboBox.Persistent = false;
            this.framesLorrevexComboBox.SetEvent = null;
            this.framesLorrevexComboBox.SetString = null;
            this.framesLorrevexComboBox.SetValue = null;
            this.framesLorrevexComboBox.Size = new System.Drawing.Size(139, 21);
            this.framesLorrevexComboBox.StringValue = "";
            this.framesLorrevexComboBox.TabIndex = 2;
            this.framesLorrevexComboBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.framesLorrevexComboBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.framesLorrevexComboBox.SelectedIndexChanged += new System.EventHandler(this.framesLorrevexComboBox_SelectedIndexChanged);
            // 
            // cancelLorrevexButton
            // 
            this.cancelLorrevexButton.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.cancelLorrevexButton.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.cancelLorrevexButton.Condition = null;
            this.cancelLorrevexButton.DoubleValue = 0D;
            this.cancelLorrevexButton.Location = new System.Drawing.Point(353, 54);
            this.cancelLorrevexButton.Name = "cancelLorrevexButton";
            this.cancelLorrevexButton.SetEvent = "";
            this.cancelLorrevexButton.SetString = "";
            this.cancelLorrevexButton.SetValue = "";
            this.cancelLorrevexButton.Size = new System.Drawing.Size(75, 23);
            this.cancelLorrevexButton.StringValue = "";
            this.cancelLorrevexButton.TabIndex = 4;
            this.cancelLorrevexButton.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.cancelLorrevexButton.Text = "Cancel";
            this.cancelLorrevexButton.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.cancelLorrevexButton.UseVisualStyleBackColor = true;
            this.cancelLorrevexButton.Click += new System.EventHandler(this.cancelLorrevexButton_Click);
            // 
            // defineLorrevexButton
            // 
            this.defineLorrevexButton.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.defineLorrevexButton.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.defineLorrevexButton.Condition = null;
            this.defineLorrevexButton.DoubleValue = 0D;
            this.defineLorrevexButton.Location = new System.Drawing.Point(272, 54);
            this.defineLorrevexButton.Name = "defineLorrevexButton";
            this.defineLorrevexButton.SetEvent = "";
            this.defineLorrevexButton.SetString = "";
            this.defineLorrevexButton.SetValue = "";
            this.defineLorrevexButton.Size = new System.Drawing.Size(75, 23);
            this.defineLorrevexButton.StringValue = "";
            this.defineLorrevexButton.TabIndex = 5;
            this.defineLorrevexButton.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.defineLorrevexButton.Text = "Define";
            this.defineLorrevexButton.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.defineLorrevexButton.UseVisualStyleBackColor = true;
            this.defineLorrevexButton.Click += new System.EventHandler(this.defineLorrevexButton_Click);
            // 
            // startIndexNumericUpDown
            // 
            this.startIndexNumericUpDown.Location = new System.Drawing.Point(263, 28);
            this.startIndexNumericUpDown.Name = "startIndexNumericUpDown";
            this.startIndexNumericUpDown.Size = new System.Drawing.Size(51, 20);
            this.startIndexNumericUpDown.TabIndex = 6;
            this.startIndexNumericUpDown.ValueChanged += new System.EventHandler(this.startIndexNumericUpDown_ValueChanged);
            // 
            // sizeNumericUpDown
            // 
            this.sizeNumericUpDown.Location = new System.Drawing.Point(320, 28);
            this.sizeNumericUpDown.Name = "sizeNumericUpDown";
            this.sizeNumericUpDown.Size = new System.Drawing.Size(51, 20);
            this.sizeNumericUpDown.TabIndex = 7;
            this.sizeNumericUpDown.ValueChanged += new System.EventHandler(this.sizeNumericUpDown_ValueChanged);
            // 
            // lorrevexLabel2
            // 
            this.lorrevexLabel2.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel2.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.lorrevexLabel2.AutoSize = true;
            this.lorrevexLabel2.Location = new System.Drawing.Point(115, 10);
            this.lorrevexLabel2.Name = "lorrevexLabel2";
            this.lorrevexLabel2.Size = new System.Drawing.Size(36, 13);
            this.lorrevexLabel2.TabIndex = 9;
            this.lorrevexLabel2.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel2.Text = "Frame";
            this.lorrevexLabel2.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // lorrevexLabel3
            // 
            this.lorrevexLabel3.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel3.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.lorrevexLabel3.AutoSize = true;
            this.lorrevexLabel3.Location = new System.Drawing.Point(260, 9);
            this.lorrevexLabel3.Name = "lorrevexLabel3";
            this.lorrevexLabel3.Size = new System.Drawing.Size(29, 13);
            this.lorrevexLabel3.TabIndex = 10;
            this.lorrevexLabel3.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel3.Text = "Start";
            this.lorrevexLabel3.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // lorrevexLabel4
            // 
            this.lorrevexLabel4.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel4.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.lorrevexLabel4.AutoSize = true;
            this.lorrevexLabel4.Location = new System.Drawing.Point(317, 9);
            this.lorrevexLabel4.Name = "lorrevexLabel4";
            this.lorrevexLabel4.Size = new System.Drawing.Size(27, 13);
            this.lorrevexLabel4.TabIndex = 11;
            this.lorrevexLabel4.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel4.Text = "Size";
            this.lorrevexLabel4.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // lorrevexLabel5
            // 
            this.lorrevexLabel5.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel5.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.lorrevexLabel5.AutoSize = true;
            this.lorrevexLabel5.Location = new System.Drawing.Point(374, 9);
            this.lorrevexLabel5.Name = "lorrevexLabel5";
            this.lorrevexLabel5.Size = new System.Drawing.Size(34, 13);
            this.lorrevexLabel5.TabIndex = 12;
            this.lorrevexLabel5.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel5.Text = "Value";
            this.lorrevexLabel5.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // lorrevexLabel1
            // 
            this.lorrevexLabel1.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel1.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.lorrevexLabel1.AutoSize = true;
            this.lorrevexLabel1.Location = new System.Drawing.Point(12, 10);
            this.lorrevexLabel1.Name = "lorrevexLabel1";
            this.lorrevexLabel1.Size = new System.Drawing.Size(35, 13);
            this.lorrevexLabel1.TabIndex = 13;
            this.lorrevexLabel1.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel1.Text = "Name";
            this.lorrevexLabel1.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // valueNumericUpDown
            // 
            this.valueNumericUpDown.Location = new System.Drawing.Point(377, 28);
            this.valueNumericUpDown.Maximum = ulong.MaxValue;
            this.valueNumericUpDown.Name = "valueNumericUpDown";
            this.valueNumericUpDown.Size = new System.Drawing.Size(51, 20);
            this.valueNumericUpDown.TabIndex = 14;
            this.valueNumericUpDown.ValueChanged += new System.EventHandler(this.valueNumericUpDown_ValueChanged);
            // 
            // FormAddSignal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(433, 84);
            this.Controls.Add(this.valueNumericUpDown);
            this.Controls.Add(this.lorrevexLabel1);
            this.Controls.Add(this.lorrevexLabel5);
            this.Controls.Add(this.lorrevexLabel4);
            this.Controls.Add(this.lorrevexLabel3);
            this.Controls.Add(this.lorrevexLabel2);
            this.Controls.Add(this.sizeNumericUpDown);
            this.Controls.Add(this.startIndexNumericUpDown);
            this.Controls.Add(this.defineLorrevexButton);
            this.Controls.Add(this.cancelLorrevexButton);
            this.Controls.Add(this.framesLorrevexComboBox);
            this.Controls.Add(this.nameLorrevexTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FormAddSignal";
            this.Text = "Add Signal";
            ((System.ComponentModel.ISupportInitialize)(this.startIndexNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sizeNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.valueNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


    }
}
