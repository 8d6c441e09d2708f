using System;
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.WinFormsUI.Docking;

namespace LORREVEX.Framework.Forms
{
    public partial class MainForm
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private static ToolStripMenuItem MenuItem(string text, EventHandler click, params ToolStripItem[] items)
        {
            ToolStripMenuItem menuItem = new ToolStripMenuItem(text);
            if (click != null)
            {
                menuItem.Click += click;
            }
            menuItem.DropDownItems.AddRange(items);
            return menuItem;
        }

        /// <summary>
        /// Builds the menus, the status strip, the dock panel, the timers, the notify icon and the
        /// please-wait panel, and wires them to their handlers.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            SuspendLayout();

            saveToolStripMenuItem = MenuItem("Save", SaveToolStripMenuItemClick);
            saveToolStripMenuItem.ShortcutKeys = Keys.Control | Keys.S;
            saveAsToolStripMenuItem = MenuItem("Save as...", SaveAsToolStripMenuItemClick);
            loadToolStripMenuItem = MenuItem("Load...", LoadToolStripMenuItemClick);
            toolStripMenuItem16 = new ToolStripSeparator();
            presetsToolStripMenuItem = MenuItem("Presets", null);
            loadWindowPositionToolStripMenuItem = MenuItem("Load window positions...", ImportToolStripMenuItemClick);
            restoreToolStripMenuItem = MenuItem("Restore...", RestoreToolStripMenuItemClick);
            toolStripMenuItem3 = new ToolStripSeparator();
            importToolStripMenuItem = MenuItem("Import", null);
            exportToolStripMenuItem = MenuItem("Export", null);
            hideSpaceToolStripMenuItem = new ToolStripSeparator();
            hideToolStripMenuItem = MenuItem("Hide", HideToolStripMenuItemClick);
            toolStripMenuItem4 = new ToolStripSeparator();
            exitToolStripMenuItem = MenuItem("Exit", ExitToolStripMenuItemClick);
            projectToolStripMenuItem = MenuItem("Project", null, saveToolStripMenuItem, saveAsToolStripMenuItem, loadToolStripMenuItem, toolStripMenuItem16,
                presetsToolStripMenuItem, loadWindowPositionToolStripMenuItem, restoreToolStripMenuItem, toolStripMenuItem3, importToolStripMenuItem,
                exportToolStripMenuItem, hideSpaceToolStripMenuItem, hideToolStripMenuItem, toolStripMenuItem4, exitToolStripMenuItem);

            optionsToolStripMenuItem = MenuItem("Options...", OptionsToolStripMenuItemClick);
            toolStripMenuItem7 = new ToolStripSeparator();
            localToolStripMenuItem = MenuItem("Local", LocalToolStripMenuItemClick);
            remoteToolStripMenuItem = MenuItem("Remote", RemoteToolStripMenuItemClick);
            toolStripMenuItem2 = new ToolStripSeparator();
            registerCOMServerToolStripMenuItem = MenuItem("Register COM server", RegisterCOMServerToolStripMenuItemClick);
            resetSpaceToolStripMenuItem = new ToolStripSeparator();
            resetToolStripMenuItem = MenuItem("Reset", ResetToolStripMenuItemClick);
            setupToolStripMenuItem = MenuItem("Setup", null, optionsToolStripMenuItem, toolStripMenuItem7, localToolStripMenuItem, remoteToolStripMenuItem,
                toolStripMenuItem2, registerCOMServerToolStripMenuItem, resetSpaceToolStripMenuItem, resetToolStripMenuItem);

            loggerToolStripMenuItem = MenuItem("Logger", null);
            traceToolStripMenuItem = MenuItem("Trace", null);
            virtualInterfaceToolStripMenuItem = MenuItem("Virtual interface", null);
            virtualInterfaceSelectorToolStripMenuItem = MenuItem("Virtual interface selector...", VirtualInterfaceSelectorToolStripMenuItemClick);
            globalVariablesSpliterToolStripMenuItem = new ToolStripSeparator();
            globalVariablesToolStripMenuItem = MenuItem("Global variables", null);
            toolStripMenuItem6 = new ToolStripSeparator();
            statusLightToolStripMenuItem = MenuItem("Status light", null);
            clockSeparatorToolStripMenuItem = new ToolStripSeparator();
            clockToolStripMenuItem = MenuItem("Clock", null);
            toolbarSeperatorToolStripMenuItem = new ToolStripSeparator();
            toolbarToolStripMenuItem = MenuItem("Toolbar", null);
            fTDIDeviceListSpaceToolStripMenuItem = new ToolStripSeparator {Visible = false};
            fTDIDeviceListToolStripMenuItem = MenuItem("FTDI device list", null);
            fTDIDeviceListToolStripMenuItem.Visible = false;
            toolStripMenuItem5 = new ToolStripSeparator();
            closeAllToolStripMenuItem = MenuItem("Close all", CloseAllToolStripMenuItemClick);
            eventsToolStripMenuItem = MenuItem("Events", null, loggerToolStripMenuItem, traceToolStripMenuItem, virtualInterfaceToolStripMenuItem,
                virtualInterfaceSelectorToolStripMenuItem, globalVariablesSpliterToolStripMenuItem, globalVariablesToolStripMenuItem, toolStripMenuItem6,
                statusLightToolStripMenuItem, clockSeparatorToolStripMenuItem, clockToolStripMenuItem, toolbarSeperatorToolStripMenuItem, toolbarToolStripMenuItem,
                fTDIDeviceListSpaceToolStripMenuItem, fTDIDeviceListToolStripMenuItem, toolStripMenuItem5, closeAllToolStripMenuItem);

            scriptRunToolStripMenuItem = MenuItem("Run", ScriptRunToolStripMenuItemClick);
            scriptStopToolStripMenuItem = MenuItem("Stop", ScriptStopToolStripMenuItemClick);
            toolStripMenuItem11 = new ToolStripSeparator();
            scriptEditorToolStripMenuItem = MenuItem("Editor", null);
            curveDisplaySplitterToolStripMenuItem = new ToolStripSeparator();
            scriptCurveDisplayToolStripMenuItem = MenuItem("Curve display", null);
            filterToolStripMenuItem = MenuItem("Filter", null);
            curveDisplayToolStripMenuItem = MenuItem("Curves", null, scriptCurveDisplayToolStripMenuItem, filterToolStripMenuItem);
            layoutSpaceToolStripMenuItem = new ToolStripSeparator();
            layoutToolStripMenuItem = MenuItem("Logic designers", null);
            scriptToolStripMenuItem = MenuItem("Script", null, scriptRunToolStripMenuItem, scriptStopToolStripMenuItem, toolStripMenuItem11,
                scriptEditorToolStripMenuItem, curveDisplaySplitterToolStripMenuItem, curveDisplayToolStripMenuItem, layoutSpaceToolStripMenuItem, layoutToolStripMenuItem);

            visualizationToolStripMenuItem = MenuItem("Visualization", null);
            reportToolStripMenuItem = MenuItem("Report", null);
            toolsToolStripMenuItem = MenuItem("Tools", null);

            contentToolStripMenuItem = MenuItem("Help", ContentToolStripMenuItemClick);
            generalHelpToolStripMenuItem = MenuItem("General help", GeneralHelpToolStripMenuItemClick);
            interfaceToolStripMenuItem = MenuItem("Interface help", null);
            changeLogToolStripMenuItem = MenuItem("Change log", ChangeLogToolStripMenuItemClick);
            helpToolStripMenuItem = MenuItem("Help", null, contentToolStripMenuItem, generalHelpToolStripMenuItem, interfaceToolStripMenuItem, changeLogToolStripMenuItem);
            toolStripMenuItem8 = new ToolStripSeparator();
            aboutToolStripMenuItem = MenuItem("About...", AboutToolStripMenuItemClick);
            infoToolStripMenuItem = MenuItem("?", null, helpToolStripMenuItem, toolStripMenuItem8, aboutToolStripMenuItem);

            mainMenuStrip = new MenuStrip {Dock = DockStyle.Top};
            mainMenuStrip.Items.AddRange(new ToolStripItem[]
            {
                projectToolStripMenuItem, setupToolStripMenuItem, eventsToolStripMenuItem, scriptToolStripMenuItem, visualizationToolStripMenuItem,
                reportToolStripMenuItem, toolsToolStripMenuItem, infoToolStripMenuItem
            });

            clearToolStripMenuItem = MenuItem("Clear", ClearToolStripMenuItemClick);
            toolStripSplitButton = new ToolStripSplitButton();
            toolStripSplitButton.DropDownItems.Add(clearToolStripMenuItem);
            toolStripSplitButton.ButtonClick += ClearToolStripMenuItemClick;
            toolStripStatusLabel = new ToolStripStatusLabel {TextAlign = ContentAlignment.MiddleLeft};
            statusStrip = new StatusStrip {Visible = false};
            statusStrip.Items.AddRange(new ToolStripItem[] {toolStripStatusLabel, toolStripSplitButton});

            showMainMenuToolStripMenuItem = MenuItem("Show main menu", ShowMainMenuToolStripMenuItemClick);
            contextMenuStrip = new ContextMenuStrip(components);
            contextMenuStrip.Items.Add(showMainMenuToolStripMenuItem);

            dockPanel = new DockPanel {Location = Point.Empty};
            mainFormBasePanel = new Panel {Dock = DockStyle.Fill};
            mainFormBasePanel.Controls.Add(dockPanel);
            mainFormBasePanel.Resize += (sender, e) => AdjustDockPanelSize();

            pleaseWaitLogoPictureBox = new PictureBox {Dock = DockStyle.Top, Height = 120, SizeMode = PictureBoxSizeMode.Zoom};
            pleaseWaitTitleLabel = new Label {Dock = DockStyle.Top, Height = 40, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Font.FontFamily, 14F, FontStyle.Bold)};
            pleaseWaitLabel = new Label {Dock = DockStyle.Top, Height = 30, TextAlign = ContentAlignment.MiddleCenter, Text = "Please wait..."};
            pleaseWaitPanel = new Panel {Dock = DockStyle.Fill, BackColor = SystemColors.Window};
            pleaseWaitPanel.Controls.AddRange(new Control[] {pleaseWaitLabel, pleaseWaitTitleLabel, pleaseWaitLogoPictureBox});

            saveProjectDialog = new SaveFileDialog {Filter = "Project files (*.xml)|*.xml|All files (*.*)|*.*", Title = "Save project as"};
            openProjectDialog = new OpenFileDialog {Filter = "Project files (*.xml)|*.xml|All files (*.*)|*.*"};
            openAutoSaveFileDialog = new OpenFileDialog {Filter = "Auto-saved projects (*.xml)|*.xml", Title = "Restore auto-saved project"};

            timer = new Timer(components);
            timer.Tick += TimerTick;
            autoSaveTimer = new Timer(components);
            autoSaveTimer.Tick += AutoSaveTimerTick;

            notifyIcon = new NotifyIcon(components);
            notifyIcon.DoubleClick += NotifyIconDoubleClick;

            ClientSize = new Size(1000, 700);
            Controls.Add(pleaseWaitPanel);
            Controls.Add(mainFormBasePanel);
            Controls.Add(statusStrip);
            Controls.Add(mainMenuStrip);
            MainMenuStrip = mainMenuStrip;
            ContextMenuStrip = contextMenuStrip;
            Text = "MainForm";
            FormClosing += OnMainFormFormClosing;
            FormClosed += MainFormFormClosed;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
