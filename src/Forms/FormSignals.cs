/*
 * Shows the LIN signals of one LDF data set in a grid and lets both the user and a remote
 * interface read, set, define and delete them. The list currentValues and the grid rows are kept
 * in the same order, and SetSignals rebuilds both together after a signal is defined or a frame
 * changes. Edits in the Current column and remote SetSignal calls write the value into the signal,
 * then push that frame's new data to FormFrames by ID. Defining a signal pushes the whole frame
 * instead. Remote calls arrive through the overridden SetValue, GetValue, SetStream and GetStream,
 * keyed by the members of VirtualInterfaceNames.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Logger;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Tools;
using LORREVEX.Controlling;
using LORREVEX.Framework.Interface;
using LORREVEX.Model;
using LORREVEX.Options;

namespace LORREVEX.Forms
{
    /// <summary>
    /// Logger, GetAttribute and RegisterVirtualInterfaceName are not declared here and come from
    /// Card.
    /// </summary>
    public class FormSignals : Card
    {
        private readonly LinMainForm mainForm;
        private readonly FormFrames formFrames;
        /// <summary>
        /// Selects which entry of mainForm.ldfDataController this card works on.
        /// </summary>
        private readonly int index;

        /// <summary>
        /// Looked up on every access, so it follows whatever controller the main form holds at that
        /// index at that moment.
        /// </summary>
        public LDFDataController LDFDataController { get { return mainForm.ldfDataController[index]; } }

        /// <summary>
        /// Signals shown in the grid, in row order; AddLINData keeps their names unique, and every
        /// lookup in this class matches by Name.
        /// </summary>
        private List<LINSignal> currentValues = new List<LINSignal>();

        public FormSignals(LinMainForm mainForm, Logger logger, Trace trace, SignalsOptions signalsOptions, FormFrames formFrames, int index)
            : base(logger, trace, signalsOptions.CardName, signalsOptions)
        {
            this.mainForm = mainForm;
            this.formFrames = formFrames;
            this.index = index;
            
            // Must run before initilizeHeader, which adds columns to the grid created here.
            InitializeComponent();
            Text = signalsOptions.CardName;
            TabText = signalsOptions.CardName;

            initilizeHeader();

            // A change made by the user in the frames card rebuilds this grid so its rows show
            // fresh values.
            formFrames.FrameChangedByUser += FormFrames_FrameChangedByUser;
        }

        /// <summary>
        /// Names accepted by the remote interface: SetSignal and DeleteSignal are handled in
        /// SetValue, GetSignal in GetValue, GetSignalNames in GetStream and Define in SetStream.
        /// </summary>
        public enum VirtualInterfaceNames
        { 
            SetSignal, 
            GetSignal, 
            GetSignalNames,
            DeleteSignal,
            Define,
        }

        /// <summary>
        /// The field is replaced before the loop, so passing currentValues itself works: the loop
        /// walks the old list object while AddLINData fills the new one. A duplicate name in the
        /// input throws partway through, leaving only the rows added so far.
        /// </summary>
        public void SetSignals(List<LINSignal> pCurrentValues)
        {
            currentValues = new List<LINSignal>();
            signalsDataGridView.Rows.Clear();
            foreach (var currentValue in pCurrentValues)
            {
                AddLINData(currentValue);
            }
        }

        public void AddLINData(LINSignal currentValue)
        {
            // Duplicate names are rejected before anything changes, so the list and the grid stay
            // aligned.
            if (currentValues.Any(linData => linData.Name == currentValue.Name)) 
            {
                throw new Exception("Value is already in list");
            }
            currentValues.Add(currentValue);

            // The row gets its values before it is added: under Mono, Rows.Add(values) raises the
            // selection events, which read the name, frame and sender cells, before it sets them.
            var newRow = new DataGridViewRow();
            // ToListBoxItem supplies the cell values in column order; the rest of the class reads
            // name, frame, sender and current value from cells 0, 1, 2 and 6.
            newRow.CreateCells(signalsDataGridView, currentValue.ToListBoxItem());
            signalsDataGridView.Rows.Add(newRow);
            // AllowUserToAddRows is off, so the last row is the one just added. Columns 0 to 5
            // remain read-only from initilizeHeader, leaving Current as the cell to edit.
            signalsDataGridView.Rows[signalsDataGridView.Rows.Count - 1].ReadOnly = false;
        }

        /// <summary>
        /// Refreshes the Current cell of every signal belonging to frameName; a signal with no
        /// matching grid row makes getRowOfSignal throw.
        /// </summary>
        public void UpdateCurrentValue(string frameName)
        {
            foreach (var current in currentValues)
            {
                if (current.Frame.Name != frameName) continue;
                
                DataGridViewRow row = getRowOfSignal(current.Name);
                row.Cells[6].Value = current.GetCurrentValue();
            }
        }

        /// <summary>
        /// Every row is first reset to white, so only rows whose Name cell equals name stay
        /// highlighted, and an unknown name simply clears all marks.
        /// </summary>
        public void MarkSignals(string name)
        {
            foreach (DataGridViewRow row in signalsDataGridView.Rows)
            {
                row.DefaultCellStyle.BackColor = Color.White;
                if ((string)row.Cells[0].Value == name) row.DefaultCellStyle.BackColor = HighlightController.MarkColor;
            }
        }

        /// <summary>
        /// Same pattern as MarkSignals on the Frame column, so all signals of one frame are marked
        /// together.
        /// </summary>
        public void MarkFrames(string name)
        {
            foreach (DataGridViewRow row in signalsDataGridView.Rows)
            {
                row.DefaultCellStyle.BackColor = Color.White;
                if ((string)row.Cells[1].Value == name) row.DefaultCellStyle.BackColor = HighlightController.MarkColor;
            }
        }

        /// <summary>
        /// Same pattern on the Sender column.
        /// </summary>
        public void MarkNodes(string name)
        {
            foreach (DataGridViewRow row in signalsDataGridView.Rows)
            {
                row.DefaultCellStyle.BackColor = Color.White;
                if ((string)row.Cells[2].Value == name) row.DefaultCellStyle.BackColor = HighlightController.MarkColor;
            }
        }

        public DataGridView GetListView()
        {
            return signalsDataGridView;
        }

        /// <summary>
        /// Linear scan of the Name column; it throws instead of returning null when no row matches.
        /// </summary>
        private DataGridViewRow getRowOfSignal(string signalName)
        {
            for (int i = 0, count = signalsDataGridView.Rows.Count; i < count; i++)
            {
                if ((string)signalsDataGridView.Rows[i].Cells[0].Value == signalName)
                {
                    return signalsDataGridView.Rows[i];
                }
            }
            throw new Exception("Signal " + signalName + " could not be found");
        }

        /// <summary>
        /// This column order fixes the cell indexes used throughout: 0 Name, 1 Frame, 2 Sender, 6
        /// Current.
        /// </summary>
        private void initilizeHeader()
        {
            signalsDataGridView.Columns.Add("Name", "Name");
            signalsDataGridView.Columns.Add("Frame", "Frame");
            signalsDataGridView.Columns.Add("Sender", "Sender");
            signalsDataGridView.Columns.Add("StartIndex", "StartIndex");
            signalsDataGridView.Columns.Add("Size", "Size");
            signalsDataGridView.Columns.Add("Init", "Init");
            signalsDataGridView.Columns.Add("Current", "Current");

            signalsDataGridView.Columns[0].ReadOnly = true;
            signalsDataGridView.Columns[1].ReadOnly = true;
            signalsDataGridView.Columns[2].ReadOnly = true;
            signalsDataGridView.Columns[3].ReadOnly = true;
            signalsDataGridView.Columns[4].ReadOnly = true;
            signalsDataGridView.Columns[5].ReadOnly = true;
            // Current is the only column the user can edit, and signalsDataGridView_CellEndEdit
            // handles those edits.
            signalsDataGridView.Columns[6].ReadOnly = false;
        }

        /// <summary>
        /// Runs whenever a cell edit ends. Parsing uses Convert.ToUInt64, so text such as "-1" or
        /// "abc", or an emptied cell, throws; the catch logs it and calls CancelEdit. Example:
        /// typing 5 over a current value of 5 returns at the equality check and sends nothing.
        /// </summary>
        private void signalsDataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                int index = e.RowIndex;

                string signalName = (string)signalsDataGridView.Rows[index].Cells[0].Value;
                string value = signalsDataGridView.Rows[index].Cells[6].Value.ToString();
                
                // A row without a matching signal is ignored.
                LINSignal signal = currentValues.FirstOrDefault(signal0 => signal0.Name == signalName);
                if (signal == null) return;

                ulong currentValue = signal.GetCurrentValue();
                ulong remoteControlValue = Convert.ToUInt64(value);
                if (currentValue == remoteControlValue) return;

                signal.SetCurrentValue(remoteControlValue);
               
                // The ID-based update also puts the new frame data into a simulated slave's response.
                if (signal.Frame != null) formFrames.UpdateCurrentValue(signal.Frame.ID, signal.Frame.CurrentValue, false);
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);

                signalsDataGridView.CancelEdit();
            }
        }

        /// <summary>
        /// Passes the existing list to SetSignals to rebuild every row; exceptions are logged and
        /// not rethrown.
        /// </summary>
        private void FormFrames_FrameChangedByUser(object sender, EventArgs e)
        {
            try
            {

                SetSignals(currentValues);
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        /// <summary>
        /// Hands only the first signal with that name to the controller and then returns, and
        /// throws when none matches. Neither currentValues nor the grid is changed here.
        /// </summary>
        private void deleteSignal(string name)
        {
            foreach (var signal in currentValues.Where(signal => signal.Name == name))
            {
                LDFDataController.DeleteSignal(signal);
                return;
            }
            throw new Exception("Could not find signal");
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var cells = signalsDataGridView.SelectedCells;
                // Throws with nothing selected, so the catch logs it as an error and no
                // confirmation dialog appears.
                if (cells.Count == 0) throw new Exception("No signal selected");
                var dialogResult = MessageBox.Show("Are you sure you want to delete the selected signal?", "Delete signal", MessageBoxButtons.YesNo);
                if (dialogResult != DialogResult.Yes) return;

                // Only the row of the first selected cell is deleted, even when cells in several
                // rows are selected.
                var row = cells[0].RowIndex;
                string signalName = (string)signalsDataGridView.Rows[row].Cells[0].Value;
                deleteSignal(signalName);
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        private void defineToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // A null frame list becomes an empty one so the dialog still opens.
                var frames        = LDFDataController.GetAllFrames() ?? new List<LINFrame>();
                LINSignal signal  = null;

                var rows = signalsDataGridView.SelectedRows;
                // A signal is preloaded into the dialog only when exactly one whole row is
                // selected; otherwise the dialog opens without one.
                if (rows.Count == 1)
                {
                    string signalName = (string)rows[0].Cells[0].Value;
                    signal = currentValues.FirstOrDefault(s => s.Name == signalName);
                }
                var signalNames = currentValues.Select(currentValue => currentValue.Name).ToList();
                var frm = new FormAddSignal(frames, signalNames, signal) { StartPosition = FormStartPosition.CenterParent };
                frm.ShowDialog(this);
                if (!frm.WasOKClicked) return;
                
                addSignal(frm.SignalName, frm.Frame, frm.Value, frm.StartIndex, frm.SignalSize);
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        /// <summary>
        /// A new name creates a signal that takes its sender from the frame and is registered with
        /// the controller. An existing name is moved to the given frame, start index and size.
        /// Either way the value is set, the grid is rebuilt and the whole frame goes to FormFrames
        /// with true, whereas the ID-based calls elsewhere pass false.
        /// </summary>
        private void addSignal(string signalName, LINFrame frame, ulong value, int start, int size)
        {
            LINSignal signal = currentValues.FirstOrDefault(s => s.Name == signalName);
            if (signal == null)
            {
                signal = new LINSignal(signalName, frame.Sender, frame, start, size, value, null, null);
                LDFDataController.AddSignal(signal);
                currentValues.Add(signal);
            }
            else
            {
                signal.Frame       = frame;
                signal.StartIndex  = start;
                signal.Size        = size;
            }
            signal.SetCurrentValue(value);
            SetSignals(currentValues);
            formFrames.UpdateCurrentValue(signal.Frame, true);
        }

        /// <summary>
        /// Returns 1 when name is SetSignal or DeleteSignal and 0 otherwise; with query set it only
        /// returns that count and changes nothing. The attribute from GetAttribute is the signal
        /// name that SetSignal looks up.
        /// </summary>
        public override int SetValue(string name, string value, bool query, bool store)
        {
            int re         = 0;
            string attribut = GetAttribute(ref name);
            
            // Names outside the enum skip the switch, so Enum.Parse is reached only for its
            // members.
            if (NumTools.EnumContains(name, typeof(VirtualInterfaceNames)))

            switch ((VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name))
            {
                case VirtualInterfaceNames.SetSignal:
                    re++;
                    if (!query)
                    {
                        LINSignal signal = currentValues.FirstOrDefault(s => s.Name == attribut);
                        if (signal == null)
                        {
                            throw new Exception("Signal not found");
                        }
                        signal.SetCurrentValue(Convert.ToUInt64(value));


                        UpdateCurrentValue(signal.Frame.Name);
                        signal.SetCurrentValue(Convert.ToUInt64(value));
                        if (signal.Frame != null)
                        {
                            formFrames.UpdateCurrentValue(signal.Frame.ID, signal.Frame.CurrentValue, false);
                        }
                    }
                    break;
                // DeleteSignal takes the signal name from value, not from the attribute.
                case VirtualInterfaceNames.DeleteSignal:
                    re++;
                    if (!query)
                    {
                        deleteSignal(value);
                    }
                    break;
            }
            return re;
        }

        /// <summary>
        /// Define needs at least five strings: name, frame name, start index, size and value, and
        /// any further entries are ignored. Example: {"S1","F1","8","4","3"} adds or updates S1 in
        /// frame F1 at start 8 with size 4 and value 3. A bad number throws from Convert before
        /// addSignal makes any change.
        /// </summary>
        public override int SetStream(string name, string[] value, bool query, bool store)
        {
            int re = 0;
            if (NumTools.EnumContains(name, typeof(VirtualInterfaceNames)))
                switch ((VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name))
                {
                    case VirtualInterfaceNames.Define:
                        re++;
                        if (!query)
                        {
                            if (value.Length < 5)
                            {
                                throw new Exception("Five values expected: Name, Frame, Start, Size, Value");
                            }
                            string sname      = value[0];
                            var frames        = LDFDataController.GetAllFrames();
                            var frame         = frames.FirstOrDefault(f => f.Name == value[1]);
                            if (frame == null)
                            {
                                throw new Exception("Frame " + value[1] + " not found!");
                            }
                            int first         = Convert.ToInt32(value[2]);
                            int size          = Convert.ToInt32(value[3]);
                            ulong val         = Convert.ToUInt64(value[4]);

                            addSignal(sname, frame, val, first, size);

                        }
                        break;
                }
            return re;
        }

        /// <summary>
        /// value is an empty array unless GetSignalNames runs without query, in which case it lists
        /// the names in grid order.
        /// </summary>
        public override int GetStream(string name, out string[] value, bool query, bool stored)
        {
            int re       = 0;
            value        = new string[0];
            if (NumTools.EnumContains(name, typeof(VirtualInterfaceNames)))
                switch ((VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name))
                {
                    case VirtualInterfaceNames.GetSignalNames:
                        re++;
                        if (!query)
                        {
                            value = currentValues.Select(currentValue => currentValue.Name).ToArray();
                        }
                        break;
                }
            return re;
        }

        /// <summary>
        /// The signal's ulong value is widened to double for the interface, and above 2^53 a double
        /// cannot represent every integer exactly.
        /// </summary>
        public override int GetValue(string name, out double value, bool query, bool stored)
        {
            int re         = 0;
            value          = 0;
            // For GetSignal the attribute carries the signal name to look up.
            string attribut = GetAttribute(ref name);
            
            if (NumTools.EnumContains(name, typeof(VirtualInterfaceNames)))
            
            switch ((VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name))
            {
                case VirtualInterfaceNames.GetSignal:
                    re++;
                    if (!query)
                    {
                        LINSignal signal = currentValues.FirstOrDefault(currentValue => currentValue.Name == attribut);
                        if (signal == null)
                        {
                            throw new Exception("Signal not found");
                        }

                        value = signal.GetCurrentValue();
                    }    
                    break;
            }
            return re;
        }

        /// <summary>
        /// Registers every member name of VirtualInterfaceNames through the base class.
        /// </summary>
        public override void RegisterVirtualInterface()
        {
            RegisterVirtualInterfaceName(typeof (VirtualInterfaceNames));
        }

        /// <summary>
        /// Disposes the designer components only when called with disposing set, then lets the base
        /// class release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// The grid sits below the menu strip and stretches with the card. EditOnEnter starts
        /// editing as soon as a cell is entered, and the cell-edit handler and both menu handlers
        /// are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            signalsDataGridView = new DataGridView();
            menuStrip1          = new MenuStrip();
            defineToolStripMenuItem = new ToolStripMenuItem();
            deleteToolStripMenuItem = new ToolStripMenuItem();
            ((ISupportInitialize)(signalsDataGridView)).BeginInit();
            menuStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // signalsDataGridView
            // 
            signalsDataGridView.AllowUserToAddRows    = false;
            signalsDataGridView.AllowUserToDeleteRows = false;
            signalsDataGridView.Anchor                = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;
            signalsDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            signalsDataGridView.EditMode              = DataGridViewEditMode.EditOnEnter;
            signalsDataGridView.Location              = new Point(0, 27);
            signalsDataGridView.Name                  = "signalsDataGridView";
            signalsDataGridView.Size                  = new Size(542, 240);
            signalsDataGridView.TabIndex              = 0;
            signalsDataGridView.CellEndEdit          += signalsDataGridView_CellEndEdit;
            // 
            // menuStrip1
            // 
            menuStrip1.Items.AddRange(new ToolStripItem[] { defineToolStripMenuItem, deleteToolStripMenuItem });
            menuStrip1.Location = new Point(0, 0);
            menuStrip1.Name     = "menuStrip1";
            menuStrip1.Size     = new Size(542, 24);
            menuStrip1.TabIndex = 3;
            menuStrip1.Text     = "menuStrip1";
            // 
            // defineToolStripMenuItem
            // 
            defineToolStripMenuItem.Name = "defineToolStripMenuItem";
            defineToolStripMenuItem.Size = new Size(53, 20);
            defineToolStripMenuItem.Text = "Define";
            defineToolStripMenuItem.Click += defineToolStripMenuItem_Click;
            // 
            // deleteToolStripMenuItem
            // 
            deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            deleteToolStripMenuItem.Size = new Size(52, 20);
            deleteToolStripMenuItem.Text = "Delete";
            deleteToolStripMenuItem.Click += deleteToolStripMenuItem_Click;
            // 
            // FormSignals
            //  
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(542, 267);
            Controls.Add(menuStrip1);
            Controls.Add(signalsDataGridView);
            Name       = "FormSignals";
            TabText    = "Signals";
            Text       = "Signals";
           ((ISupportInitialize)(signalsDataGridView)).EndInit();
            menuStrip1.ResumeLayout(false);
            menuStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        /// <summary>
        /// Created in InitializeComponent; its columns are added afterwards by initilizeHeader.
        /// </summary>
        private DataGridView signalsDataGridView;
        private IContainer components = null;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem defineToolStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
    }
}
