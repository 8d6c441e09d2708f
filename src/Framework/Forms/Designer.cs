using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LORREVEX.Framework.Designer;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Lays out the controls of one user screen. A control type picked in the toolbox is placed by
    /// a click on the design area; a click selects a control, dragging moves it, dragging the
    /// square at its lower right corner resizes it, Delete removes it. The property grid edits the
    /// selected control, the box above it its name. Save writes the controls to the user screen and its
    /// options. The toolbox reads Toolbox.xml beside the program data when there is one.
    /// </summary>
    public class Designer : Form
    {
        private const int GripSize = 8;

        private readonly Logger.Logger logger;
        private readonly UserScreen userScreen;
        private readonly ToolStripMenuItem menuItem;
        private readonly Toolbox toolbox = new Toolbox { Dock = DockStyle.Left, Width = 200 };
        private readonly Panel surface = new Panel { Dock = DockStyle.Fill, BorderStyle = BorderStyle.Fixed3D };
        private readonly PropertyGrid propertyGrid = new PropertyGrid { Dock = DockStyle.Fill };
        private readonly TextBox nameTextBox = new TextBox { Dock = DockStyle.Top, Enabled = false };
        private Control selected;
        private Point dragOffset;
        private bool dragging;
        private bool resizing;
        private bool modified;

        public Designer(Logger.Logger logger, UserScreen userScreen, ToolStripMenuItem menuItem, ScriptEngine scriptEngine, Type[] userControls, Program program)
        {
            this.logger = logger;
            this.userScreen = userScreen;
            this.menuItem = menuItem;
            Text = "Designer - " + userScreen.Text;
            Size = new Size(1000, 700);
            KeyPreview = true;

            var toolStrip = new ToolStrip();
            toolStrip.Items.Add("Save", null, (sender, e) => Save());
            toolStrip.Items.Add("Delete", null, (sender, e) => DeleteSelected());
            nameTextBox.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter) RenameSelected();
            };
            nameTextBox.Leave += (sender, e) => RenameSelected();
            var propertyPanel = new Panel { Dock = DockStyle.Right, Width = 280 };
            propertyPanel.Controls.Add(propertyGrid);
            propertyPanel.Controls.Add(nameTextBox);
            propertyPanel.Controls.Add(new Label { Text = "Name", Dock = DockStyle.Top, Height = 18 });
            Controls.Add(surface);
            Controls.Add(propertyPanel);
            Controls.Add(toolbox);
            Controls.Add(toolStrip);

            surface.MouseDown += DesignMouseDown;
            surface.MouseMove += DesignMouseMove;
            surface.MouseUp += DesignMouseUp;
            surface.Paint += SurfacePaint;
            toolbox.AfterSelect += (sender, e) => surface.Cursor = toolbox.SelectedItem != null ? Cursors.Cross : Cursors.Default;
            propertyGrid.PropertyValueChanged += (sender, e) =>
            {
                modified = true;
                surface.Invalidate();
            };

            string filePath = program == null ? null : Path.Combine(program.DataPath, "Toolbox.xml");
            toolbox.FilePath = File.Exists(filePath) ? filePath : null;
            var toolboxXmlManager = new ToolboxXmlManager(toolbox, userControls, program);
            toolbox.ToolboxTabs = toolboxXmlManager.PopulateToolboxInfo();
            if (toolbox.ToolboxTabs == null)
            {
                logger?.Log(GetType().ToString(), LogLevel.Warning, "Toolbox file not read: " + toolbox.FilePath);
                toolbox.FilePath = null;
                toolbox.ToolboxTabs = toolboxXmlManager.PopulateToolboxInfo();
            }

            foreach (Control control in UserScreen.CreateControls(userScreen.GetContent(), logger))
            {
                AddDesignControl(control);
            }
            if (menuItem != null)
            {
                menuItem.Enabled = false;
            }
        }

        /// <summary>
        /// Places a new control of that type at location (design area coordinates), in front of
        /// the others, named after its type ("lorrevexButton1", "textBox2" …), and selects it.
        /// </summary>
        public Control AddControl(Type type, Point location)
        {
            Control control = UserScreen.CreateControl(type);
            // The leading capitals become small, but the one that starts the next word.
            int capitals = type.Name.TakeWhile(char.IsUpper).Count();
            if (capitals > 1 && capitals < type.Name.Length && char.IsLower(type.Name[capitals]))
            {
                capitals--;
            }
            string name = type.Name.Substring(0, Math.Max(1, capitals)).ToLowerInvariant() + type.Name.Substring(Math.Max(1, capitals));
            int number = 1;
            while (surface.Controls.ContainsKey(name + number))
            {
                number++;
            }
            control.Name = name + number;
            if (control is ButtonBase || control is Label || control is GroupBox)
            {
                control.Text = control.Name;
            }
            if (control.Width < GripSize || control.Height < GripSize)
            {
                // Controls without a default size (e.g. the shapes) get one that can be seen.
                control.Size = new Size(100, 60);
            }
            control.Location = location;
            AddDesignControl(control);
            control.BringToFront();
            SelectControl(control);
            modified = true;
            return control;
        }

        /// <summary>
        /// Writes the controls into the user screen and its options.
        /// </summary>
        public void Save()
        {
            userScreen.SetContent(UserScreen.ToContent(surface.Controls.Cast<Control>()));
            modified = false;
        }

        /// <summary>
        /// Closes the designer without asking; unsaved changes are dropped.
        /// </summary>
        public void Deinitialize()
        {
            modified = false;
            Close();
            Dispose();
        }

        private void AddDesignControl(Control control)
        {
            surface.Controls.Add(control);
            AddMouseHandlers(control);
        }

        private void AddMouseHandlers(Control control)
        {
            control.MouseDown += DesignMouseDown;
            control.MouseMove += DesignMouseMove;
            control.MouseUp += DesignMouseUp;
            foreach (Control child in control.Controls)
            {
                AddMouseHandlers(child);
            }
        }

        private void SelectControl(Control control)
        {
            selected = control;
            propertyGrid.SelectedObject = control;
            nameTextBox.Text = control?.Name ?? string.Empty;
            nameTextBox.Enabled = control != null;
            surface.Invalidate();
        }

        private void DeleteSelected()
        {
            if (selected != null)
            {
                Control control = selected;
                SelectControl(null);
                control.Dispose();
                modified = true;
            }
        }

        /// <summary>
        /// An empty name or one another control has already is refused.
        /// </summary>
        private void RenameSelected()
        {
            string name = nameTextBox.Text.Trim();
            if (selected == null || name == selected.Name)
            {
                return;
            }
            if (name.Length == 0 || surface.Controls.ContainsKey(name))
            {
                nameTextBox.Text = selected.Name;
                return;
            }
            selected.Name = name;
            modified = true;
        }

        private System.Drawing.Rectangle GripRectangle()
        {
            return new System.Drawing.Rectangle(selected.Right - GripSize / 2, selected.Bottom - GripSize / 2, GripSize, GripSize);
        }

        private Point ToSurface(object sender, MouseEventArgs e)
        {
            return sender == surface ? e.Location : surface.PointToClient(((Control)sender).PointToScreen(e.Location));
        }

        private void DesignMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            try
            {
                Point point = ToSurface(sender, e);
                ToolboxItem item = toolbox.SelectedItem;
                if (item != null && sender == surface)
                {
                    toolbox.SelectedNode = null;
                    surface.Cursor = Cursors.Default;
                    AddControl(item.Type, point);
                }
                else if (selected != null && GripRectangle().Contains(point))
                {
                    resizing = true;
                }
                else
                {
                    var control = (Control)sender;
                    while (control != surface && control.Parent != surface)
                    {
                        control = control.Parent;
                    }
                    SelectControl(control == surface ? null : control);
                    dragging = selected != null;
                    dragOffset = dragging ? new Point(point.X - selected.Left, point.Y - selected.Top) : Point.Empty;
                }
            }
            catch (Exception ex)
            {
                logger?.Log(GetType().ToString(), LogLevel.Error, ex);
            }
        }

        private void DesignMouseMove(object sender, MouseEventArgs e)
        {
            if (selected == null || !(dragging || resizing))
            {
                return;
            }
            Point point = ToSurface(sender, e);
            if (resizing)
            {
                selected.Size = new Size(Math.Max(GripSize, point.X - selected.Left), Math.Max(GripSize, point.Y - selected.Top));
            }
            else
            {
                selected.Location = new Point(point.X - dragOffset.X, point.Y - dragOffset.Y);
            }
            modified = true;
            surface.Invalidate();
        }

        private void DesignMouseUp(object sender, MouseEventArgs e)
        {
            if (dragging || resizing)
            {
                propertyGrid.Refresh();
            }
            dragging = false;
            resizing = false;
        }

        private void SurfacePaint(object sender, PaintEventArgs e)
        {
            if (selected != null)
            {
                System.Drawing.Rectangle frame = selected.Bounds;
                frame.Inflate(2, 2);
                using (var pen = new Pen(Color.Blue) { DashStyle = DashStyle.Dash })
                {
                    e.Graphics.DrawRectangle(pen, frame);
                }
                e.Graphics.FillRectangle(Brushes.Blue, GripRectangle());
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Delete && !propertyGrid.ContainsFocus && !nameTextBox.Focused)
            {
                DeleteSelected();
                e.Handled = true;
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (modified && e.CloseReason == CloseReason.UserClosing)
            {
                DialogResult result = MessageBox.Show(this, "Save the changes of " + userScreen.Text + "?", Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
                else if (result == DialogResult.Yes)
                {
                    Save();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && menuItem != null)
            {
                menuItem.Enabled = true;
            }
            base.Dispose(disposing);
        }
    }
}
