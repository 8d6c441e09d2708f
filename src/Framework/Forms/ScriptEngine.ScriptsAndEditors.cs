/*
 * Keeps the script editor's state and wires it together. There is one base script editor and a
 * growing list of project script editors, with a title list kept in step with that list. Every
 * editor sits in its own dock window, and a loaded layout finds each window by its persist string.
 * Editing a project script drops the active compiled script, so GetValue compiles again when next
 * asked. The virtual interface methods forward to the active script through a local copy of the
 * field. Persistent values live in one XML file that is read whole and written back under a lock
 * on every call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.DebuggerInterface;
using LORREVEX.Framework.Interface;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.ScriptReportData;
using LORREVEX.Framework.WinFormsUI.Docking;
using VelneNo.Editor;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// The script editor: base script (own file beside the program data) and project scripts (kept
    /// in the setup) in tabs of an inner dock panel, a trace of the script's Debug output and a
    /// debug input that runs one call in the compiled script.
    /// </summary>
    public partial class ScriptEngine
    {
        #region Fields

        private const string DebugAssemblyCache = "DebugAssemblyCache";
        /// <summary>
        /// Persist string of the base script window in a saved layout.
        /// </summary>
        private const string BaseScript = "BaseScript";
        private const string DebugCodeString = "DebugCode";
        /// <summary>
        /// Prefix of each project script window's persist string; the editor's list index is
        /// appended, e.g. ProjectScript0 for the first project script.
        /// </summary>
        private const string AddProjectScript = "ProjectScript";
        // {0} = data path, {1} = assembly title
        private const string BaseScriptFileName = "{0}\\{1}.BaseScript.cs";

        private readonly MainForm mainForm;
        private readonly ScriptEngineOptions scriptEngineOptions;
        private readonly Type interfaceType;
        private readonly Dictionary<string, Assembly> scriptHashtable = new Dictionary<string, Assembly>();
        /// <summary>
        /// Kept free of duplicates by RegisterNamespace.
        /// </summary>
        private readonly List<string> additionalNamespaces = new List<string>();
        private readonly List<string> debugHistory = new List<string>();
        /// <summary>
        /// Entry i is the editor of the project script titled addProjecTitels[i], and the project
        /// explorer shows it at row i + 1, after the base script row.
        /// </summary>
        private readonly List<SyntaxEdit> addProjectTextEditors = new List<SyntaxEdit>();
        /// <summary>
        /// Changed only together with addProjectTextEditors, at the same index, so both lists stay
        /// the same length.
        /// </summary>
        private readonly List<string> addProjecTitels = new List<string>();
        /// <summary>
        /// Guards the read, change and write of the persistent values file, since every access
        /// loads the whole file again.
        /// </summary>
        private readonly object persistentValuesLock = new object();

        /// <summary>
        /// Null when no script is compiled; readers copy it to a local first, so their null check
        /// and their call use the same object even if the field is cleared in between.
        /// </summary>
        private Script activeUserScript;
        private int activeUserScriptIndex;
        private string baseCodeFile = String.Empty;
        private string debugCodeFile = String.Empty;
        private string[] addProjectCodeFile = new string[0];
        private bool errorMarked;
        private bool updateFromOptionsActive;
        private bool loadActive;
        private bool baseTextEditorWasEmpty;
        private DebuggerController debuggerController;

        private DockPanel dockPanel;
        private SyntaxEdit baseTextEditor;
        private TraceView traceView;
        private ComboBox debugInputComboBox;
        private ProgressBar progressBar;
        private Timer saveTimer;
        private Timer timer;
        private ListBox projectExplorerListBox;
        private DockForm projectExplorerDockFrom;
        private DockForm scriptExplorerDockFrom;
        private ReflectionWindow reflectionWindow;

        #endregion

        public ScriptEngine(MainForm mainForm, ScriptEngineOptions scriptEngineOptions, Type interfaceType)
            : base(mainForm.Logger, mainForm.Trace, "Script", scriptEngineOptions)
        {
            this.mainForm = mainForm;
            this.scriptEngineOptions = scriptEngineOptions;
            this.interfaceType = interfaceType;
            // Runs first, so the editors, trace view and dock panel already exist when
            // UpdateFromOptions runs.
            InitializeComponent();
            UpdateFromOptions();
        }

        /// <summary>
        /// Builds every control in code; the dock windows are only constructed here and get into
        /// dockPanel later, through a loaded layout or a Show call.
        /// </summary>
        private void InitializeComponent()
        {
            Name = "ScriptEngine";
            ClientSize = new Size(800, 600);

            dockPanel = new DockPanel { Dock = DockStyle.Fill };
            traceView = new TraceView { Dock = DockStyle.Bottom, Height = 150 };
            debugInputComboBox = new ComboBox { Dock = DockStyle.Fill };
            var debugButton = new Button { Text = "Debug", Dock = DockStyle.Right, Width = 75 };
            debugButton.Click += DebugButtonClick;
            progressBar = new ProgressBar { Dock = DockStyle.Right, Width = 100, Style = ProgressBarStyle.Marquee, Visible = false };
            var debugPanel = new Panel { Dock = DockStyle.Top, Height = 24 };
            debugPanel.Controls.AddRange(new Control[] { debugInputComboBox, debugButton, progressBar });

            var toolStrip = new ToolStrip();
            toolStrip.Items.Add("Create", null, CreateToolStripMenuItemClick);
            toolStrip.Items.Add("Run", null, RunToolStripMenuItemClick);
            toolStrip.Items.Add("Stop", null, StopToolStripMenuItemClick);
            toolStrip.Items.Add("Debugger", null, (sender, e) => LaunchDebugger());
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add("Save", null, SaveToolStripMenuItemClick);
            toolStrip.Items.Add("Load", null, LoadToolStripMenuItemClick);

            // The last control added is docked first: tool strip and debug input on top, the trace
            // at the bottom and the editors in the rest.
            Controls.AddRange(new Control[] { dockPanel, new Splitter { Dock = DockStyle.Bottom }, traceView, debugPanel, toolStrip });

            baseTextEditor = new SyntaxEdit();
            baseTextEditor.TextChanged += BaseTextEditorControlTextChanged;
            new ScriptDockForm(() => BaseScript, "Base script", baseTextEditor);

            projectExplorerListBox = new ListBox { IntegralHeight = false, ContextMenuStrip = new ContextMenuStrip() };
            projectExplorerListBox.DoubleClick += (sender, e) => ((DockForm)GetSelectedTextEditor().Parent).Show(dockPanel);
            projectExplorerListBox.ContextMenuStrip.Items.Add("Add project script", null, (sender, e) => AddNewProjectTab());
            projectExplorerListBox.ContextMenuStrip.Items.Add("Remove project script", null, (sender, e) => RemoveSelectedProjectTab());
            projectExplorerDockFrom = new ScriptDockForm(() => "ProjectExplorer", "Project explorer", projectExplorerListBox);
            RefreshProjectExplorer();

            reflectionWindow = new ReflectionWindow();
            scriptExplorerDockFrom = new ScriptDockForm(() => "ScriptExplorer", "Script explorer", reflectionWindow);

            // The base script is saved once typing pauses (see BaseTextEditorControlTextChanged).
            saveTimer = new Timer { Interval = 2000 };
            saveTimer.Tick += (sender, e) => SaveScript();
            timer = new Timer { Interval = 250, Enabled = true };
            timer.Tick += TimerTick;
        }

        #region Script

        public bool CreateScript(bool reportErrors, bool debugActive, bool createDebugInformation)
        {
            bool scriptEmpty;
            // Overload for callers that don't need to know whether the script was empty; the out
            // value is dropped.
            return CreateScript(reportErrors, debugActive, createDebugInformation, out scriptEmpty);
        }

        public Script GetScript()
        {
            return activeUserScript;
        }

        /// <summary>
        /// Drops the active script: its threads are aborted and it is told to deinitialize, so the
        /// next run compiles the editors again.
        /// </summary>
        private void ClearScript()
        {
            // The field is nulled before teardown, so the virtual interface methods stop reaching
            // this script at once, while the local copy is still aborted and disposed.
            Script script = activeUserScript;
            if (script != null)
            {
                activeUserScript = null;
                reflectionWindow.SetActiveUserScript(null);
                script.AbortScript();
                // An exception from Deinitialize or Dispose goes to DebugException instead of to
                // the caller; Dispose is skipped when Deinitialize throws.
                try
                {
                    script.Deinitialize();
                    script.Dispose();
                }
                catch (Exception ex)
                {
                    DebugException(ex);
                }
            }
        }

        public void StopScript()
        {
            // Unlike ClearScript, this keeps the aborted script as the active one, so GetValue
            // does not compile again afterwards.
            if (activeUserScript != null)
            {
                Logger.Log(Name, LogLevel.Info, "Stop script");
                activeUserScript.AbortScript();
            }
        }

        public void TryStopScript()
        {
            // Same as StopScript, but an exception is logged at Error and ErrorTrace level instead
            // of thrown.
            try
            {
                StopScript();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.Message + ": " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts the debugger assistant with the written script sources and runs the script.
        /// </summary>
        public void LaunchDebugger(string title, string[] codeFiles)
        {
            if (debuggerController == null)
            {
                // Created once and reused by every later launch.
                debuggerController = new DebuggerController();
            }
            debuggerController.StartDebugger();
            debuggerController.SendDebugMessage("Debugging " + title);
            // All code files are read and joined by newlines into one text for the debugger; a
            // file that can't be read throws from here, before the debugger is shown.
            debuggerController.SendCode(String.Join(Environment.NewLine, codeFiles.Select(File.ReadAllText)));
            debuggerController.ShowDebugger();
            // activeUserScript is used without a null check, so a script must have been created
            // before this is called.
            activeUserScript.BeginAsync();
        }

        /// <summary>
        /// Adds a namespace that the generated script code imports with a using line.
        /// </summary>
        public void RegisterNamespace(string nameSpace)
        {
            if (!additionalNamespaces.Contains(nameSpace))
            {
                additionalNamespaces.Add(nameSpace);
            }
        }

        #endregion

        #region Editors

        private string GetBaseTextEditorText()
        {
            return GetSyntaxEditorTextSafe(baseTextEditor);
        }

        private string[] GetAddProjectTextEditorText()
        {
            // One text per project editor, in the same order as addProjecTitels.
            return addProjectTextEditors.ConvertAll(GetSyntaxEditorTextSafe).ToArray();
        }

        /// <summary>
        /// The editor text, read on the editor's thread when called from another one.
        /// </summary>
        private string GetSyntaxEditorTextSafe(SyntaxEdit syntaxEdit)
        {
            if (syntaxEdit.InvokeRequired)
            {
                // Invoke blocks until the editor's thread has read the text; the inner call then
                // takes the direct path below.
                return (string)syntaxEdit.Invoke(new Func<string>(() => GetSyntaxEditorTextSafe(syntaxEdit)));
            }
            // A null text is returned as an empty string.
            return syntaxEdit.Text ?? String.Empty;
        }

        /// <summary>
        /// Adds a project script tab (not shown yet).
        /// </summary>
        private void AddProjectTab(string tab)
        {
            var textEditor = new SyntaxEdit();
            // Any edit clears the error marks and drops the compiled script, so the next use
            // compiles the changed text.
            textEditor.TextChanged += (sender, e) =>
                                          {
                                              ResetMarkedErrors();
                                              ClearScript();
                                          };
            addProjectTextEditors.Add(textEditor);
            addProjecTitels.Add(tab);
            // The persist string is computed on each call from the editor's current index, so it
            // still matches after earlier tabs are removed.
            new ScriptDockForm(() => AddProjectScript + addProjectTextEditors.IndexOf(textEditor), tab, textEditor);
            RefreshProjectExplorer();
        }

        private void AddNewProjectTab()
        {
            // Starts at count + 1 and counts up past titles in use, e.g. with Project 1 and
            // Project 3 left after a removal, 3 is taken, so the new tab becomes Project 4.
            int number = addProjecTitels.Count + 1;
            while (addProjecTitels.Contains("Project " + number))
            {
                number++;
            }
            AddProjectTab("Project " + number);
            ((DockForm)addProjectTextEditors[addProjectTextEditors.Count - 1].Parent).Show(dockPanel);
            // A new script changes the set that is compiled, so the active script is dropped.
            ClearScript();
        }

        private void RemoveSelectedProjectTab()
        {
            // Row 0 is the base script, which can't be removed, and project row i maps to list
            // index i - 1; no selection (-1) gives -2, which is also skipped.
            int index = projectExplorerListBox.SelectedIndex - 1;
            if (index >= 0 && MessageBox.Show("Remove project script \"" + addProjecTitels[index] + "\"?", Text, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                SyntaxEdit textEditor = addProjectTextEditors[index];
                // Editor and title are removed at the same index to keep both lists parallel.
                addProjectTextEditors.RemoveAt(index);
                addProjecTitels.RemoveAt(index);
                ((DockForm)textEditor.Parent).Deinitialize();
                ClearScript();
                RefreshProjectExplorer();
            }
        }

        private void RefreshProjectExplorer()
        {
            // Row order matches GetSelectedTextEditor and RemoveSelectedProjectTab: base script
            // first, then the project titles in list order.
            projectExplorerListBox.Items.Clear();
            projectExplorerListBox.Items.Add("Base script");
            projectExplorerListBox.Items.AddRange(addProjecTitels.ToArray());
        }

        /// <summary>
        /// The editor selected in the project explorer, the base script when none is.
        /// </summary>
        private SyntaxEdit GetSelectedTextEditor()
        {
            int index = projectExplorerListBox.SelectedIndex;
            // Row 0 and no selection (-1) both give the base editor; row 2 gives
            // addProjectTextEditors[1].
            return index > 0 ? addProjectTextEditors[index - 1] : baseTextEditor;
        }

        private List<DockForm> GetDockForms()
        {
            // Every window a saved layout may name: the base editor, both explorers and each
            // project editor.
            var dockForms = new List<DockForm> { (DockForm)baseTextEditor.Parent, projectExplorerDockFrom, scriptExplorerDockFrom };
            dockForms.AddRange(addProjectTextEditors.Select(textEditor => (DockForm)textEditor.Parent));
            return dockForms;
        }

        private void LoadDockContent(string layout)
        {
            // Errors while reading the layout are logged and not passed to the caller.
            try
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(layout)))
                {
                    // Each persist string in the layout is matched against the current windows, so
                    // a layout that names a project index which no longer exists finds no window
                    // for it.
                    dockPanel.LoadFromXml(stream, persistString => GetDockForms().FirstOrDefault(dockForm => dockForm.GetPersistString() == persistString));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.Message + ": " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes the base script to its file.
        /// </summary>
        public void SaveScript()
        {
            try
            {
                saveTimer.Stop();
                // The path is built from the base directory and the assembly title, e.g.
                // <base>\<title>.BaseScript.cs. Stopping saveTimer first means each start of the
                // timer produces a single save.
                File.WriteAllText(String.Format(BaseScriptFileName, GetBaseDirectoryName(), AssemblyTitle), GetBaseTextEditorText());
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.Message + ": " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Loads a file into the script selected in the project explorer.
        /// </summary>
        private void LoadSelectedScript()
        {
            try
            {
                using (var openFileDialog = new OpenFileDialog { Filter = "C# script (*.cs)|*.cs|All files (*.*)|*.*" })
                {
                    if (openFileDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        SyntaxEdit textEditor = GetSelectedTextEditor();
                        // The file replaces the text of the selected editor, which is the base
                        // script when nothing is selected.
                        textEditor.LoadFile(openFileDialog.FileName);
                        ((DockForm)textEditor.Parent).Show(dockPanel);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.Message + ": " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Project scripts, trace height and editor layout go into the setup.
        /// </summary>
        public override void UpdateOptions(bool withLayout)
        {
            // The lists are copied, so later edits to the tabs don't change the stored options.
            scriptEngineOptions.AddTabs = new List<string>(addProjecTitels);
            scriptEngineOptions.AddText = new List<string>(GetAddProjectTextEditorText());
            scriptEngineOptions.TraceBoxHeight = traceView.Height;
            if (withLayout)
            {
                // The layout is taken only when withLayout is set; otherwise the stored layout
                // stays as it was.
                scriptEngineOptions.Layout = MainForm.DockContentToString(dockPanel);
            }
        }

        public void OnPresetSave()
        {
            UpdateOptions(true);
            SaveScript();
        }

        public override void Deinitialize()
        {
            timer.Stop();
            // A running saveTimer means a base script save is still pending, so it is written
            // before the editors go away.
            if (saveTimer.Enabled)
            {
                SaveScript();
            }
            // The script is dropped before the windows are torn down.
            ClearScript();
            GetDockForms().ForEach(dockForm => dockForm.Deinitialize());
            base.Deinitialize();
        }

        #endregion

        #region Virtual interface (the main form asks the running script first)

        public bool OnGetValue(string name, out double value)
        {
            // Each getter sets a default first (0, an empty string or array, or None), so the out
            // value is defined when there is no script; false then means the script did not handle
            // the name.
            value = 0;
            Script script = activeUserScript;
            // The local copy keeps the null check and the call on the same script.
            return script != null && script.OnGetValue(name, out value);
        }

        public bool OnGetString(string name, out string value)
        {
            value = String.Empty;
            Script script = activeUserScript;
            return script != null && script.OnGetString(name, out value);
        }

        public bool OnGetStream(string name, out double[] value)
        {
            value = new double[0];
            Script script = activeUserScript;
            return script != null && script.OnGetStream(name, out value);
        }

        public bool OnGetStringStream(string name, out string[] value)
        {
            value = new string[0];
            Script script = activeUserScript;
            return script != null && script.OnGetStringStream(name, out value);
        }

        public bool OnGetInterfaceType(string name, out VirtualInterfaceType virtualInterfaceType)
        {
            virtualInterfaceType = VirtualInterfaceType.None;
            Script script = activeUserScript;
            return script != null && script.OnGetInterfaceType(name, out virtualInterfaceType);
        }

        public bool OnSetValue(string name, string value)
        {
            Script script = activeUserScript;
            return script != null && script.OnSetValue(name, value);
        }

        public bool OnSetEvent(string name)
        {
            Script script = activeUserScript;
            return script != null && script.OnSetEvent(name);
        }

        public bool OnSetStream(string name, double[] value)
        {
            Script script = activeUserScript;
            return script != null && script.OnSetStream(name, value);
        }

        public bool OnSetStringStream(string name, string[] value)
        {
            Script script = activeUserScript;
            return script != null && script.OnSetStringStream(name, value);
        }

        /// <summary>
        /// "ExecuteUserScriptByRef.Name(arguments)" (Script.ExecuteUserScript) returns the
        /// arguments after the call and the result as one parameter string.
        /// </summary>
        public override int GetValue(string name, out string value, bool query, bool stored)
        {
            int count = 0;
            value = String.Empty;
            // GetAttribute works on name by reference; the compare below runs on the name it
            // leaves.
            string attribute = GetAttribute(ref name);
            if (name == "ExecuteUserScriptByRef")
            {
                // A missing script is compiled first, without error reporting or debugging.
                if (activeUserScript == null) CreateScript(false, false, false);
                value = (string)ExecuteUserScript(attribute, typeof(string), query, ref count, String.Empty, false, true);
            }
            // count is filled by ExecuteUserScript by reference and stays 0 for every other name.
            return count;
        }

        public void GlobalVariableChanged(GlobalVariableChangedEventArgs globalVariableChangedEventArgs)
        {
            Script script = activeUserScript;
            if (script != null)
            {
                // An error from the script's handler goes to DebugException and is not passed back
                // to the caller.
                try
                {
                    script.GlobalVariableChanged(globalVariableChangedEventArgs);
                }
                catch (Exception ex)
                {
                    DebugException(ex);
                }
            }
        }

        public void SetTestManagerEvent(ushort processIdent, string remoteIdent, ushort eventNumber, string eventName, int intInfo, string stringInfo)
        {
            Script script = activeUserScript;
            if (script != null)
            {
                try
                {
                    script.OnTestManagerEvent(processIdent, remoteIdent, eventNumber, eventName, intInfo, stringInfo);
                }
                catch (Exception ex)
                {
                    DebugException(ex);
                }
            }
        }

        /// <summary>
        /// The device (program instance) this tool monitor runs for.
        /// </summary>
        public string ActualDevice
        {
            get { return mainForm.Program.Instance; }
        }

        #endregion

        #region Persistent values (kept in a file beside the program data, across runs)

        private string PersistentValuesFileName
        {
            // One file per assembly title in the base directory, e.g.
            // <base>\<title>.PersistentValues.xml.
            get { return GetBaseDirectoryName() + "\\" + AssemblyTitle + ".PersistentValues.xml"; }
        }

        /// <summary>
        /// Name -> value as XML of its own type.
        /// </summary>
        private SerializableDictionary<string, string> LoadPersistentValues()
        {
            // No file yet means no stored values; the first SetPersistentValue creates the file.
            if (!File.Exists(PersistentValuesFileName))
            {
                return new SerializableDictionary<string, string>();
            }
            return (SerializableDictionary<string, string>)OptionsBase.LoadFromString(File.ReadAllText(PersistentValuesFileName), typeof(SerializableDictionary<string, string>));
        }

        private static string ToXml(object value)
        {
            // The serializer is built for the runtime type of value, so a null value throws here.
            var writer = new StringWriter();
            new XmlSerializer(value.GetType()).Serialize(writer, value);
            return writer.ToString();
        }

        public void SetPersistentValue(string name, object value)
        {
            lock (persistentValuesLock)
            {
                // The whole file is read, changed and written back inside the lock, so two setters
                // in this process don't lose each other's value.
                SerializableDictionary<string, string> values = LoadPersistentValues();
                // Each value is stored as XML of its own type, so GetPersistentValue must be given
                // that same type to read it back.
                values[name] = ToXml(value);
                File.WriteAllText(PersistentValuesFileName, ToXml(values));
            }
        }

        /// <summary>
        /// Null when no value of that name is stored.
        /// </summary>
        public object GetPersistentValue(string name, Type type)
        {
            string xml;
            lock (persistentValuesLock)
            {
                // The stored XML is read with the caller's type; a name that is absent gives null.
                return LoadPersistentValues().TryGetValue(name, out xml) ? OptionsBase.LoadFromString(xml, type) : null;
            }
        }

        public string[] GetPersistentValues()
        {
            lock (persistentValuesLock)
            {
                return LoadPersistentValues().Keys.ToArray();
            }
        }

        public void DeletePersistentValue(string name)
        {
            lock (persistentValuesLock)
            {
                SerializableDictionary<string, string> values = LoadPersistentValues();
                // The file is rewritten only when the name was present.
                if (values.Remove(name))
                {
                    File.WriteAllText(PersistentValuesFileName, ToXml(values));
                }
            }
        }

        public void DeletePersistentValue()
        {
            lock (persistentValuesLock)
            {
                // Removes all values at once; File.Delete does not throw when the file is missing.
                File.Delete(PersistentValuesFileName);
            }
        }

        #endregion

        /// <summary>
        /// The script's Debug output (time and text of each trace line) as a report table.
        /// </summary>
        public ScriptReportDataSet.ScriptReportDataTable CreateScriptReport()
        {
            if (InvokeRequired)
            {
                // When called from another thread, the method runs itself on the UI thread and
                // hands back the table.
                return (ScriptReportDataSet.ScriptReportDataTable)Invoke(new Func<ScriptReportDataSet.ScriptReportDataTable>(CreateScriptReport));
            }
            var table = new ScriptReportDataSet.ScriptReportDataTable();
            table.Columns.Add("Time");
            table.Columns.Add("Text");
            foreach (string line in traceView.GetAllLogLines())
            {
                // Each line splits at its first tab into Time and Text, e.g. t<TAB>debugged 1
                // gives two cells; a line with no tab fills only Time.
                table.Rows.Add(line.Split(new[] { '\t' }, 2));
            }
            return table;
        }

        /// <summary>
        /// A window of the inner dock panel that holds one control.
        /// </summary>
        private class ScriptDockForm : DockForm
        {
            /// <summary>
            /// Asked on each layout save or load, so the name can follow changing state such as a
            /// project editor's index.
            /// </summary>
            private readonly Func<string> persistString;

            public ScriptDockForm(Func<string> persistString, string text, Control control)
            {
                this.persistString = persistString;
                Text = text;
                TabText = text;
                control.Dock = DockStyle.Fill;
                // The control becomes a child of this window, so each editor's Parent is its
                // ScriptDockForm, which the DockForm casts elsewhere depend on.
                Controls.Add(control);
            }

            public override string GetPersistString()
            {
                return persistString();
            }
        }

        /// <summary>
        /// Methods and current field and property values of the active user script.
        /// </summary>
        private class ReflectionWindow : TreeView
        {
            private Script script;

            public void SetActiveUserScript(Script activeUserScript)
            {
                script = activeUserScript;
                RefreshTreeView();
            }

            public void RefreshTreeView()
            {
                Nodes.Clear();
                if (script == null)
                {
                    return;
                }
                // DeclaredOnly limits the tree to members that the script's own runtime type
                // declares, leaving out inherited ones.
                const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                Type type = script.GetType();
                TreeNode methods = Nodes.Add("Methods");
                TreeNode values = Nodes.Add("Values");
                // Property accessors and other special-name methods, as well as names starting
                // with '<', are left out.
                foreach (MethodInfo method in type.GetMethods(flags).Where(method => !method.IsSpecialName && !method.Name.StartsWith("<")))
                {
                    methods.Nodes.Add(method.ToString());
                }
                foreach (FieldInfo field in type.GetFields(flags).Where(field => !field.Name.StartsWith("<")))
                {
                    values.Nodes.Add(field.Name + " = " + GetValueText(() => field.GetValue(script)));
                }
                // Indexers and write-only properties are skipped, since they can't be read without
                // arguments.
                foreach (PropertyInfo property in type.GetProperties(flags).Where(property => property.CanRead && property.GetIndexParameters().Length == 0))
                {
                    values.Nodes.Add(property.Name + " = " + GetValueText(() => property.GetValue(script, null)));
                }
                ExpandAll();
            }

            private static string GetValueText(Func<object> getValue)
            {
                // A getter that throws shows its message as the value, so one bad member doesn't
                // stop the rest of the tree.
                try
                {
                    bool isArray;
                    return BuildDebugString(getValue(), out isArray);
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
        }
    }
}
