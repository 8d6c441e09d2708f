/*
 * Collects the name, ID, sending node and hex data of a frame in a small dialog. The dialog starts
 * empty for adding, or prefilled from an existing frame for editing. Each input's change handler
 * checks the value at once against the existing frame names and IDs, colors the control red or
 * white, and writes the accepted value into the public properties. The Define button checks these
 * results again and closes with WasOKClicked set only when name, ID and data are all valid, so
 * callers should read FrameName, ID, Node and Data only after that flag is true.
 */
using LORREVEX.Framework;
using LORREVEX.Framework.Logger;
using LORREVEX.Framework.Options;
using LORREVEX.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LORREVEX;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Tools;

namespace LORREVEX.Forms
{
    /// <summary>
    /// Form zum Hinzufügen/Editieren eines Frames
    /// </summary>
    public class FormAddFrame : Form
    {
        /// <summary>
        /// Candidate senders. The combo box shows their names, and the selected name is mapped back
        /// to a node by the first name match.
        /// </summary>
        List<LINNode> nodes;
        /// <summary>
        /// Names and IDs already in use, checked for duplicates. The values of the frame being
        /// edited are exempt.
        /// </summary>
        List<string> frameNames;
        List<byte> frameIDs;
        /// <summary>
        /// Null when adding, so the null-conditional comparisons against it never match and every
        /// existing name and ID counts as taken.
        /// </summary>
        LINFrame currentFrame;
        /// <summary>
        /// Starts true because Data starts as an empty array. It is cleared when the data text
        /// fails to parse, which blocks Define.
        /// </summary>
        bool dataValid = true;



        /// <summary>
        /// Name des Frames, "" solange kein gültiger Name eingegeben wurde
        /// </summary>
        public string FrameName { get; private set; } = "";
        /// <summary>
        /// ID des Frames, 0xff solange keine gültige ID eingegeben wurde
        /// </summary>
        public byte ID { get; private set; } = 0xff;
        /// <summary>
        /// Node des Frames
        /// </summary>
        public LINNode Node { get; private set; }
        /// <summary>
        /// Datenfeld des Frames
        /// </summary>
        public byte[] Data { get; private set; } = new byte[0];
        /// <summary>
        /// Gibt an ob das Formular erfolgreich geschlossen wurde
        /// </summary>
        public bool WasOKClicked { get; private set; }


        private LORREVEXTextBox nameLorrevexTextBox;
        private LORREVEXNumericUpDown idLorrevexNumericUpDown;
        private LORREVEXComboBox nodesLorrevexComboBox;
        private LORREVEXTextBox dataLorrevexTextBox;

        private LORREVEXButton cancelLorrevexButton;
        private LORREVEXButton defineLorrevexButton;
        private LORREVEXLabel lorrevexLabel1;
        private LORREVEXLabel lorrevexLabel2;
        private LORREVEXLabel lorrevexLabel3;
        private LORREVEXLabel lorrevexLabel4;

        /// <summary>
        /// Konstruktor des Formulars zum Hinzufügen/Editieren eines Frames
        /// </summary>
        /// <param name="nodes">LIN-Nodes der Simulation</param>
        /// <param name="frameNames">Existierende Frames</param>
        /// <param name="frameIDs">Existierende IDs</param>
        /// <param name="currentFrame">Aktuelles Frame, leer beim Hinzufügen eines Frames</param>
        public FormAddFrame(List<LINNode> nodes, List<string> frameNames, List<byte> frameIDs, LINFrame currentFrame)
        {
            // Runs first so the controls and their handlers exist. The fields are assigned next
            // because the handlers read them as soon as the control values below are set.
            InitializeComponent();

            this.nodes = nodes;
            this.frameNames = frameNames;
            this.frameIDs = frameIDs;
            this.currentFrame = currentFrame;

            foreach (LINNode linNode in nodes) { nodesLorrevexComboBox.Items.Add(linNode.Name); }
            // Selecting index 0 raises SelectedIndexChanged, which sets Node. With no nodes, Node
            // stays null.
            if (nodes.Count > 0) { nodesLorrevexComboBox.SelectedIndex = 0; }

            if (currentFrame != null)
            {
                // Setting these values fires the same change handlers as typing, so the prefilled
                // name, ID, sender and data go through validation and fill the properties. The
                // frame's own name and ID pass because currentFrame is already set.
                nameLorrevexTextBox.Text = currentFrame.Name;
                idLorrevexNumericUpDown.Value = currentFrame.ID;
                nodesLorrevexComboBox.Text = currentFrame.Sender?.Name;
                dataLorrevexTextBox.Text = NumTools.ByteArrayToHexString(currentFrame.CurrentValue);
            }
        }

        /// <summary>
        /// EVENT: Der Cancel-Button wird angeklickt
        /// </summary>
        /// <param name="sender">SENDER: ?</param>
        /// <param name="e">EVENTARGS: ?</param>
        private void cancelLorrevexButton_Click(object sender, EventArgs e)
        {
            WasOKClicked = false;
            Close();
        }

        /// <summary>
        /// EVENT: Der Define-Button wird angeklickt
        /// </summary>
        /// <param name="sender">SENDER: ?</param>
        /// <param name="e">EVENTARGS: ?</param>
        private void defineLorrevexButton_Click(object sender, EventArgs e)
        {
            // Repeats the name check because FrameName is "" until a valid name is typed. Node is
            // taken as it stands; Data only if the current text parsed.
            if (FrameName != "" && !(frameNames.Contains(FrameName) && FrameName != currentFrame?.Name))
            {
                nameLorrevexTextBox.BackColor = Color.White;
                if (ID != 0xff)
                {
                    idLorrevexNumericUpDown.BackColor = Color.White;

                    // Data is checked last and only after name and ID have passed, so with several
                    // errors only the first failing field turns red on each click.
                    if (!dataValid) { dataLorrevexTextBox.BackColor = Color.IndianRed; return; }

                    WasOKClicked = true;
                    Close();
                }
                else
                {
                    idLorrevexNumericUpDown.BackColor = Color.IndianRed;
                }
            }
            else
            {
                nameLorrevexTextBox.BackColor = Color.IndianRed;
            }
        }

        /// <summary>
        /// EVENT: Der Name des Frames wird geändert
        /// </summary>
        /// <param name="sender">SENDER: ?</param>
        /// <param name="e">EVENTARGS: ?</param>
        private void nameLorrevexTextBox_TextChanged(object sender, EventArgs e)
        {
            string name = nameLorrevexTextBox.Text;

            // A name is rejected only if another frame already has it; the edited frame may keep
            // its own name. An empty text takes this branch but leaves FrameName empty, which
            // Define treats as no name.
            if (!(frameNames.Contains(name) && name != currentFrame?.Name))
            {
                FrameName = nameLorrevexTextBox.Text;

                nameLorrevexTextBox.BackColor = Color.White;
            }
            else
            {
                FrameName = "";

                nameLorrevexTextBox.BackColor = Color.IndianRed;
            }

            // The ID check depends on FrameName, so it is run again after every name change.
            checkIDValue();
        }

        /// <summary>
        /// EVENT: Der Wert der ID wird geändert
        /// </summary>
        /// <param name="sender">SENDER: ?</param>
        /// <param name="e">EVENTARGS: ?</param>
        private void idLorrevexNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            checkIDValue();
        }

        /// <summary>
        /// Überprüft ob die angegebene ID gültig ist
        /// </summary>
        private void checkIDValue()
        {
            // The control's Maximum of 61 keeps the value within byte range, so the 0xff marker
            // cannot come from the control itself.
            byte id = (byte)idLorrevexNumericUpDown.Value;

            // An ID already in frameIDs is allowed only when it is the edited frame's own ID and
            // the name is still that frame's name. Example: editing frame A with ID 0x10, with
            // 0x10 in frameIDs, and renaming it to B turns the field red and sets ID to 0xff.
            if (frameIDs.Contains(id) && !(((byte?)id == currentFrame?.ID) && FrameName == currentFrame?.Name))
            {
                idLorrevexNumericUpDown.BackColor = Color.IndianRed;
                ID = 0xff;
            }
            else
            {
                idLorrevexNumericUpDown.BackColor = Color.White;
                ID = id;
            }
        }

        /// <summary>
        /// EVENT: Sender des Frames wird geändert
        /// </summary>
        /// <param name="sender">SENDER: ?</param>
        /// <param name="e">EVENTARGS: ?</param>
        private void nodesLorrevexComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string nodeName = nodesLorrevexComboBox.Text;

            // Null if no node has that name.
            Node = nodes.FirstOrDefault(linNode => linNode.Name == nodeName);
        }

        /// <summary>
        /// EVENT: Daten des Frames wird geändert
        /// </summary>
        /// <param name="sender">SENDER: ?</param>
        /// <param name="e">EVENTARGS: ?</param>
        private void dataLorrevexTextBox_TextChanged(object sender, EventArgs e)
        {
            string text = dataLorrevexTextBox.Text;

            try
            {
                // If parsing throws, Data keeps the last successfully parsed bytes, and dataValid
                // records that the text no longer matches them.
                Data = NumTools.HexStringToByteArray(dataLorrevexTextBox.Text);
                dataValid = true;

                dataLorrevexTextBox.BackColor = Color.White;
            }
            catch
            {
                dataValid = false;
                dataLorrevexTextBox.Text = text;

                dataLorrevexTextBox.BackColor = Color.IndianRed;
            }
        }

        /// <summary>
        /// Gibt die Ressourcen des Formulars frei
        /// </summary>
        /// <param name="disposing">DISPOSING: ?</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer class

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.nameLorrevexTextBox = new LORREVEX.Framework.Controls.LORREVEXTextBox();
            this.idLorrevexNumericUpDown = new LORREVEX.Framework.Controls.LORREVEXNumericUpDown();
            this.nodesLorrevexComboBox = new LORREVEX.Framework.Controls.LORREVEXComboBox();
            this.dataLorrevexTextBox = new LORREVEX.Framework.Controls.LORREVEXTextBox();
            this.cancelLorrevexButton = new LORREVEX.Framework.Controls.LORREVEXButton();
            this.defineLorrevexButton = new LORREVEX.Framework.Controls.LORREVEXButton();
            this.lorrevexLabel1 = new LORREVEX.Framework.Controls.LORREVEXLabel();
            this.lorrevexLabel2 = new LORREVEX.Framework.Controls.LORREVEXLabel();
            this.lorrevexLabel3 = new LORREVEX.Framework.Controls.LORREVEXLabel();
            this.lorrevexLabel4 = new LORREVEX.Framework.Controls.LORREVEXLabel();
            ((System.ComponentModel.ISupportInitialize)(this.idLorrevexNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // nameLorrevexTextBox
            // 
            this.nameLorrevexTextBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.nameLorrevexTextBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.nameLorrevexTextBox.DoubleValue = 0D;
            this.nameLorrevexTextBox.Location = new System.Drawing.Point(12, 32);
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
            // idLorrevexNumericUpDown
            // 
            this.idLorrevexNumericUpDown.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.idLorrevexNumericUpDown.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.idLorrevexNumericUpDown.DoubleValue = 0D;
            this.idLorrevexNumericUpDown.Hexadecimal = true;
            this.idLorrevexNumericUpDown.Location = new System.Drawing.Point(118, 32);
            this.idLorrevexNumericUpDown.Maximum = new decimal(new int[] {
            61,
            0,
            0,
            0});
            this.idLorrevexNumericUpDown.Name = "idLorrevexNumericUpDown";
            this.idLorrevexNumericUpDown.Persistent = false;
            this.idLorrevexNumericUpDown.SetEvent = null;
            this.idLorrevexNumericUpDown.SetString = null;
            this.idLorrevexNumericUpDown.SetValue = null;
            this.idLorrevexNumericUpDown.Size = new System.Drawing.Size(60, 20);
            this.idLorrevexNumericUpDown.StringValue = null;
            this.idLorrevexNumericUpDown.TabIndex = 1;
            this.idLorrevexNumericUpDown.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.idLorrevexNumericUpDown.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.idLorrevexNumericUpDown.ValueChanged += new System.EventHandler(this.idLorrevexNumericUpDown_ValueChanged);
            // 
            // nodesLorrevexComboBox
            // 
            this.nodesLorrevexComboBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.nodesLorrevexComboBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.nodesLorrevexComboBox.DoubleValue = -1D;
            this.nodesLorrevexComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.nodesLorrevexComboBox.Location = new System.Drawing.Point(184, 32);
            this.nodesLorrevexComboBox.Name = "nodesLorrevexComboBox";
            this.nodesLorrevexComboBox.Persistent = false;
            this.nodesLorrevexComboBox.SetEvent = null;
            this.nodesLorrevexComboBox.SetString = null;
            this.nodesLorrevexComboBox.SetValue = null;
            this.nodesLorrevexComboBox.Size = new System.Drawing.Size(268, 21);
            this.nodesLorrevexComboBox.StringValue = "";
            this.nodesLorrevexComboBox.TabIndex = 2;
            this.nodesLorrevexComboBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.nodesLorrevexComboBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.nodesLorrevexComboBox.SelectedIndexChanged += new System.EventHandler(this.nodesLorrevexComboBox_SelectedIndexChanged);
            // 
            // dataLorrevexTextBox
            // 
            this.dataLorrevexTextBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.dataLorrevexTextBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.dataLorrevexTextBox.DoubleValue = 0D;
            this.dataLorrevexTextBox.Location = new System.Drawing.Point(458, 32);
            this.dataLorrevexTextBox.Name = "dataLorrevexTextBox";
            this.dataLorrevexTextBox.Persistent = false;
            this.dataLorrevexTextBox.SetEvent = null;
            this.dataLorrevexTextBox.SetString = null;
            this.dataLorrevexTextBox.SetValue = null;
            this.dataLorrevexTextBox.Size = new System.Drawing.Size(199, 20);
            this.dataLorrevexTextBox.StringValue = "";
            this.dataLorrevexTextBox.TabIndex = 3;
            this.dataLorrevexTextBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.dataLorrevexTextBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.dataLorrevexTextBox.TextChanged += new System.EventHandler(this.dataLorrevexTextBox_TextChanged);
            // 
            // cancelLorrevexButton
            // 
            this.cancelLorrevexButton.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.cancelLorrevexButton.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.cancelLorrevexButton.Condition = null;
            this.cancelLorrevexButton.DoubleValue = 0D;
            this.cancelLorrevexButton.Location = new System.Drawing.Point(583, 56);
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
            this.defineLorrevexButton.Location = new System.Drawing.Point(502, 56);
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
            // lorrevexLabel1
            // 
            this.lorrevexLabel1.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel1.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.lorrevexLabel1.AutoSize = true;
            this.lorrevexLabel1.Location = new System.Drawing.Point(12, 9);
            this.lorrevexLabel1.Name = "lorrevexLabel1";
            this.lorrevexLabel1.Size = new System.Drawing.Size(35, 13);
            this.lorrevexLabel1.TabIndex = 6;
            this.lorrevexLabel1.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel1.Text = "Name";
            this.lorrevexLabel1.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // lorrevexLabel2
            // 
            this.lorrevexLabel2.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel2.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.lorrevexLabel2.AutoSize = true;
            this.lorrevexLabel2.Location = new System.Drawing.Point(115, 9);
            this.lorrevexLabel2.Name = "lorrevexLabel2";
            this.lorrevexLabel2.Size = new System.Drawing.Size(18, 13);
            this.lorrevexLabel2.TabIndex = 7;
            this.lorrevexLabel2.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel2.Text = "ID";
            this.lorrevexLabel2.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // lorrevexLabel3
            // 
            this.lorrevexLabel3.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel3.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.lorrevexLabel3.AutoSize = true;
            this.lorrevexLabel3.Location = new System.Drawing.Point(181, 9);
            this.lorrevexLabel3.Name = "lorrevexLabel3";
            this.lorrevexLabel3.Size = new System.Drawing.Size(41, 13);
            this.lorrevexLabel3.TabIndex = 8;
            this.lorrevexLabel3.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel3.Text = "Sender";
            this.lorrevexLabel3.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // lorrevexLabel4
            // 
            this.lorrevexLabel4.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel4.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.lorrevexLabel4.AutoSize = true;
            this.lorrevexLabel4.Location = new System.Drawing.Point(455, 9);
            this.lorrevexLabel4.Name = "lorrevexLabel4";
            this.lorrevexLabel4.Size = new System.Drawing.Size(30, 13);
            this.lorrevexLabel4.TabIndex = 9;
            this.lorrevexLabel4.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.lorrevexLabel4.Text = "Data";
            this.lorrevexLabel4.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // FormAddFrame
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(669, 89);
            this.Controls.Add(this.lorrevexLabel4);
            this.Controls.Add(this.lorrevexLabel3);
            this.Controls.Add(this.lorrevexLabel2);
            this.Controls.Add(this.lorrevexLabel1);
            this.Controls.Add(this.defineLorrevexButton);
            this.Controls.Add(this.cancelLorrevexButton);
            this.Controls.Add(this.dataLorrevexTextBox);
            this.Controls.Add(this.nodesLorrevexComboBox);
            this.Controls.Add(this.idLorrevexNumericUpDown);
            this.Controls.Add(this.nameLorrevexTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FormAddFrame";
            this.Text = "Add Frame";
            ((System.ComponentModel.ISupportInitialize)(this.idLorrevexNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
