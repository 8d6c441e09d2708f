using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using LORREVEX.Framework.Logger;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Tools;
using LORREVEX.Framework.WinFormsUI.Docking;

namespace LORREVEX.Framework.Forms
{
    public partial class MainForm
    {
        /// <summary>
        /// The controls of one user screen, as scripts reach them by name.
        /// </summary>
        public class UserScreenControls
        {
            public string UserScreenName { get; set; }

            public List<Control> Controls { get; set; }
        }

        [DllImport("user32.dll", EntryPoint = "GetDesktopWindow")]
        private static extern IntPtr NativeGetDesktopWindow();

        /// <summary>
        /// The desktop window, the parent a form gets back when it leaves embedding. Native
        /// parents exist only on Windows; elsewhere this is IntPtr.Zero.
        /// </summary>
        private static IntPtr GetDesktopWindow()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT ? NativeGetDesktopWindow() : IntPtr.Zero;
        }

        private static bool ContainsEnum(string value, Type type)
        {
            return value.EnumContains(type);
        }

        /// <summary>
        /// Shows the main window with the please-wait panel while the forms are built.
        /// </summary>
        private void ShowSplashScreen()
        {
            pleaseWaitLogoPictureBox.Image = Program.ProductLogo;
            pleaseWaitTitleLabel.Text = AssemblyTitle;
            pleaseWaitPanel.Visible = true;
            pleaseWaitPanel.BringToFront();
            base.Show();
            Refresh();
        }

        /// <summary>
        /// Applies the loaded options to the main window.
        /// </summary>
        private void UpdateFromOptions()
        {
            UpdateTitle(string.Empty);
            UpdateMenuMode();
        }

        /// <summary>
        /// Enables the menu items for the current mode: in remote mode (any test mode but None)
        /// and while project changes are locked the setup can't be changed from the menus.
        /// </summary>
        private void UpdateMenuMode()
        {
            bool local = TestMode == TestMode.None;
            bool changesAllowed = local && !lockProjectChangesAndExit;
            localToolStripMenuItem.Checked = local;
            remoteToolStripMenuItem.Checked = !local;
            localToolStripMenuItem.Enabled = SetTestModeEnabled;
            remoteToolStripMenuItem.Enabled = SetTestModeEnabled;
            saveToolStripMenuItem.Enabled = !lockProjectChangesAndExit;
            saveAsToolStripMenuItem.Enabled = changesAllowed;
            loadToolStripMenuItem.Enabled = changesAllowed;
            presetsToolStripMenuItem.Enabled = changesAllowed;
            restoreToolStripMenuItem.Enabled = changesAllowed;
            loadWindowPositionToolStripMenuItem.Enabled = changesAllowed;
            optionsToolStripMenuItem.Enabled = changesAllowed;
            resetToolStripMenuItem.Enabled = changesAllowed;
            exitToolStripMenuItem.Enabled = !lockProjectChangesAndExit && (Program.CanClose || Program.HideOnExit);
        }

        /// <summary>
        /// Saves the current preset; a failure is logged and the program goes on.
        /// </summary>
        private void TrySaveCurrentPreset()
        {
            try
            {
                SaveCurrentPreset();
                AdjustLastLoadedOptions();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// Saves the program's own setup file (the default file beside the program), which the
        /// next start loads when no setup is given.
        /// </summary>
        private void SavePreset()
        {
            SavePreset(GetDefaultFileName(), false, SafeDefaultPresetOnlyIfChanged);
        }

        private string AutoSaveFolder
        {
            get { return Path.Combine(Program.DataPath, "AutoSave"); }
        }

        /// <summary>
        /// Takes the setup as it is now and writes it in the background when it changed since the
        /// last auto-save. An encrypted setup is not auto-saved, so no plain copy of it exists.
        /// </summary>
        private void StartAutoSave()
        {
            if (Program.IsEmbeddedTool || Options == null || Options.GeneralOptions.EncryptSetup)
            {
                return;
            }
            string setup = GetSetup();
            if (setup == lastAutoSave)
            {
                return;
            }
            lastAutoSave = setup;
            string dataPath = AutoSaveFolder;
            string preset = CurrentPreset;
            ThreadPool.QueueUserWorkItem(state => AutoSave(setup, dataPath, preset));
        }

        /// <summary>
        /// Writes the setup into the auto-save folder, one file per preset.
        /// </summary>
        private void TryAutoSave(string dataPath, string setup, string preset)
        {
            Directory.CreateDirectory(dataPath);
            string name = preset == string.Empty ? AssemblyTitle : Path.GetFileNameWithoutExtension(preset);
            File.WriteAllText(Path.Combine(dataPath, name + ".xml"), setup);
        }

        /// <summary>
        /// Errors and critical warnings go to the status strip (errors stay until cleared) and,
        /// where the program asks for it, to a message box; they bring a hidden window back.
        /// </summary>
        private void OnLog(object sender, LogEventArgs e)
        {
            if (e.LogLevel != LogLevel.Error && e.LogLevel != LogLevel.CriticalWarning)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<LogEventArgs>(OnLog), sender, e);
                return;
            }
            if (IsDisposed)
            {
                return;
            }
            bool error = e.LogLevel == LogLevel.Error;
            if (error)
            {
                lastError = e.Message;
            }
            if (error || lastError == string.Empty)
            {
                statusLineUsed = true;
                toolStripStatusLabel.Text = e.Message;
                statusStrip.BackColor = error ? System.Drawing.Color.LightCoral : System.Drawing.Color.Khaki;
                toolStripStatusLabel.BackColor = statusStrip.BackColor;
                statusStrip.Visible = true;
                statusStrip.SendToBack();
                AdjustStatusLabel();
                AdjustDockPanelSize();
            }
            if ((error && (ShowOnError || Program.ShowOnError)) || (!error && (ShowOnCriticalWarning || Program.ShowOnCriticalWarning)))
            {
                base.Show();
            }
            if (Program.ShowMessageBoxForErrorOrCriticalWarning)
            {
                MessageBox.Show(e.Message, error ? "Error" : "Critical warning", MessageBoxButtons.OK, error ? MessageBoxIcon.Error : MessageBoxIcon.Warning);
            }
        }

        private void TimerTick(object sender, EventArgs e)
        {
            timer.Interval = 1000;
            try
            {
                CheckOptionsChanged();
            }
            catch (Exception ex)
            {
                timer.Stop();
                Logger?.Log(GetType().ToString(), LogLevel.Warning, ex);
            }
        }

        private void PresetToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                LoadPresetFromString((string)((ToolStripItem)sender).Tag, string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// Puts every window that is not shown modally back into the main window's dock panel.
        /// </summary>
        private void OnResetWindowPositionsClick(object sender, EventArgs e)
        {
            try
            {
                foreach (LORREVEXForm form in LORREVEXForms)
                {
                    if (form is DockForm dockForm && !dockForm.ShowModalFromToolsMenu && dockForm.Visible)
                    {
                        dockForm.Hide();
                        dockForm.DockPanel = null;
                        dockForm.Show(dockPanel, DockState.Document);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// A tool monitor from the Tools menu is shown.
        /// </summary>
        private void ToolStripItemClick(object sender, EventArgs e)
        {
            try
            {
                ((Tool)((ToolStripItem)sender).Tag).ShowTool();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
            }
        }

        private void SaveToolStripMenuItemClick(object sender, EventArgs e)
        {
            TrySaveCurrentPreset();
        }

        private void SaveAsToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                if (saveProjectDialog.ShowDialog(this) == DialogResult.OK)
                {
                    SavePreset(saveProjectDialog.FileName, true);
                    AdjustLastLoadedOptions();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// Loads an auto-saved setup; the current preset stays, so Save writes it there.
        /// </summary>
        private void RestoreToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                Directory.CreateDirectory(AutoSaveFolder);
                openAutoSaveFileDialog.InitialDirectory = AutoSaveFolder;
                if (openAutoSaveFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    LoadPresetFromString(File.ReadAllText(openAutoSaveFileDialog.FileName), CurrentPreset);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
            }
        }

        private void OptionsToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                ShowOptions();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
            }
        }

        private void RemoteToolStripMenuItemClick(object sender, EventArgs e)
        {
            SetTestMode(TestMode.Automatic);
        }

        private void RegisterCOMServerToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                bool registered = TestManager.Compiler.Register(Program.MainFormType.Assembly.Location, true);
                Logger.Log(GetType().ToString(), LogLevel.Info, registered ? "COM server registered" : "No COM types to register");
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
            }
        }

        private void ResetToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                ReInit();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
            }
        }

        private void ScriptRunToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                RunScriptFromMainForm();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
            }
        }

        private void ScriptStopToolStripMenuItemClick(object sender, EventArgs e)
        {
            StopScriptFromMainForm();
        }

        private void ShowMainMenuToolStripMenuItemClick(object sender, EventArgs e)
        {
            if (showMainMenuToolStripMenuItem.Checked)
            {
                HideMainMenu(true);
            }
            else
            {
                ShowMainMenu(true);
            }
        }

        private void VirtualInterfaceSelectorToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                if (virtualInterfaceSelector == null || virtualInterfaceSelector.IsDisposed)
                {
                    virtualInterfaceSelector = new VirtualInterfaceSelectorForm(this);
                }
                virtualInterfaceSelector.ShowDialog(this);
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
            }
        }

        /// <summary>
        /// Brings the window back from the notification area.
        /// </summary>
        private void NotifyIconDoubleClick(object sender, EventArgs e)
        {
            notifyIcon.Visible = false;
            base.Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }
    }
}
