/*
 * Keeps the executable's .config file set up, builds and routes the main form's menu commands, and
 * tracks, validates and persists the options and window layout held in `Options`. Most menu
 * handlers wrap their work in try/catch and log failures through `Logger` instead of letting them
 * reach WinForms. The forms in `LORREVEXForms` are the shared list that hiding, updating,
 * persist-string lookup and card-name lookup all walk in list order. Change detection compares the
 * current setup string with a baseline captured on first use, and the closing handler relies on it
 * to decide whether to prompt before saving and tearing down. `PreInitializeForms` fixes the order
 * in which the logger, script engine, menus, designers, tools and toolbar are created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Media;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using System.Windows.Forms;
using LORREVEX.Framework;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Remoting;
using LORREVEX.Framework.WinFormsUI.Docking;
using Timer = System.Windows.Forms.Timer;
using System.Xml;

#region << LORREVEX.Framework >>

namespace LORREVEX.Framework.Forms
{
    public partial class MainForm : LORREVEXForm, IVirtualInterfaceDataAccessProvider
    {
        #region Methods

        /// <summary>
        /// Makes sure the executable's .config file has runtime/generatePublisherEvidence with
        /// enabled="false". Returns 1 when it wrote or rewrote the file, 0 when the setting was
        /// already present, and -1 when any exception occurred.
        /// </summary>
        private static int InitConfigFile()
        {
            try
            {
                var filePath = Application.ExecutablePath + ".config";
                // With no config file, a minimal document holding only this setting is written and
                // the method reports 1.
                if (!File.Exists(filePath))
                {
                    var content = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                  "<configuration>" +
                                  "<runtime>" +
                                  "<generatePublisherEvidence enabled = \"false\" />" +
                                  "</runtime>" +
                                  "</configuration>";
                    File.WriteAllText(filePath, content);
                    return 1;
                }

                var xmlContent = File.ReadAllText(filePath);
                // This is a plain substring test and only matches the exact spacing used when
                // writing the file. Other spellings, such as enabled="false" without spaces, go
                // through the XML path below, which still returns 0 when the attribute is already
                // "false".
                if (xmlContent.Contains("generatePublisherEvidence enabled = \"false\""))
                {
                    return 0;
                }

                // Setting XmlResolver to null stops the parser from resolving external resources
                // such as DTDs while loading.
                var doc = new XmlDocument { XmlResolver = null };
                // A parse failure is only printed. The document then lacks a usable
                // <configuration> root, so the code falls through to the full rewrite further
                // down.
                try
                {
                    doc.LoadXml(xmlContent);
                }
                catch (Exception ex)
                {
                    Debug.Print("Fehler beim Laden der config-Datei: " + filePath + ": " + ex.Message);
                }

                var configXmlNode = doc.DocumentElement;
                if (configXmlNode != null && configXmlNode.Name == "configuration")
                {
                    // Only the first <runtime> child is processed, because every path inside this
                    // loop body returns.
                    foreach (XmlNode childRuntimeXmlNode in configXmlNode.ChildNodes)
                    {
                        if (childRuntimeXmlNode.Name != "runtime")
                        {
                            continue;
                        }

                        // create attribute enabled="false"
                        var enabledAttribute = doc.CreateAttribute("enabled");
                        enabledAttribute.Value = "false";

                        // Only the first generatePublisherEvidence element is examined. An
                        // existing enabled attribute is forced to "false" and saved (1), or left
                        // alone when already "false" (0).
                        foreach (XmlNode generatePublisherEvidenceXmlNode in childRuntimeXmlNode.ChildNodes)
                        {
                            if (generatePublisherEvidenceXmlNode.Name != "generatePublisherEvidence")
                            {
                                continue;
                            }
                            // Used to get the enabled attribute or create it if it does not exist.
                            if (generatePublisherEvidenceXmlNode.Attributes != null)
                            {
                                foreach (XmlAttribute attribute in generatePublisherEvidenceXmlNode.Attributes)
                                {
                                    if (attribute.Name == "enabled")
                                    {
                                        if (attribute.Value != @"false")
                                        {
                                            attribute.Value = "false";
                                            doc.Save(filePath);
                                            return 1;
                                        }
                                        return 0;
                                    }
                                }
                            }
                            ((XmlElement)generatePublisherEvidenceXmlNode).Attributes.Append(enabledAttribute);
                            doc.Save(filePath);
                            return 1;
                        }
                        // The <runtime> element exists but has no generatePublisherEvidence child,
                        // so one is created with the attribute.
                        var generatePublisherEvidenceXmlElement = doc.CreateElement("generatePublisherEvidence");
                        generatePublisherEvidenceXmlElement.Attributes.Append(enabledAttribute);
                        childRuntimeXmlNode.AppendChild(generatePublisherEvidenceXmlElement);
                        doc.Save(filePath);
                        return 1;
                    }

                    // The <configuration> root has no <runtime> child at all, so a complete one is
                    // appended.
                    var runtimeXmlElement = doc.CreateElement("runtime");
                    runtimeXmlElement.InnerXml = "<generatePublisherEvidence enabled = \"false\" />";
                    configXmlNode.AppendChild(runtimeXmlElement);
                    doc.Save(filePath);
                    return 1;
                }
                // The root is missing or not named configuration, so the whole document is
                // replaced with the minimal content and saved.
                doc.InnerXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                               "<configuration>" +
                               "<runtime>" +
                               "<generatePublisherEvidence enabled = \"false\" />" +
                               "</runtime>" +
                               "</configuration>";
                doc.Save(filePath);
                return 1;
            }
            catch (Exception ex)
            {
                // Any file or XML error ends here and the method reports -1.
                Debug.Print("{0}.{1}: {2}", nameof(Program), nameof(InitConfigFile), ex.Message);
            }
            return -1;
        }

        /// <summary>
        /// When active, creates the toolbar, registers it as a dock form with its menu item, and
        /// shows the menu entry and separator. Otherwise it hides and disables them and returns
        /// null, so callers must handle a null toolbar.
        /// </summary>
        protected virtual Toolbar InitializeToolbar(bool active)
        {
            Toolbar toolbar = null;
            if (active)
            {
                toolbar = new Toolbar(this);
                AddDockForm(toolbar, toolbarToolStripMenuItem);
                toolbarToolStripMenuItem.Visible = true;
                toolbarToolStripMenuItem.Enabled = true;
                toolbarSeperatorToolStripMenuItem.Visible = true;
                toolbarSeperatorToolStripMenuItem.Enabled = true;
            }
            else
            {
                toolbarToolStripMenuItem.Visible = false;
                toolbarToolStripMenuItem.Enabled = false;
                toolbarSeperatorToolStripMenuItem.Visible = false;
                toolbarSeperatorToolStripMenuItem.Enabled = false;
            }
            return toolbar;
        }

        /// <summary>
        /// Empty hook that derived main forms can override.
        /// </summary>
        protected virtual void InitializeUserScreen()
        {
        }

        /// <summary>
        /// Add an additional namespace which can be used in scripts
        /// </summary>
        /// <param name="nspace"></param>
        protected void RegisterAdditionalNamespace(string nspace)
        {
            // The null-conditional call makes this overload do nothing when no script engine
            // exists, whereas the array overload throws.
            ScriptEngine?.RegisterNamespace(nspace);
        }

        /// <summary>
        /// Add an additional namespace which can be used in scripts
        /// </summary>
        /// <param name="additionalNamespaces"></param>
        protected void RegisterAdditionalNamespace(string[] additionalNamespaces)
        {
            // The engine check sits inside the loop, so an empty array returns without error even
            // when no engine exists.
            foreach (var t in additionalNamespaces)
            {
                if (ScriptEngine == null)
                {
                    throw new NullReferenceException("Can't register additional Namespace(s). ScriptEngine not initialized.");
                }

                ScriptEngine.RegisterNamespace(t);
            }
        }

        /// <summary>
        /// Add an additional namespace which can be used in scripts
        /// </summary>
        /// <param name="additionalNamespaces"></param>
        protected void TryRegisterAdditionalNamespace(string[] additionalNamespaces)
        {
            // Failures are logged instead of thrown. Namespaces registered before the failing one
            // stay registered.
            try
            {
                RegisterAdditionalNamespace(additionalNamespaces);
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.Debug, ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the about box modally, passing it the Program object.
        /// </summary>
        private void AboutToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                var aboutBox = new AboutBox(Program);
                aboutBox.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        /// <summary>
        /// Validates the password settings. Mismatched entries clear both passwords and turn
        /// encryption off. Matching but empty entries only turn encryption off.
        /// </summary>
        private void AdjustLocalMode()
        {
            if (Options.GeneralOptions.EncryptSetup)
            {
                if (Options.GeneralOptions.Password != Options.GeneralOptions.RepeatedPassword)
                {
                    MessageBox.Show(@"The configured passwords do not match, password disabled.", @"Password configuration",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Logger.Log(GetType().ToString(), LogLevel.CriticalWarning, @"The configured passwords do not match, password disabled.");
                    Options.GeneralOptions.Password = String.Empty;
                    Options.GeneralOptions.RepeatedPassword = String.Empty;
                    Options.GeneralOptions.EncryptSetup = false;
                }
                else
                {
                    if (Options.GeneralOptions.Password == String.Empty)
                    {
                        MessageBox.Show(@"An empty password is not allowed, password disabled.", @"Password configuration",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Logger.Log(GetType().ToString(), LogLevel.CriticalWarning, @"An empty password is not allowed, password disabled.");
                        Options.GeneralOptions.EncryptSetup = false;
                    }
                }
            }

            // This re-reads EncryptSetup after the checks above. Automatic test mode is forced
            // only when a valid password setup survived validation.
            if (Options.GeneralOptions.EncryptSetup)
            {
                SetTestMode(TestMode.Automatic);
            }
        }

        /// <summary>
        /// Tries the save once. On any exception it waits 10 000 ms and tries exactly once more,
        /// and a second failure is swallowed. TryAutoSave receives the data path as its first
        /// argument.
        /// </summary>
        private void AutoSave(string setup, string dataPath, string preset)
        {
            try
            {
                TryAutoSave(dataPath, setup, preset);
            }
            catch
            {
                // Thread.Sleep blocks whichever thread called AutoSave for the full 10 seconds.
                Thread.Sleep(10000);
                try
                {
                    TryAutoSave(dataPath, setup, preset);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The first tick may arrive after a shorter interval. From then on the interval is raised
        /// to 300 000 ms (5 minutes). Stop and Start restart the countdown with the new value.
        /// </summary>
        private void AutoSaveTimerTick(object sender, EventArgs e)
        {
            try
            {
                if (autoSaveTimer.Interval < 300000)
                {
                    autoSaveTimer.Stop();
                    autoSaveTimer.Interval = 300000;
                    autoSaveTimer.Start();
                }

                TryStartAutoSave();
            }
            catch (Exception ex)
            {
                Logger?.Log(GetType().ToString(), LogLevel.Warning, ex);
            }
        }

        /// <summary>
        /// Activates both the dock form and its base form.
        /// </summary>
        private static void Activate(DockForm dockForm)
        {
            dockForm.Activate();
            dockForm.ActivateBaseForm();
        }

        /// <summary>
        /// Keeps the saved main window reachable. A top-left corner outside the virtual screen
        /// resets the location to (50, 50), and each dimension larger than the virtual screen is
        /// clamped. Example: with a virtual screen at X = -1920, width 3840, the right edge is
        /// 1920, so X = 2000 is reset.
        /// </summary>
        private static void AdjustBounds(MainFormLayout mainFormLayout)
        {
            var screenBounds = SystemInformation.VirtualScreen;

            // check maximum values
            if (mainFormLayout.Location.X > screenBounds.X + screenBounds.Width || mainFormLayout.Location.Y > screenBounds.Y + screenBounds.Height)
            {
                mainFormLayout.Location = new MainFormLayout.PointInt(50, 50);
            }

            // check minimum values
            if (mainFormLayout.Location.X < screenBounds.X || mainFormLayout.Location.Y < screenBounds.Y)
            {
                mainFormLayout.Location = new MainFormLayout.PointInt(50, 50);
            }

            if (mainFormLayout.Size.Width > screenBounds.Width)
            {
                mainFormLayout.Size = new MainFormLayout.SizeInt(screenBounds.Width, mainFormLayout.Size.Height);
            }
            if (mainFormLayout.Size.Height > screenBounds.Height)
            {
                mainFormLayout.Size = new MainFormLayout.SizeInt(mainFormLayout.Size.Width, screenBounds.Height);
            }
        }

        /// <summary>
        /// Applies the same corner-reset and size-clamp rules as the MainFormLayout overload to a
        /// card's stored layout, using System.Drawing Point and Size.
        /// </summary>
        private static void AdjustBounds(CardLayout cardLayout)
        {
            var screenBounds = SystemInformation.VirtualScreen;

            // check maximum values
            if (cardLayout.Location.X > screenBounds.X + screenBounds.Width || cardLayout.Location.Y > screenBounds.Y + screenBounds.Height)
            {
                cardLayout.Location = new Point(50, 50);
            }

            // check minimum values
            if (cardLayout.Location.X < screenBounds.X || cardLayout.Location.Y < screenBounds.Y)
            {
                cardLayout.Location = new Point(50, 50);
            }

            if (cardLayout.Size.Width > screenBounds.Width)
            {
                cardLayout.Size = new Size(screenBounds.Width, cardLayout.Size.Height);
            }
            if (cardLayout.Size.Height > screenBounds.Height)
            {
                cardLayout.Size = new Size(cardLayout.Size.Width, screenBounds.Height);
            }
        }

        /// <summary>
        /// Applies the same corner-reset and size-clamp rules to a floating dock window, changing
        /// the window directly.
        /// </summary>
        private static void AdjustBounds(FloatWindow floatWindow)
        {
            var screenBounds = SystemInformation.VirtualScreen;

            // check maximum values
            if (floatWindow.Location.X > screenBounds.X + screenBounds.Width ||
                floatWindow.Location.Y > screenBounds.Y + screenBounds.Height)
            {
                floatWindow.Location = new Point(50, 50);
            }

            // check minimum values
            if (floatWindow.Location.X < screenBounds.X || floatWindow.Location.Y < screenBounds.Y)
            {
                floatWindow.Location = new Point(50, 50);
            }

            if (floatWindow.Size.Width > screenBounds.Width)
            {
                floatWindow.Size = new Size(screenBounds.Width, floatWindow.Size.Height);
            }
            if (floatWindow.Size.Height > screenBounds.Height)
            {
                floatWindow.Size = new Size(floatWindow.Size.Width, screenBounds.Height);
            }
        }

        /// <summary>
        /// Resizes the per-designer options array to NumberDesigners. Entries are dropped from the
        /// end or padded with default LogicDesignerOptions, and existing entries keep their order.
        /// Example: 3 entries with NumberDesigners = 5 gives the 3 old entries plus 2 new defaults.
        /// A negative count yields an empty array.
        /// </summary>
        private static void AdjustLineOptionsLength(LogicDesignerBaseOptions logicDesignerBaseOptions)
        {
            // Change Logic Designer Options
            if (logicDesignerBaseOptions.LogicDesignerOptions.Length != logicDesignerBaseOptions.NumberDesigners)
            {
                var logicDesignerOptions = new List<LogicDesignerOptions>();
                logicDesignerOptions.AddRange(logicDesignerBaseOptions.LogicDesignerOptions);
                while (logicDesignerOptions.Count > logicDesignerBaseOptions.NumberDesigners)
                {
                    logicDesignerOptions.RemoveAt(logicDesignerOptions.Count - 1);
                }
                while (logicDesignerOptions.Count < logicDesignerBaseOptions.NumberDesigners)
                {
                    logicDesignerOptions.Add(new LogicDesignerOptions());
                }
                logicDesignerBaseOptions.LogicDesignerOptions = logicDesignerOptions.ToArray();
            }
        }

        /// <summary>
        /// Applies the same truncate-or-pad rule to ToolOptions, using toolsOptions.Count as the
        /// target length.
        /// </summary>
        private static void AdjustToolsOptionsLength(ToolsOptions toolsOptions)
        {
            if (toolsOptions.ToolOptions.Length != toolsOptions.Count)
            {
                var logicDesignerOptions = new List<ToolOptions>();
                logicDesignerOptions.AddRange(toolsOptions.ToolOptions);
                while (logicDesignerOptions.Count > toolsOptions.Count)
                {
                    logicDesignerOptions.RemoveAt(logicDesignerOptions.Count - 1);
                }
                while (logicDesignerOptions.Count < toolsOptions.Count)
                {
                    logicDesignerOptions.Add(new ToolOptions());
                }
                toolsOptions.ToolOptions = logicDesignerOptions.ToArray();
            }
        }

        /// <summary>
        /// Writes the embedded change-log bytes to DataPath\&lt;title&gt;ChangeLog.chm and opens
        /// the file through the shell. Nothing happens when no change log is embedded.
        /// </summary>
        private void ChangeLogToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                string path = null;
                if (Program.ChangeLog != null)
                {
                    path = Program.DataPath + @"\" + AssemblyTitle + @"ChangeLog.chm";
                    // Write errors are ignored, so a file left from an earlier run is still
                    // opened.
                    try
                    {
                        using (Stream fileStream = File.Create(path))
                        {
                            fileStream.Write(Program.ChangeLog, 0, Program.ChangeLog.GetLength(0));
                            fileStream.Close();
                        }
                    }
                    catch
                    {
                    }
                }
                if (path != null)
                {
                    Process.Start(path);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        /// <summary>
        /// At InvokeLevel.Normal, any stored LastError text is raised as an exception. All other
        /// levels ignore it.
        /// </summary>
        private void CheckInvokeMode(InvokeLevel invokeLevel)
        {
            if (invokeLevel == InvokeLevel.Normal)
            {
                if (LastError != String.Empty)
                {
                    throw new Exception(LastError);
                }
            }
        }

        /// <summary>
        /// Only compares while no change is flagged, or while the only change so far is layout, so
        /// a later non-layout edit can still upgrade the flag. Returns the length of the stripped
        /// current setup string, or 0 when no preset is loaded or the check is skipped.
        /// </summary>
        private int CheckOptionsChanged()
        {
            if (!optionsChanged || onlyLayoutChanged)
            {
                if (CurrentPreset != string.Empty)
                {
                    // The baseline is captured lazily on the first check after a preset is loaded,
                    // both with and without layout.
                    if (lastLoadedOptions == string.Empty)
                    {
                        lastLoadedOptions = GetSetup();
                        lastLoadedOptionsWithoutLayout = GetSetupWithoutLayout();
                    }

                    var actualOptions = GetSetup();
                    // ActivePane and ActiveDocumentPane are stripped from both strings, so moving
                    // focus between panes does not count as a change.
                    actualOptions = RemoveTag(actualOptions, "ActivePane=");
                    lastLoadedOptions = RemoveTag(lastLoadedOptions, "ActivePane=");
                    actualOptions = RemoveTag(actualOptions, "ActiveDocumentPane=");
                    lastLoadedOptions = RemoveTag(lastLoadedOptions, "ActiveDocumentPane=");
                    if (actualOptions != lastLoadedOptions)
                    {
                        optionsChanged = true;
                        // The change counts as layout-only when the setup without layout still
                        // equals the baseline without layout.
                        onlyLayoutChanged = (GetSetupWithoutLayout() == lastLoadedOptionsWithoutLayout);
                        UpdateTitle(string.Empty);
                    }
                    return actualOptions.Length;
                }
            }
            return 0;
        }

        /// <summary>
        /// Rebuilds Options through reflection from Program.OptionsType. That type needs a public
        /// parameterless constructor, and its instance must cast to OptionsData, otherwise an
        /// exception is thrown.
        /// </summary>
        private void ClearOptions()
        {
            var constructor = Program.OptionsType.GetConstructor(new Type[0]);
            if (constructor == null)
            {
                throw new Exception("Constructor not found for toolmonitor options");
            }
            Options = (OptionsData)constructor.Invoke(new object[0]);
            Options.GeneralOptions.ApplicationTitle = AssemblyTitle;
        }

        private void ClearToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                // Clears the stored LastError that CheckInvokeMode would otherwise raise.
                ClearLastError();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.Debug, ex.StackTrace);
            }
        }

        private void CloseAllToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                // Hides every registered form; the forms stay in LORREVEXForms.
                HideAll();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        /// <summary>
        /// Searches enabled menu items recursively. GetAttribute returns the remaining sub-path and
        /// leaves the current level's name in name, which is compared with the item text after dots
        /// are replaced by underscores. If a matching item's sub-search fails, scanning continues
        /// with later siblings, and null is returned when nothing matches.
        /// </summary>
        private static ToolStripMenuItem FindMenu(string name, ToolStripItemCollection toolStripItemCollection)
        {
            var subMenuName = GetAttribute(ref name);

            foreach (var toolStripItem in toolStripItemCollection)
            {
                var toolStripMenuItem = toolStripItem as ToolStripMenuItem;
                if (toolStripMenuItem != null && toolStripMenuItem.Enabled)
                {
                    if (name == toolStripMenuItem.Text.Replace('.', '_'))
                    {
                        // Found menu
                        if (subMenuName == String.Empty)
                        {
                            return toolStripMenuItem;
                        }
                        var subMenu = FindMenu(subMenuName, toolStripMenuItem.DropDownItems);
                        if (subMenu != null)
                        {
                            return subMenu;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Opens a new maximized Designer for the UserScreen stored in the menu item's Tag, matches
        /// its TopMost to the main form, and tracks it in designers. Other senders or tags are
        /// ignored.
        /// </summary>
        private void DesignerToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                var menuItem = sender as ToolStripMenuItem;
                if (menuItem != null)
                {
                    var userScreen = menuItem.Tag as UserScreen;
                    if (userScreen != null)
                    {
                        var designer = new Designer(Logger, userScreen, menuItem, ScriptEngine, DesignerUserControls.ToArray(), Program);
                        if (designer.TopMost != TopMost)
                        {
                            designer.TopMost = TopMost;
                        }
                        designer.WindowState = FormWindowState.Maximized;
                        designer.Show();
                        designers.Add(designer);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.Debug, ex.StackTrace);
            }
        }

        /// <summary>
        /// Both casts are hard, so a sender that is not a ToolStripMenuItem, or a Tag that is not a
        /// LORREVEXForm, throws and is logged. A non-dock form in the Tag is ignored.
        /// </summary>
        private void DockFormToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                var menuItem = (ToolStripMenuItem)sender;
                var lorrevexForm = (LORREVEXForm)menuItem.Tag;
                var dockForm = lorrevexForm as DockForm;
                if (dockForm != null)
                {
                    // An embedded form is first released to the desktop window, and its saved
                    // border style, location and size are restored before it is shown again.
                    if (dockForm.IsEmbedded)
                    {
                        dockForm.Hide();
                        dockForm.ParentWindow = GetDesktopWindow();
                        dockForm.FormBorderStyle = dockForm.OldFormBorderStyle;
                        dockForm.Location = dockForm.OldLocation;
                        dockForm.Size = dockForm.OldSize;
                        dockForm.IsEmbedded = false;
                        dockForm.IsDockFull = false;
                    }
                    if (dockForm.ShowModalFromToolsMenu)
                    {
                        dockForm.Hide();
                        dockForm.UnDock();
                        // For cards, the stored bounds are clamped to the screen. StartPosition
                        // Manual is needed so WinForms honours the assigned Location when the
                        // dialog opens.
                        var cardForm = dockForm as Card;
                        if (cardForm != null)
                        {
                            CardParameter cardParameter = cardForm.CardParameter;
                            if (cardParameter.CardLayout != null)
                            {
                                cardForm.StartPosition = FormStartPosition.Manual;
                                CardLayout cardLayout = cardParameter.CardLayout;
                                AdjustBounds(cardLayout);
                                cardForm.Location = cardLayout.Location;
                                cardForm.Size = cardLayout.Size;
                            }
                        }
                        // ShowDialog blocks until the form closes. Its final bounds are then
                        // written back into CardLayout, which is created on first use, so the next
                        // open reuses them.
                        dockForm.ShowDialog();
                        if (cardForm != null)
                        {
                            CardParameter cardParameter = cardForm.CardParameter;
                            if (cardParameter.CardLayout == null)
                            {
                                cardParameter.CardLayout = new CardLayout();
                            }
                            cardParameter.CardLayout.Location = cardForm.Location;
                            cardParameter.CardLayout.Size = cardForm.Size;
                        }
                    }
                    else
                    {
                        // When the dock panel is disabled, the form is shown floating instead of
                        // docked.
                        if (dockPanel.Enabled)
                        {
                            dockForm.Show(dockPanel);
                        }
                        else
                        {
                            dockForm.Show(dockPanel, DockState.Float);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.Debug, ex.StackTrace);
            }
        }

        private void ExitToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies the current window state into Options.MainFormLayout. Minimized is stored as
        /// Normal. Location and size are captured only in the Normal state, so the last normal
        /// bounds survive maximizing. Embedded forms skip all of this, but the dock layout string
        /// is always refreshed.
        /// </summary>
        private void FillLayoutOptions()
        {
            if (!IsEmbedded)
            {
                Options.MainFormLayout.WindowState = WindowState == FormWindowState.Minimized ? FormWindowState.Normal : WindowState;
                if (WindowState == FormWindowState.Normal)
                {
                    Options.MainFormLayout.Location = new MainFormLayout.PointInt(Location.X, Location.Y);
                    Options.MainFormLayout.Size = new MainFormLayout.SizeInt(Size.Width, Size.Height);
                }
                Options.MainFormLayout.ShowMainMenu = showMainMenuToolStripMenuItem.Checked;
            }

            Options.MainFormLayout.DockContent = DockContentToString(dockPanel);
        }

        /// <summary>
        /// Writes the embedded general help to DataPath\GeneralHelp.chm and opens it. Write errors
        /// are ignored, and the shell is asked to open the path regardless.
        /// </summary>
        private void GeneralHelpToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                var path = Program.DataPath + @"\GeneralHelp.chm";
                try
                {
                    using (Stream fileStream = File.Create(path))
                    {
                        fileStream.Write(Program.GeneralHelp, 0, Program.GeneralHelp.GetLength(0));
                        fileStream.Close();
                    }
                }
                catch
                {
                }
                Process.Start(path);
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        /// <summary>
        /// Uses the main-form assembly's description attribute when it is non-empty, otherwise the
        /// assembly title.
        /// </summary>
        private string GetAssemblyDescription()
        {
            var attributes = Program.MainFormType.Assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            if (attributes.Length != 0)
            {
                var titleAttribute = (AssemblyDescriptionAttribute)attributes[0];
                if (!String.IsNullOrEmpty(titleAttribute.Description))
                {
                    return titleAttribute.Description;
                }
            }
            return AssemblyTitle;
        }

        private string GetAssemblyTitle()
        {
            var attributes = Program.MainFormType.Assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
            if (attributes.Length != 0)
            {
                var titleAttribute = (AssemblyTitleAttribute)attributes[0];
                if (!String.IsNullOrEmpty(titleAttribute.Title))
                {
                    return titleAttribute.Title;
                }
            }
            return Path.GetFileNameWithoutExtension(Program.MainFormType.Assembly.CodeBase);
        }

        /// <summary>
        /// Finds the first card, in LORREVEXForms order, whose CardName or DefaultName followed by
        /// a dot prefixes shortName; CardName is checked first for each card. Example:
        /// "Motor.Speed" with CardName "Motor" returns "Motor" and sets shortName to "Speed".
        /// Returns an empty string, with shortName unchanged, when no card matches.
        /// </summary>
        private string GetCardName(ref string shortName)
        {
            var cardName = string.Empty;
            foreach (var form in LORREVEXForms)
            {
                var card = form as Card;
                if (card != null)
                {
                    if (card.CardParameter != null)
                    {
                        if (shortName.StartsWith(card.CardParameter.CardName + @"."))
                        {
                            cardName = card.CardParameter.CardName;
                            shortName = shortName.Remove(0, cardName.Length + 1);
                            break;
                        }
                        if (shortName.StartsWith(card.CardParameter.DefaultName + @"."))
                        {
                            cardName = card.CardParameter.DefaultName;
                            shortName = shortName.Remove(0, cardName.Length + 1);
                            break;
                        }
                    }
                }
            }

            return cardName;
        }

        /// <summary>
        /// Maps a persist string to the first registered dock form with the same persist string.
        /// Returns null when nothing matches, when the match is shown modally, or on error.
        /// </summary>
        private IDockContent GetContentFromPersistString(string persistString)
        {
            try
            {
                foreach (var form in LORREVEXForms)
                {
                    var dockForm = form as DockForm;
                    if (dockForm != null)
                    {
                        if (persistString == dockForm.GetPersistString())
                        {
                            // Ignore forms which are shown modal e.g. CardSelection
                            if (!dockForm.ShowModalFromToolsMenu)
                            {
                                return dockForm;
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Example: title "Tool" with no instance gives DataPath\ToolOptions.xml. Instance "A"
        /// gives DataPath\Tool_A_Options.xml.
        /// </summary>
        private string GetDefaultFileName()
        {
            string fileName;
            if (Program.Instance == string.Empty)
            {
                fileName = Program.DataPath + @"\" + AssemblyTitle + @"Options.xml";
            }
            else
            {
                fileName = Program.DataPath + @"\" + AssemblyTitle + @"_" + Program.Instance + @"_Options.xml";
            }
            return fileName;
        }

        /// <summary>
        /// When name ends with "." plus the suffix, shortName receives the part before the dot and
        /// the result is true; otherwise shortName is untouched. Example: "Speed.max" with suffix
        /// "max" gives 9 - 3 - 1 = 5 characters, "Speed".
        /// </summary>
        private static bool GetStored(string name, ref string shortName, string suffix)
        {
            bool result;
            if (name.EndsWith(@"." + suffix))
            {
                shortName = name.Substring(0, name.Length - suffix.Length - 1);
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Forwards the change to the script engine only when one exists.
        /// </summary>
        private void GlobalVariableChanged(object sender, GlobalVariableChangedEventArgs e)
        {
            ScriptEngine?.GlobalVariableChanged(e);
        }

        /// <summary>
        /// Dock forms are hidden through the DockForm type and all other forms through their own
        /// Hide.
        /// </summary>
        private void HideAll()
        {
            foreach (var item in LORREVEXForms)
            {
                var dockForm = item as DockForm;
                if (dockForm != null)
                {
                    dockForm.Hide();
                }
                else
                {
                    item.Hide();
                }
            }
        }

        /// <summary>
        /// Sends the application to the tray: hides the main form and floating windows, then shows
        /// the notify icon.
        /// </summary>
        private void HideToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                Hide();
                HideAllFlotingWindows();
                ShowNotifyIcon();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        /// <summary>
        /// Imports only the dock window positions from the chosen project file, not its other
        /// options.
        /// </summary>
        private void ImportToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                openProjectDialog.Title = @"Import window positions from project";
                if (openProjectDialog.ShowDialog() == DialogResult.OK)
                {
                    var fileName = openProjectDialog.FileName;
                    LoadDockContentFromFile(fileName);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        /// <summary>
        /// Each channel is created and registered at most once. The null checks stop repeated calls
        /// from registering the same channel again. The false argument registers it without
        /// requesting channel security.
        /// </summary>
        private void InitClientChannel()
        {
            // Setup the client
            // Create the client channel
            if (ipcChannel == null)
            {
                ipcChannel = new IpcChannel();
                ChannelServices.RegisterChannel(ipcChannel, false);
            }
            if (tcpChannel == null)
            {
                tcpChannel = new TcpChannel();
                ChannelServices.RegisterChannel(tcpChannel, false);
            }
        }

        /// <summary>
        /// Options are reset to defaults before parsing, so a failed parse leaves default options
        /// with the application title rather than the previous ones.
        /// </summary>
        protected void LoadOptionsFromString(string content)
        {
            try
            {
                ClearOptions();
                Options = (OptionsData) OptionsBase.LoadFromString(content, Program.OptionsType);
            }
            catch
            {
                // Ignore errors - maybe old version of options
            }
        }

        /// <summary>
        /// Logs the message at Info level and adds it to the log view, passing the inverse of
        /// receive.
        /// </summary>
        protected void Log(object instance, string message, bool receive)
        {
            Logger.Log(instance.ToString(), LogLevel.Info, message);
            AddLogLine(message, !receive);
        }

        /// <summary>
        /// Merge menus from toolmonitor
        /// </summary>
        protected void MergeMainMenus(MenuStrip menuStrip)
        {
            // The count is captured first because each insert moves the item out of the source
            // strip, since a ToolStripItem has a single owner. That is why index 0 is always
            // taken. Items land from index 3 onward in their original order, which needs at least
            // three items already in mainMenuStrip.
            var menuStripsLength = menuStrip.Items.Count;
            for (var i = 0; i < menuStripsLength; i++)
            {
                var cloneMenu = menuStrip.Items[0];
                mainMenuStrip.Items.Insert(3 + i, cloneMenu);
            }
            menuStrip.Visible = false;
            menuStrip.Enabled = false;
        }

        /// <summary>
        /// A lock cancels closing outright. A non-embedded form that hides on exit is only hidden.
        /// Otherwise the user may confirm closing a COM server and is offered to save changed
        /// options. Script stop, preset save and teardown then run in that order, and a failure in
        /// one is logged without skipping the next.
        /// </summary>
        protected virtual void OnMainFormFormClosing(object sender, FormClosingEventArgs e)
        {
            if (lockProjectChangesAndExit)
            {
                e.Cancel = true;
                return;
            }
            if (!IsEmbedded)
            {
                if (Program.HideOnExit)
                {
                    e.Cancel = true;
                    Hide();
                    return;
                }

                if (!Program.CanClose)
                {
                    if (MessageBox.Show(@"Warning!" + Environment.NewLine + Environment.NewLine +
                                        "The program was started as a COM/DCOM server. If You close the program the host program can fail.", "Warning",
                                        MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Cancel)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                // CheckOptionsChanged must run before the prompt so that optionsChanged and
                // onlyLayoutChanged reflect the current state. Choosing Yes saves the current
                // preset, and SavePreset below still runs afterwards.
                if (!ignoreChanges && !Program.IsEmbeddedTool && !Program.NoConfirm)
                {
                    CheckOptionsChanged();
                    if (optionsChanged)
                    {
                        switch (MessageBox.Show(
                                (onlyLayoutChanged ? "The Layout was" : "The Options were") + " changed. Save changes to " + CurrentPreset + "?",
                                "Options changed", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
                        {
                            case DialogResult.Cancel:
                                e.Cancel = true;
                                return;
                            case DialogResult.Yes:
                                TrySaveCurrentPreset();
                                break;
                            case DialogResult.No:
                                break;
                        }
                    }
                }
            }
            if (ScriptEngine != null)
            {
                ScriptEngine.TryStopScript();
            }
            try
            {
                SavePreset();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
            try
            {
                DeinitializeMainForm();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
            }
        }

        /// <summary>
        /// Hook that derived forms can override; the base returns true.
        /// </summary>
        protected virtual bool OnShowOptions()
        {
            return true;
        }

        /// <summary>
        /// Resets the event list and the form registry, then runs the initializers in a fixed
        /// order. The logger source is the instance name when one is set, otherwise the assembly
        /// title.
        /// </summary>
        protected virtual void PreInitializeForms()
        {
            eventList = new List<String>();
            LORREVEXForms.Clear();
            var asmTitle = AssemblyTitle;
            var sourceName = (Program.Instance == string.Empty) ? asmTitle : Program.Instance;
            InitializeLogger(asmTitle, sourceName);
            InitializeTrace();
            InitializeHelp();
            InitializeChangeLog();
            InitializeVisu();
            InitializeGlobalVariables();
            InitializeScriptEngine();
            InitializeVirtualInterface();
            InitializeVisuMenus();
            InitializeMainMenu();
            InitializeStatusLight();
            InitializeLogicDesigners();
            InitializeTools();
            InitializeClock();
            InitializeToolbar();
            InitializeIcon();
        }    

        /// <summary>
        /// Removes every occurrence of tag="value", including the closing quote. Example: in `x
        /// ActivePane="3"`, the match starts at 2 and the closing quote is at 15, so 14 characters
        /// are removed.
        /// </summary>
        private static string RemoveTag(string actualOptions, string tag)
        {
            tag = tag + "\"";
            var removeTag = true;
            while (removeTag)
            {
                var startIndex = actualOptions.IndexOf(tag);
                if (startIndex >= 0)
                {
                    var endIndex = actualOptions.IndexOf("\"", startIndex + tag.Length);
                    if (endIndex >= startIndex + tag.Length)
                    {
                        actualOptions = actualOptions.Remove(startIndex, endIndex - startIndex + 1);
                    }
                }
                else
                {
                    removeTag = false;
                }
            }
            return actualOptions;
        }

        /// <summary>
        /// Pushes the current options to every registered form in list order, forwarding the layout
        /// flag.
        /// </summary>
        protected virtual void UpdateOptions(bool wihtLayout)
        {
            for (var i = 0; i < LORREVEXForms.Count; i++)
            {
                LORREVEXForms[i].UpdateOptions(wihtLayout);
            }
        }

        /// <summary>
        /// Refreshes the menus first, then copies the main form's UserLevel and TestMode to each
        /// dock form. Other forms are not updated here.
        /// </summary>
        protected virtual void UpdateRemoteMode()
        {
            UpdateMenuMode();
            foreach (var lorrevexForm in LORREVEXForms)
            {
                var dockForm = lorrevexForm as DockForm;
                if (dockForm != null)
                {
                    dockForm.UserLevel = UserLevel;
                    dockForm.TestMode = TestMode;
                }
            }
        }

        /// <summary>
        /// Shows the main form's icon in the tray with a balloon requested for 1000 ms, telling the
        /// user how to restore the window.
        /// </summary>
        public void ShowNotifyIcon()
        {
            notifyIcon.Icon = Icon;
            notifyIcon.Visible = true;
            notifyIcon.BalloonTipTitle = AssemblyTitle;
            notifyIcon.BalloonTipText = AssemblyTitle + @" can be restored via task bar.";
            notifyIcon.ShowBalloonTip(1000);
        }

        #endregion Methods 
    }
}

#endregion << LORREVEX.Framework >>
