/*
 * Builds a LIN main window that creates a docked set of windows for each configured LIN module:
 * line, diagnostics line, frames, signals, nodes and scheduler. It links those windows through
 * per-module controllers and loads each module's LDF file. InitializeForms first pads or trims
 * every per-module option array to the number of configured lines, so the same index i picks the
 * same module in every array, in ldfDataController and in formLinLines. LDF files can be loaded at
 * startup, from the Load file menu, or through the name-based SetValue interface. Every one of
 * these paths goes through loadLDFFile, which stores the latest messages for GetLDFFileWarnings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Controlling;
using LORREVEX.Forms;
using LORREVEX.Framework;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Tools;
using LORREVEX.Model;
using LORREVEX.Options;
using FramesOptions = LORREVEX.Options.FramesOptions;
using LDFSelectionOptions = LORREVEX.Options.LDFSelectionOptions;
using LinOptionsData = LORREVEX.Options.LinOptionsData;
using NodesOptions = LORREVEX.Options.NodesOptions;
using SchedulerOptions = LORREVEX.Options.SchedulerOptions;
using SignalsOptions = LORREVEX.Options.SignalsOptions;

namespace LORREVEX.Forms
{

    public partial class LinMainForm : LicensedMainForm
    {
        /// <summary>
        /// Names served by the name-based interface: SetValue handles LoadLDFFile, GetValue handles
        /// LoadedLDFFile and GetStream handles GetLDFFileWarnings.
        /// </summary>
        public enum VirtualInterfaceNames
        {
            LoadLDFFile,
            GetLDFFileWarnings,
            LoadedLDFFile
        }

        /// <summary>
        /// Created on the first click of the LDF editor menu item and reused afterwards; CanClose
        /// is false from creation until DeinitializeForms sets it to true.
        /// </summary>
        private FormLDFEditor ldfEditor;
        /// <summary>
        /// One line window per module, indexed like ldfDataController; loadLDFFile sets the
        /// LDfFileLoaded flag of the matching entry.
        /// </summary>
        private FormLINLine[] formLinLines;

        /// <summary>
        /// Filled in InitializeForms, so loadLDFFile and the interface handlers that index it can
        /// only work after that has run.
        /// </summary>
        public LDFDataController[] ldfDataController { get; private set; }
        /// <summary>
        /// Messages from the latest loadLDFFile call, for whichever module it loaded; it is emptied
        /// at the start of each call, so it never mixes the results of two loads.
        /// </summary>
        private string[] ldfErrorOrWarnings = new string[0];

        public LinMainForm()
        {
            InitializeComponent();

            // Hands the designer-built sub menu, which holds the Windows and LDF items, to
            // MergeMainMenus after the components exist.
            MergeMainMenus(subMenuStrip);
        }

        /// <summary>
        /// UpdateTitle and InitializeForms cast Program to LinProgram, so the program passed here
        /// has to be a LinProgram or those casts throw.
        /// </summary>
        public LinMainForm(Program program)
            : base(program)
        {
            InitializeComponent();

            MergeMainMenus(subMenuStrip);
        }

        protected override void DeinitializeForms()
        {
            if (ldfEditor != null)
            {
                // Sets CanClose to true, lifting the block set at creation, before the editor is
                // closed.
                ldfEditor.CanClose = true;
                ldfEditor.Close();
                // The closed editor is disposed; the menu creates a new one.
                ldfEditor = null;
            }
            // Stays null until InitializeForms has run, so a teardown before that only handles the
            // editor.
            if (formLinLines != null)
            {
                foreach (FormLINLine flines in formLinLines)
                {
                    // Closes each module's port before the base teardown runs.
                    flines.ClosePort();
                }
            }

            base.DeinitializeForms();
        }

        protected override void InitializeForms()
        {
            CheckAndSetHardwareGenerallyDisabled();
            AddFtdiDeviceList();


            LinOptionsData linOptionsData = (LinOptionsData)Options;

            // The module count comes from the LIN lines options alone; adjustOptions then resizes
            // every other per-module array to this count before any index is used.
            int numberOfLINModules = linOptionsData.LinesOptions.Count;
            adjustOptions(linOptionsData, numberOfLINModules);

            this.ldfDataController = new LDFDataController[numberOfLINModules];
            this.formLinLines = new FormLINLine[numberOfLINModules];

            // Clears the per-module menu entries first, so running InitializeForms again does not
            // duplicate them.
            windowsToolStripMenuItem.DropDownItems.Clear();
            openToolStripMenuItem.DropDownItems.Clear();

            for (int i = 0; i < numberOfLINModules; i++)
            {
                LineOptions linOptions = linOptionsData.LinesOptions.LineOptions[i];

                // The submenu for module i under Windows; it is captioned with the card name, and
                // the six windows of this module get their entries inside it.
                ToolStripMenuItem linModule = new ToolStripMenuItem()
                {
                    Name = "Module" + (i + 1),
                    Size = new Size(68, 20),
                    Text = linOptions.CardName,
                    Visible = true,
                };

                windowsToolStripMenuItem.DropDownItems.Add(linModule);

                ToolStripMenuItem loadLDFModule = new ToolStripMenuItem()
                {
                    Name = "OpenModule" + (i + 1),
                    Size = new Size(68, 20),
                    Text = linOptions.CardName,
                    Visible = true
                };

                // Every module's entry shares one handler, which finds its module by comparing the
                // clicked item's Text with CardName or DefaultName.
                loadLDFModule.Click += new EventHandler(openToolStripMenuItem_Click);
                openToolStripMenuItem.DropDownItems.Add(loadLDFModule);


                // One controller per module, shared by the line and diagnostics windows and
                // connected to frames and signals further down by UIInstaller.
                ReceivedMessagesController receivedMessagesController = new ReceivedMessagesController();

                //Online- und Offline-Button von Frames und Signals werden von einander kontrolliert
                //ReceivedMessagesController ist ein neuer Controller für die beiden Buttons
                formLinLines[i] = new FormLINLine(Logger, Trace, linOptions, receivedMessagesController, !((LinProgram)Program).ContinentalEdition);
                // AddDockForm receives a new empty entry in the module submenu, so each window of
                // the module gets its own entry in creation order.
                AddDockForm(formLinLines[i], linModule.DropDownItems.Add(string.Empty));



                // The diagnostics options are taken by the same index and overwritten at each
                // start: Active is copied from the LIN line, and each name gets a suffix, so a
                // card "LIN 1" yields "LIN 1_Diagnostics".
                LineOptions diagnosticsLinOptions = linOptionsData.DiagnosticsLinesOptions.LineOptions[i];

                diagnosticsLinOptions.Active = linOptions.Active;
                diagnosticsLinOptions.CardName = linOptions.CardName + "_Diagnostics";
                diagnosticsLinOptions.DefaultName = linOptions.DefaultName + "_Diagnostics";

                FormDiagnosticsLine formDiagnosticsLine;
                formDiagnosticsLine = new FormDiagnosticsLine(Logger, Trace, diagnosticsLinOptions, formLinLines[i], receivedMessagesController, !((LinProgram)Program).ContinentalEdition);
                AddDockForm(formDiagnosticsLine, linModule.DropDownItems.Add(string.Empty));

                // The frames, signals, nodes and scheduler options get the same suffix scheme, so
                // their names follow a renamed card on the next start.
                linOptionsData.FramesOptions[i].CardName = linOptions.CardName + "_Frames";
                linOptionsData.FramesOptions[i].DefaultName = linOptions.DefaultName + "_Frames";
                // The frames window receives this form, the line and diagnostics windows and the
                // module index i.
                FormFrames formFrames = new FormFrames(this, Logger, Trace, linOptionsData.FramesOptions[i], formLinLines[i], formDiagnosticsLine, i);
                AddDockForm(formFrames, linModule.DropDownItems.Add(string.Empty));

                linOptionsData.SignalsOptions[i].CardName = linOptions.CardName + "_Signals";
                linOptionsData.SignalsOptions[i].DefaultName = linOptions.DefaultName + "_Signals";
                FormSignals formSignals = new FormSignals(this, Logger, Trace, linOptionsData.SignalsOptions[i], formFrames, i);
                AddDockForm(formSignals, linModule.DropDownItems.Add(string.Empty));


                linOptionsData.NodesOptions[i].CardName = linOptions.CardName + "_Nodes";
                linOptionsData.NodesOptions[i].DefaultName = linOptions.DefaultName + "_Nodes";

                FormNodes formNodes = new FormNodes(Logger, Trace, linOptionsData.NodesOptions[i]);
                AddDockForm(formNodes, linModule.DropDownItems.Add(string.Empty));

                // Connects the nodes, frames and signals windows of one module;
                // InitializeSelectEvents is called once, right after construction.
                HighlightController highlightController = new HighlightController(formNodes, formFrames, formSignals);
                highlightController.InitializeSelectEvents();


                linOptionsData.SchedulerOptions[i].CardName = linOptions.CardName + "_Scheduler";
                linOptionsData.SchedulerOptions[i].DefaultName = linOptions.DefaultName + "_Scheduler";
                FormScheduler formScheduler = new FormScheduler(this, Logger, Trace, linOptionsData.SchedulerOptions[i], formLinLines[i], formDiagnosticsLine, i);
                AddDockForm(formScheduler, linModule.DropDownItems.Add(string.Empty));

                // Runs only after both the frames and the signals window exist, because it
                // receives both.
                receivedMessagesController.UIInstaller(formFrames, formSignals);

                // Must be stored before the next line, because loadLDFFile reads
                // ldfDataController[i].
                ldfDataController[i] = new LDFDataController(formLinLines[i], formDiagnosticsLine, highlightController, formScheduler, formSignals, formFrames, formNodes);

                // Uses forceLDF false, so when UseLDF is off the stored path is ignored and dummy
                // nodes are loaded instead. An exception is not caught here; it leaves
                // InitializeForms and the remaining modules are not built.
                loadLDFFile(linOptionsData.LDFSelectionOptions[i].PathToLDF, linOptionsData.LDFSelectionOptions[i], i, false);




            }
        }

        /// <summary>
        /// Makes every per-module array as long as the module count. For example, with 2 modules
        /// and 3 frames options the third is dropped, and with 1 frames option a default
        /// FramesOptions is appended.
        /// </summary>
        private static void adjustOptions(LinOptionsData options, int numberOfLINModules)
        {
            adjustLineOptionsLength("LIN", options.LinesOptions, numberOfLINModules);
            adjustLineOptionsLength("Diagnostics", options.DiagnosticsLinesOptions, numberOfLINModules);

            CardParameter[] framesOptions = adjustGeneralOptions(options.FramesOptions, numberOfLINModules);
            // adjustGeneralOptions returns CardParameter[], so each element is cast back into a
            // new typed array; this copy happens even when the length already matched.
            options.FramesOptions = new FramesOptions[framesOptions.Length];
            for (int i = 0; i < framesOptions.Length; i++)
                options.FramesOptions[i] = (FramesOptions)framesOptions[i];

            CardParameter[] nodesOptions = adjustGeneralOptions(options.NodesOptions, numberOfLINModules);
            options.NodesOptions = new NodesOptions[nodesOptions.Length];
            for (int i = 0; i < nodesOptions.Length; i++)
                options.NodesOptions[i] = (NodesOptions)nodesOptions[i];

            CardParameter[] signalsOptions = adjustGeneralOptions(options.SignalsOptions, numberOfLINModules);
            options.SignalsOptions = new SignalsOptions[signalsOptions.Length];
            for (int i = 0; i < signalsOptions.Length; i++)
                options.SignalsOptions[i] = (SignalsOptions)signalsOptions[i];

            CardParameter[] schedulerOptions = adjustGeneralOptions(options.SchedulerOptions, numberOfLINModules);
            options.SchedulerOptions = new SchedulerOptions[schedulerOptions.Length];
            for (int i = 0; i < schedulerOptions.Length; i++)
                options.SchedulerOptions[i] = (SchedulerOptions)schedulerOptions[i];

            CardParameter[] ldfSelectionOptions = adjustGeneralOptions(options.LDFSelectionOptions, numberOfLINModules);
            options.LDFSelectionOptions = new LDFSelectionOptions[ldfSelectionOptions.Length];
            for (int i = 0; i < ldfSelectionOptions.Length; i++)
                options.LDFSelectionOptions[i] = (LDFSelectionOptions)ldfSelectionOptions[i];
        }

        /// <summary>
        /// Keeps the existing entries in their order, trims from the end, or appends new lines; it
        /// works in place on linesOptions.
        /// </summary>
        private static void adjustLineOptionsLength(string name, LinesOptions linesOptions, int count)
        {
            // When the length already equals count, the array is left untouched.
            if (linesOptions.LineOptions.Length == count)
                return;

            List<LineOptions> lo = new List<LineOptions>();
            lo.AddRange(linesOptions.LineOptions);

            while (lo.Count > count)
            {
                lo.RemoveAt(lo.Count - 1);
            }
            while (lo.Count < count)
            {
                // The name uses the new 1-based position, so with 2 existing entries and count 4
                // this adds "LIN 3" and "LIN 4", or "Diagnostics 3" and "Diagnostics 4".
                string addedName = name + " " + (lo.Count + 1);
                lo.Add(new LineOptions()
                {
                    CardName = addedName,
                    DefaultName = addedName
                });
            }
            linesOptions.LineOptions = lo.ToArray();
        }

        /// <summary>
        /// Returns the same array when the length matches. Otherwise it returns a new array,
        /// trimmed from the end or padded with default instances of the array's element type.
        /// </summary>
        private static CardParameter[] adjustGeneralOptions(CardParameter[] cardParameter, int count)
        {
            if (cardParameter.Length == count)
                return cardParameter;

            List<CardParameter> co = new List<CardParameter>();
            co.AddRange(cardParameter);

            while (co.Count > count)
            {
                co.RemoveAt(co.Count - 1);
            }

            while (co.Count < count)
            {
                // The runtime type of the array, not its declared CardParameter[] type, decides
                // which default is appended.
                Type type = cardParameter.GetType();
                if (type == typeof(FramesOptions[]))
                {
                    co.Add(new LORREVEX.Options.FramesOptions());
                }
                else if (type == typeof(NodesOptions[]))
                {
                    co.Add(new LORREVEX.Options.NodesOptions());
                }
                else if (type == typeof(SignalsOptions[]))
                {
                    co.Add(new LORREVEX.Options.SignalsOptions());
                }
                else if (type == typeof(LDFSelectionOptions[]))
                {
                    co.Add(new LORREVEX.Options.LDFSelectionOptions());
                }
                else if (type == typeof(SchedulerOptions[]))
                {
                    co.Add(new LORREVEX.Options.SchedulerOptions());
                }
                else
                {
                    // Any other array type throws; this is reached only when padding is needed.
                    throw new Exception("Unknown options type in LIN Main Form");
                }
            }

            return co.ToArray();
        }

        /// <summary>
        /// Appends an edition suffix when the program's edition flag is set, then lets the base
        /// form build the title.
        /// </summary>
        public override void UpdateTitle(string extention)
        {
            LinProgram program = (LinProgram)this.Program;
            if (program.ContinentalEdition)
            {
                extention += " Fabrikam Edition";
            }
            base.UpdateTitle(extention);
        }

        /// <summary>
        /// Creates the editor once from LDFEditorOptions; every later click shows that same
        /// instance again.
        /// </summary>
        private void lDFEditorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ldfEditor == null)
            {
                ldfEditor = new FormLDFEditor(Logger, ((LinOptionsData)Options).LDFEditorOptions);
                ldfEditor.CanClose = false;
            }

            ldfEditor.Show();
        }

        /// <summary>
        /// Loads the LDF for module i. When forceLDF is false and UseLDF is off, it builds dummy
        /// nodes and a tester-present frame and clears the path, so LoadFile receives an empty
        /// path. The returned messages are logged as critical warnings and stored. On an exception
        /// the message is stored, the loaded flag is cleared and the exception is rethrown.
        /// </summary>
        private void loadLDFFile(string pathToLDF, LDFSelectionOptions options, int i, bool forceLDF)
        {
            ldfErrorOrWarnings = new string[0];
            try
            {
                LINFrame testerPresentFrame = null;
                // The cycle time is passed to LoadFile in both cases; the frame is null unless the
                // dummy branch built one.
                int testerPresentCycleTime = options.TesterPresentCycleTime;
                if (!forceLDF && !options.UseLDF)
                {
                    ldfDataController[i].CreateDummyNodes();
                    testerPresentFrame = ldfDataController[i].BuildTesterPresentFrame(options.TesterPresent);
                    // The empty path makes LDfFileLoaded false below, even though dummy content
                    // was loaded.
                    pathToLDF = string.Empty;
                }

                ldfErrorOrWarnings = ldfDataController[i].LoadFile(pathToLDF, testerPresentFrame, testerPresentCycleTime);
                // Logs the messages from last to first.
                for (int j = ldfErrorOrWarnings.Length - 1; j >= 0; j--)
                {
                    string ldfWarning = ldfErrorOrWarnings[j];
                    Logger.Log(this.GetType().ToString(), LogLevel.CriticalWarning, ldfWarning);
                }
                // The flag is true for any non-empty path that LoadFile accepted without throwing.
                formLinLines[i].LDfFileLoaded = pathToLDF != "";
            }
            catch (Exception ex)
            {
                ldfErrorOrWarnings = new string[] { ex.Message };
                formLinLines[i].LDfFileLoaded = false;
                // The menu handler catches this and shows an error box; InitializeForms, GetValue
                // and SetValue let it pass to their callers.
                throw;
            }
        }

        /// <summary>
        /// Asks for a file, loads it with forceLDF true and shows only the first stored message as
        /// a warning; every exception in here is logged with its stack trace and shown as an error
        /// box.
        /// </summary>
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                DialogResult dr = openFileDialog.ShowDialog(this);

                if (dr != DialogResult.OK)
                    return;

                LinesOptions linesOptions = ((LinOptionsData)Options).LinesOptions;

                // With exactly one module the clicked item's text is ignored and module 0 is used.
                if (linesOptions.Count == 1)
                {
                    loadLDFFile(openFileDialog.FileName, ((LinOptionsData)Options).LDFSelectionOptions[0], 0, true);
                    if (ldfErrorOrWarnings.Length > 0)
                    {
                        MessageBox.Show(string.Format("Warning in LDF - file:{0}{0}{1}", Environment.NewLine, ldfErrorOrWarnings[0]), "Warning in LDF file", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    // sender is one of the per-module items built in InitializeForms; the first
                    // module whose CardName or DefaultName equals its Text is loaded.
                    string myMod = ((ToolStripMenuItem)sender).Text;
                    for (int i = 0; i < linesOptions.Count; i++)
                    {
                        if (linesOptions.LineOptions[i].CardName == myMod || linesOptions.LineOptions[i].DefaultName == myMod)
                        {
                            loadLDFFile(openFileDialog.FileName, ((LinOptionsData)Options).LDFSelectionOptions[i], i, true);
                            if (ldfErrorOrWarnings.Length > 0)
                            {
                                MessageBox.Show(string.Format("Warning in LDF - file:{0}{0}{1}", Environment.NewLine, ldfErrorOrWarnings[0]), "Warning in LDF file", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            return;
                        }
                    }
                    // Reached when no module name equals the item text; the catch below shows it
                    // as an error.
                    throw new Exception("LIN Modul not found: " + myMod);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(this.GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(this.GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);

                MessageBox.Show(string.Format("Error in LDF - file:{0}{0}{1}", Environment.NewLine, ex.Message), "Error in LDF file", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Registers the base names first, then this form's enum.
        /// </summary>
        public override void RegisterVirtualInterface()
        {
            base.RegisterVirtualInterface();
            RegisterVirtualInterfaceName(typeof(VirtualInterfaceNames));
        }

        /// <summary>
        /// Returns how many handlers recognised the name: the base count plus 1 for
        /// GetLDFFileWarnings. With query true the name is only counted and value keeps what the
        /// base set.
        /// </summary>
        protected override int GetStream(string name, out string[] value, bool query, bool stored)
        {
            int c = base.GetStream(name, out value, query, stored);
            bool enumContains = name.EnumContains(typeof(VirtualInterfaceNames));
            if (enumContains)
            {
                VirtualInterfaceNames enumVal = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);

                switch (enumVal)
                {
                    case VirtualInterfaceNames.GetLDFFileWarnings:
                        c++;
                        if (!query)
                        {
                            // Hands out the stored array reference; a later load replaces that
                            // field with a new array.
                            value = ldfErrorOrWarnings;
                        }
                        break;
                }
            }
            return c;
        }

        /// <summary>
        /// The attribute that MainForm.GetAttribute takes from name picks the module. Like the
        /// other handlers, it returns the base count plus 1 when it handles LoadedLDFFile.
        /// </summary>
        protected override int GetValue(string name, out string value, bool query, bool stored)
        {
            int c = 0;
            c += base.GetValue(name, out value, query, stored);
            string attribute = MainForm.GetAttribute(ref name);
            bool enumContains = name.EnumContains(typeof(VirtualInterfaceNames));
            if (enumContains)
            {
                VirtualInterfaceNames enumVal = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);

                switch (enumVal)
                {
                    case VirtualInterfaceNames.LoadedLDFFile:
                        c++;
                        if (!query)
                        {
                            LinesOptions linesOptions = ((LinOptionsData)Options).LinesOptions;
                            // With one module the attribute is ignored and module 0's path is
                            // returned.
                            if (linesOptions.Count == 1)
                                value = ldfDataController[0].Path;
                            else
                            {
                                bool found = false;
                                for (int i = 0; i < linesOptions.Count; i++)
                                {
                                    // Matches the attribute against CardName or DefaultName in the
                                    // same way as the menu handler; the first match wins.
                                    if (linesOptions.LineOptions[i].CardName == attribute || linesOptions.LineOptions[i].DefaultName == attribute)
                                    {
                                        value = ldfDataController[i].Path;
                                        found = true;
                                        break;
                                    }
                                }
                                if (!found)
                                    throw new Exception("LIN Modul not found: " + attribute);
                            }
                        }
                        break;
                }
            }
            return c;
        }

        /// <summary>
        /// LoadLDFFile loads with forceLDF true, so UseLDF is ignored. Module selection by
        /// attribute works as in GetValue, and load exceptions propagate to the caller.
        /// </summary>
        protected override int SetValue(string name, string value, bool query, bool store)
        {
            int c = 0;
            c += base.SetValue(name, value, query, store);
            string attribute = MainForm.GetAttribute(ref name);
            bool enumContains = name.EnumContains(typeof(VirtualInterfaceNames));
            if (enumContains)
            {
                VirtualInterfaceNames enumVal = (VirtualInterfaceNames)Enum.Parse(typeof(VirtualInterfaceNames), name);

                switch (enumVal)
                {
                    case VirtualInterfaceNames.LoadLDFFile:
                        c++;
                        if (!query)
                        {
                            LinesOptions linesOptions = ((LinOptionsData)Options).LinesOptions;
                            if (linesOptions.Count == 1)
                                loadLDFFile(value, ((LinOptionsData)Options).LDFSelectionOptions[0], 0, true);
                            else
                            {
                                bool found = false;
                                for (int i = 0; i < linesOptions.Count; i++)
                                {
                                    if (linesOptions.LineOptions[i].CardName == attribute || linesOptions.LineOptions[i].DefaultName == attribute)
                                    {
                                        loadLDFFile(value, ((LinOptionsData)Options).LDFSelectionOptions[i], i, true);
                                        found = true;
                                        break;
                                    }
                                }
                                if (!found)
                                    throw new Exception("LIN Modul not found: " + attribute);
                            }
                        }
                        break;
                }
            }
            return c;
        }
    }
}
