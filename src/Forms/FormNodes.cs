/*
 * Shows a list of LIN nodes in a grid and lets the user or the virtual interface read and change
 * per-node values. SetNodes keeps the node list in linNodes and rebuilds one row per node, with a
 * Simulate checkbox on every non-master row. A click on that checkbox, or a Simulate write through
 * SetValue, updates the node and raises SimulatedNodeChanged. GetStream, GetValue and SetValue
 * look up node data in linNodes by name. Their non-query paths, and any checkbox click, need
 * SetNodes to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LORREVEX.Controlling;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Logger;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Tools;
using LORREVEX.Model;
using LORREVEX.Options;

namespace LORREVEX.Forms
{
    public partial class FormNodes : Card
    {
        /// <summary>
        /// Handlers receive the node whose Simulate flag was just changed, wrapped in
        /// SimulationModeEventArgs.
        /// </summary>
        public delegate void SimulationModeEventHandler(SimulationModeEventArgs args);

        /// <summary>
        /// Holds the list passed to SetNodes by reference, so every Simulate and attribute write
        /// below changes the caller's node objects. It is null until SetNodes runs.
        /// </summary>
        private List<LINNode> linNodes;

        public FormNodes(Logger logger, Trace trace, NodesOptions nodesOptions)
            : base(logger, trace, nodesOptions.CardName, nodesOptions)
        {
            // Runs first because it creates nodesDataGridView, which initilizeHeader needs.
            InitializeComponent();

            this.Text = nodesOptions.CardName;
            this.TabText = nodesOptions.CardName;

            // Adds the three columns before any rows, because SetNodes builds rows of exactly
            // three cells.
            this.initilizeHeader();
        }

        public event SimulationModeEventHandler SimulatedNodeChanged;

        /// <summary>
        /// Builds the columns at fixed positions: 0 is the name, 1 the master flag and 2 Simulate.
        /// MarkNodes and the click handler depend on these indices.
        /// </summary>
        private void initilizeHeader()
        {
            this.nodesDataGridView.Columns.Add("Name", "Name");
            this.nodesDataGridView.Columns.Add("IsMaster", "IsMaster");

            // Sets the column's default cell type to a checkbox. Master rows replace it with a
            // text cell in SetNodes.
            DataGridViewCheckBoxColumn simulate = new DataGridViewCheckBoxColumn
            {
                HeaderText = "Simulate",
                TrueValue = true,
                FalseValue = false,
                ThreeState = false,
                ValueType = typeof(bool)
            };
            this.nodesDataGridView.Columns.Add(simulate);
        }


        /// <summary>
        /// Returns the live grid rather than a copy, so callers can change rows and styles
        /// directly.
        /// </summary>
        public DataGridView GetListView()
        {
            return this.nodesDataGridView;
        }

        /// <summary>
        /// Resets every row to white and then colours each row whose first cell equals name.
        /// Duplicate names colour several rows, and a name with no match leaves the whole grid
        /// white.
        /// </summary>
        public void MarkNodes(string name)
        {
            foreach (DataGridViewRow row in this.nodesDataGridView.Rows)
            {
                row.DefaultCellStyle.BackColor = System.Drawing.Color.White;

                if ((string)row.Cells[0].Value == name)
                {
                    row.DefaultCellStyle.BackColor = HighlightController.MarkColor;
                }
            }
        }

        /// <summary>
        /// The first string from ToGridViewItem fills column 0, which the click handler reads as
        /// the node name. This string must therefore match LINNode.Name.
        /// </summary>
        public void SetNodes(List<LINNode> nodes)
        {
            this.linNodes = nodes;
            // Clearing first means repeated calls, such as the one in SetValue, replace the rows
            // instead of adding duplicates.
            this.nodesDataGridView.Rows.Clear();

            foreach (LINNode linNode in nodes)
            {
                string[] nodeStrings = linNode.ToGridViewItem();

                DataGridViewRow row = new DataGridViewRow();
                foreach (DataGridViewTextBoxCell cell in nodeStrings.Select(s => new DataGridViewTextBoxCell { Value = s }))
                {
                    row.Cells.Add(cell);
                }

                // Add a Simulate checkbox if not master node
                DataGridViewCell simulatedCell;
                // Master rows get a "-" text cell, so the type check in the click handler ignores
                // clicks on them.
                if (linNode.IsMaster)
                {
                    simulatedCell = new DataGridViewTextBoxCell { Value = "-" };
                }
                else
                {
                    DataGridViewCheckBoxCell checkBoxCell = new DataGridViewCheckBoxCell();

                    // Starts from the node's current flag. The other settings repeat the column's
                    // two-state bool setup for this cell.
                    checkBoxCell.Value = linNode.Simulate;
                    checkBoxCell.TrueValue = true;
                    checkBoxCell.FalseValue = false;
                    checkBoxCell.ThreeState = false;
                    checkBoxCell.ValueType = typeof(bool);

                    simulatedCell = checkBoxCell;
                }
                row.Cells.Add(simulatedCell);

                this.nodesDataGridView.Rows.Add(row);
            }
        }

        /// <summary>
        /// The designer makes the grid ReadOnly, so a checkbox never toggles by itself and this
        /// handler flips it. A header click gives RowIndex -1, which throws when indexed and is
        /// then logged by the catch below.
        /// </summary>
        private void nodesLorrevexDataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // Reacts only to the Simulate column, and only where that cell is a checkbox,
                // which excludes master rows.
                if (e.ColumnIndex != 2 || this.nodesDataGridView.Rows[e.RowIndex].Cells[2].GetType() != typeof(DataGridViewCheckBoxCell))
                {
                    return;
                }

                DataGridViewCheckBoxCell checkBox = (DataGridViewCheckBoxCell)this.nodesDataGridView.Rows[e.RowIndex].Cells[2];

                // ToggleValue
                object newValue = Equals(checkBox.Value, checkBox.TrueValue) ? checkBox.FalseValue : checkBox.TrueValue;
                // For example, a Value of true becomes FalseValue (false) and false becomes
                // TrueValue (true).
                this.nodesDataGridView.Rows[e.RowIndex].Cells[2].Value = newValue;

                // Find node
                string nodeName = (string)this.nodesDataGridView.Rows[e.RowIndex].Cells[0].Value;
                // Matches on the displayed name. With duplicate names, the first node in list
                // order is taken.
                LINNode linNode = this.linNodes.FirstOrDefault(node => node.Name == nodeName);
                if (linNode != null) linNode.Simulate = (bool)newValue;

                // Raised after the node is updated, so handlers see the new Simulate value.
                this.SimulatedNodeChanged?.Invoke(new SimulationModeEventArgs(linNode));
            }
            catch (Exception ex)
            {
                // Logs the exception and then its stack trace as a separate entry. Nothing is
                // rethrown, so a failed click leaves the form running.
                this.Logger.Log(this.GetType().ToString(), LogLevel.Error, ex);
                this.Logger.Log(this.GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        /// <summary>
        /// Each member name is the exact string matched by the overrides below. GetNodeNames is
        /// handled only by GetStream, and the other five only by GetValue and SetValue.
        /// </summary>
        public enum VirtualInterfaceNames
        {
            GetNodeNames,
            Simulate,
            NAD,
            StMin,
            P2Min,
            P2Max
        }

        /// <summary>
        /// Returns 1 when name is handled here and 0 otherwise. With query set, it only reports
        /// support, leaves value empty and does not touch linNodes.
        /// </summary>
        public override int GetStream(string name, out string[] value, bool query, bool stored)
        {
            int count = 0;
            value = new string[] { };

            // Unknown names fail this check and return 0 without reaching Enum.Parse, which throws
            // on names it does not know.
            bool contains = NumTools.EnumContains(name, typeof(VirtualInterfaceNames));
            if (contains)
            {
                VirtualInterfaceNames enumName = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);

                switch (enumName)
                {
                    case VirtualInterfaceNames.GetNodeNames:
                        {
                            count++;
                            if (!query)
                            {
                                // Names come out in list order, including any duplicates.
                                value = this.linNodes.Select(currentValue => currentValue.Name).ToArray();
                            }
                        } break;
                }
            }

            return count;
        }

        /// <summary>
        /// Each handled name adds 1 to the return value. With query set, no node is read and value
        /// stays 0. A matching name with no such node throws instead of returning 0.
        /// </summary>
        public override int GetValue(string name, out double value, bool query, bool stored)
        {
            int count = 0;
            // GetAttribute takes name by ref, and its result is used as the node name. The name
            // left afterwards is what gets matched against VirtualInterfaceNames, so this call
            // must come first.
            string nodeName = GetAttribute(ref name);
            value = 0d;

            bool contains = NumTools.EnumContains(name, typeof(VirtualInterfaceNames));
            if (contains)
            {
                switch ((VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name))
                {
                    case VirtualInterfaceNames.Simulate:
                        {
                            count++;
                            if (!query)
                            {
                                LINNode node = this.linNodes.FirstOrDefault(linNode => linNode.Name == nodeName);
                                if(node == null)
                                {
                                    throw new Exception("Could not find node " + nodeName);
                                }
                                // The flag is reported as a number: 1 for simulated, 0 for not.
                                value = (node.Simulate) ? 1 : 0;

                            }
                        } break;
                    case VirtualInterfaceNames.NAD:
                        {
                            count++;
                            if (!query)
                            {
                                LINNode node = this.linNodes.FirstOrDefault(linNode => linNode.Name == nodeName);

                                if (node == null)
                                {
                                    throw new Exception("Could not find node " + nodeName);
                                }

                                LINNodeAttribute nodeAttribute = node.LinNodeAttribute;

                                // Gives -1 when the node has no attribute object, otherwise the
                                // result of GetNAD.
                                value = nodeAttribute?.GetNAD() ?? -1;
                            }
                        } break;
                    case VirtualInterfaceNames.StMin:
                        {
                            count++;
                            if (!query)
                            {
                                LINNode node = this.linNodes.FirstOrDefault(linNode => linNode.Name == nodeName);
                                if (node == null)
                                {
                                    throw new Exception("Could not find node " + nodeName);
                                }

                                LINNodeAttribute nodeAttribute = node.LinNodeAttribute;

                                // StMin, P2Min and P2Max are returned as the attribute's stored
                                // numbers, widened to double.
                                value = nodeAttribute.STMin;
                            }
                        } break;
                    case VirtualInterfaceNames.P2Min:
                        {
                            count++;
                            if (!query)
                            {
                                LINNode node = this.linNodes.FirstOrDefault(linNode => linNode.Name == nodeName);
                                if (node == null)
                                {
                                    throw new Exception("Could not find node " + nodeName);
                                }

                                LINNodeAttribute nodeAttribute = node.LinNodeAttribute;

                                value = nodeAttribute.P2Min;
                            }
                        } break;
                    case VirtualInterfaceNames.P2Max:
                        {
                            count++;
                            if (!query)
                            {
                                LINNode node = this.linNodes.FirstOrDefault(linNode => linNode.Name == nodeName);
                                if (node == null)
                                {
                                    throw new Exception("Could not find node " + nodeName);
                                }

                                LINNodeAttribute nodeAttribute = node.LinNodeAttribute;

                                value = nodeAttribute.P2Max;
                            }
                        } break;
                }
            }

            return count;
        }

        /// <summary>
        /// Parses the text with Convert.ToInt32, which throws FormatException on non-integer text.
        /// Like an unknown node, that exception goes to the caller because nothing here catches it.
        /// With query set, it only counts the name and changes nothing.
        /// </summary>
        public override int SetValue(string name, string value, bool query, bool store)
        {
            int count = 0;
            // Splits the node name off the same way as GetValue, before the enum check.
            string nodeName = GetAttribute(ref name);

            bool contains = NumTools.EnumContains(name, typeof(VirtualInterfaceNames));
            if (contains)
            {
                switch ((VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name))
                {
                    case VirtualInterfaceNames.Simulate:
                        {
                            count++;
                            if (!query)
                            {
                                // Any non-zero integer counts as simulated: "1" and "5" give true,
                                // and "0" gives false.
                                bool isSimulated = Convert.ToInt32(value) != 0;

                                LINNode node = this.linNodes.FirstOrDefault(linNode => linNode.Name == nodeName);
                                if (node == null)
                                {
                                    throw new Exception("Could not find node " + nodeName);
                                }
                                
                                node.Simulate = isSimulated;

                                // The grid is rebuilt so the checkbox shows the new value, and the
                                // card is told as after a click in the grid.
                                this.SetNodes(this.linNodes);
                                this.SimulatedNodeChanged?.Invoke(new SimulationModeEventArgs(node));
                            }
                        } break;
                    case VirtualInterfaceNames.NAD:
                        {
                            count++;
                            if (!query)
                            {
                                LINNode node = this.linNodes.FirstOrDefault(linNode => linNode.Name == nodeName);
                                if (node == null)
                                {
                                    throw new Exception("Could not find node " + nodeName);
                                }

                                // The write goes to ConfiguredNad, while GetValue reports NAD
                                // through GetNAD.
                                node.LinNodeAttribute.ConfiguredNad = Convert.ToInt32(value);
                            }
                        } break;
                    case VirtualInterfaceNames.StMin:
                        {
                            count++;
                            if (!query)
                            {
                                LINNode node = this.linNodes.FirstOrDefault(linNode => linNode.Name == nodeName);
                                if (node == null)
                                {
                                    throw new Exception("Could not find node " + nodeName);
                                }

                                // Stored as an int. The P2Min and P2Max cases below work the same
                                // way.
                                node.LinNodeAttribute.STMin = Convert.ToInt32(value);
                            }
                        } break;
                    case VirtualInterfaceNames.P2Min:
                        {
                            count++;
                            if (!query)
                            {
                                LINNode node = this.linNodes.FirstOrDefault(linNode => linNode.Name == nodeName);
                                if (node == null)
                                {
                                    throw new Exception("Could not find node " + nodeName);
                                }

                                node.LinNodeAttribute.P2Min = Convert.ToInt32(value);
                            }
                        } break;
                    case VirtualInterfaceNames.P2Max:
                        {
                            count++;
                            if (!query)
                            {
                                LINNode node = this.linNodes.FirstOrDefault(linNode => linNode.Name == nodeName);
                                if (node == null)
                                {
                                    throw new Exception("Could not find node " + nodeName);
                                }

                                node.LinNodeAttribute.P2Max = Convert.ToInt32(value);
                            }
                        } break;
                }
            }

            return count;
        }

        /// <summary>
        /// Registers every VirtualInterfaceNames member with the base card, so these names are
        /// accepted by the overrides above.
        /// </summary>
        public override void RegisterVirtualInterface()
        {
            this.RegisterVirtualInterfaceName(typeof(VirtualInterfaceNames));
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on an explicit Dispose, then lets the base
            // class release its own resources.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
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
            this.nodesDataGridView = new LORREVEXDataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.nodesDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // nodesDataGridView
            // 
            this.nodesDataGridView.AllowUserToAddRows = false;
            this.nodesDataGridView.AllowUserToDeleteRows = false;
            this.nodesDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.nodesDataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.nodesDataGridView.Location = new System.Drawing.Point(0, 0);
            this.nodesDataGridView.MultiSelect = false;
            this.nodesDataGridView.Name = "nodesDataGridView";
            this.nodesDataGridView.ReadOnly = true;
            this.nodesDataGridView.Size = new System.Drawing.Size(292, 267);
            this.nodesDataGridView.TabIndex = 1;
            this.nodesDataGridView.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.nodesLorrevexDataGridView_CellClick);
            // 
            // FormNodes
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 267);
            this.Controls.Add(this.nodesDataGridView);
            this.Name = "FormNodes";
            this.TabText = "FormNodes";
            this.Text = "FormNodes";
            ((System.ComponentModel.ISupportInitialize)(this.nodesDataGridView)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        #region Fields

        /// <summary>
        /// Declared as a plain DataGridView but created in InitializeComponent as a
        /// LORREVEXDataGridView.
        /// </summary>
        private System.Windows.Forms.DataGridView nodesDataGridView;
        private System.ComponentModel.IContainer components = null;

        #endregion

    }
}
