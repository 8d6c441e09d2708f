/*
 * Compiles the user's C# scripts (one base editor, any number of project editors and an optional
 * debug expression) into an assembly, creates its LORREVEX.UserScript class as the active Script,
 * and runs that script or single named methods of it. CreateScript is the hub. It joins all
 * sources into a cache key and reuses an in-memory assembly for plain builds. In debug mode it
 * instead writes every source to a .cs file in a cache folder under the data path and compiles to
 * a new numbered DLL. It also routes compile errors back to the editor that produced them. The
 * file paths recorded by a debug build are read later by LaunchDebugger and by DebugException,
 * which rewrites stack traces to show script names. The flags updateFromOptionsActive and
 * loadActive keep option loading from triggering the text-changed handler's wrapping and
 * save-timer restarts.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Text;
using System.Reflection;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;

using LORREVEX.Framework.Options;
using LORREVEX.Framework.Logger;
using LORREVEX.Framework.Interface;
using LORREVEX.Framework.TestManager;
using LORREVEX.Framework.WinFormsUI.Docking;
using LORREVEX.Framework.Tools;
using LORREVEX.Framework.Visualization;
using LORREVEX.Framework.Controls;

using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.CSharp;

using VelneNo.Editor;

#endregion

namespace LORREVEX.Framework.Forms
{
    public partial class ScriptEngine : Card
    {
        #region Private Methods

        /// <summary>
        /// Returns true only when a UserScript instance was created and fully initialized; every
        /// exception is logged and swallowed, so callers just see false. scriptEmpty is set only
        /// when nothing was compiled because all inputs were blank. reportErrors controls only
        /// whether compile errors are written to the log and trace view and the first one is marked
        /// in an editor.
        /// </summary>
        private bool CreateScript(bool reportErrors, bool debugActive, bool createDebugInformation, out bool scriptEmpty)
        {
            var scriptCreated = false;
            scriptEmpty = false;

            try
            {
                // The main form is told about the build before the trace view and the current
                // script are cleared.
                mainForm.OnCreateScript();

                traceView.Clear();
                ClearScript();

                Assembly compiledAssembly = null;
                string source = GetBaseTextEditorText();

                string[] addSources = GetAddProjectTextEditorText();

                // Create code file for debug content
                var debugSource = String.Empty;
                // The debug expression becomes the body of an ActiveDebug override in a second
                // partial UserScript class. For example, the input "Reset()" gives a method whose
                // single statement is "Reset();". This is why DebugButtonClick appends "()" to
                // bare names.
                if (debugActive)
                {
                    debugSource = GetScriptBegin(false) + "      public override void ActiveDebug()" + Environment.NewLine +
                    "         {" + Environment.NewLine +
                    "            " + debugInputComboBox.Text + ";" + Environment.NewLine +
                    "         }" + Environment.NewLine +
                    GetScriptEnd();
                }

                // The cache key is the exact concatenation of base, debug and project sources in
                // that order, so any change, even in whitespace, gives a new key and a fresh
                // compile.
                StringBuilder sb = new StringBuilder();
                sb.Append(source);
                sb.Append(debugSource);
                
                for (int i = 0; i < addSources.Length; i++)
                {
                    var addProjectScript = addSources[i];
                    sb.Append(addProjectScript);
                }
                
                string scriptKey = sb.ToString();

                // The cache is consulted only for plain builds. Debug builds always recompile,
                // because they load from a newly written DLL and must refresh the code file paths
                // used by DebugException and LaunchDebugger.
                if (!debugActive && !createDebugInformation)
                {
                    if (!scriptHashtable.TryGetValue(scriptKey, out compiledAssembly))
                    {
                        compiledAssembly = null;
                    }
                }

                // When no assembly is obtained from the cache, compile new
                if (compiledAssembly == null)
                {
                    // Project editors are read directly here and trimmed, so an editor holding
                    // only whitespace counts as empty.
                    bool oneAddSourceAvailable = false;
                    foreach (SyntaxEdit textEditor in addProjectTextEditors)
                    {
                        if (GetSyntaxEditorTextSafe(textEditor).Trim() != String.Empty)
                        {
                            oneAddSourceAvailable = true;
                        }
                    }

                    // A compile happens if the base text, any project editor or an active debug
                    // expression is non-blank; otherwise the method only sets scriptEmpty and
                    // returns false.
                    if (source.Trim() != String.Empty | oneAddSourceAvailable | (debugActive && debugInputComboBox.Text.Trim() != String.Empty))
                    {
                        // Don't know why but directory is set to interp\bin directory so have to set it to the execution path for aborted debugger exe (to find for example fastReport.dll)
                        var directory = Directory.GetCurrentDirectory();
                        
                        // The current directory is switched to the main form's assembly folder for
                        // compilation and instantiation, and the finally block restores it even
                        // when compiling or initialization throws.
                        var mainFormTypeAssemblyLocation = Path.GetDirectoryName(mainForm.Program.MainFormType.Assembly.Location);
                        if (mainFormTypeAssemblyLocation != null)
                        {
                            Directory.SetCurrentDirectory(mainFormTypeAssemblyLocation);
                        }

                        try
                        {
                            // References form one semicolon-separated list: framework assemblies
                            // by file name, the assembly that defines Script, and the entry
                            // assembly. The entry assembly is added through a null-conditional, so
                            // a missing entry assembly leaves an empty item. Configured extras and
                            // the main form's assembly are appended after it.
                            var references = "System.dll;System.Core.dll;System.Data.dll;System.Drawing.dll;System.Windows.Forms.dll;System.Xml.dll;" + typeof(Script).Assembly.Location + ";" + Assembly.GetEntryAssembly()?.Location + ";";
                            AddAditionalReferences(ref references);

                            // Set assembly file to avoid exception "System.Security.SecurityException: Request for the permission of type 'System.Security.Permissions.SecurityPermission, mscorlib, Version=2.0.3600.0, Culture=neutral, PublicKeyToken=b77a5c561934e089' failed."
                            references += mainForm.Program.MainFormType.Assembly.Location + ";";

                            // createAssemblyFile stays null unless debug mode below gives it a
                            // path, and searchPath is always passed empty.
                            var searchPath = String.Empty;
                            string createAssemblyFile = null;

                            // Cleanup failures are ignored on purpose. On the first run the cache
                            // folder may not exist yet, because it is created only further down,
                            // and an earlier debug DLL may still be loaded in this process.
                            try
                            {
                                // Delete old compiled assemblies and debug code sources
                                DeleteFiles(AssemblyTitle + ".*.*.dll");
                                // The patterns follow the names built below: DLLs as
                                // Title.<pid>.<index>.dll (plus their .pdb files) and sources as
                                // Title.<scriptType>.<pid>.cs from WriteCsFile.
                                DeleteFiles(AssemblyTitle + ".*.*.pdb");

                                DeleteFiles(AssemblyTitle + ".ProjectScript*.*.cs");
                                DeleteFiles(AssemblyTitle + ".BaseScript.*.cs");
                                DeleteFiles(AssemblyTitle + ".DebugCode.*.cs");
                            }
                            // ReSharper disable EmptyGeneralCatchClause
                            catch
                            // ReSharper restore EmptyGeneralCatchClause
                            {
                            }

                            List<string> codes;
                            // An attached debugger also forces the file-based path, so with a
                            // debugger attached even ordinary builds are written to disk, loaded
                            // from the DLL and never cached.
                            var debugMode = Debugger.IsAttached | createDebugInformation | debugActive;
                            if (debugMode)
                            {
                                // The cache folder lives under the program's DataPath and is
                                // created on demand; CreateDirectory does nothing if it already
                                // exists.
                                var debugAssemblyCachePath = GetBaseDirectoryName() + "\\" + DebugAssemblyCache;
                                Directory.CreateDirectory(debugAssemblyCachePath);

                                // Prepare debug mode
                                bool baseSourceAvailable = source != String.Empty;
                                bool debugSourceAvailable = debugSource != String.Empty;

                                // Files are written even for empty sources, so the compiler input
                                // keeps a fixed shape. The recorded paths are kept only for
                                // non-empty sources, and consumers use an empty string to mean "no
                                // file".
                                var toWrite = WriteCsFile(source, BaseScript);
                                var toWrite2 = WriteCsFile(debugSource, DebugCodeString);
                                baseCodeFile = baseSourceAvailable ? toWrite : String.Empty;
                                debugCodeFile = debugSourceAvailable ? toWrite2 : String.Empty;

                                // addProjectCodeFile is reallocated on every debug build so its
                                // length and indices match the current project tabs, which
                                // DebugException relies on when mapping paths to addProjecTitels.
                                addProjectCodeFile = new string[addSources.Length];
                                var codeFiles = new string[addSources.Length];
                                
                                for (int i = 0; i < addSources.Length; i++)
                                {
                                    var addSourceAvailable = addSources[i] != String.Empty;
                                    codeFiles[i] = WriteCsFile(addSources[i], AddProjectScript + i);
                                    addProjectCodeFile[i] = addSourceAvailable ? codeFiles[i] : String.Empty;
                                }

                                // Every debug build gets a new DLL name. With process id 4120 and
                                // index 3 it is Title.4120.3.dll, so a build never targets a file
                                // already loaded by an earlier one.
                                createAssemblyFile = debugAssemblyCachePath + "\\" + AssemblyTitle + "." +
                                                     Process.GetCurrentProcess().Id + "." +
                                                     (activeUserScriptIndex++) + ".dll";

                                // The compiler input order is base first, then project sources in
                                // tab order, then debug code, so base is item 0 and project i is
                                // item i+1. The error mapping below uses this order for ".0.cs"
                                // and "."+(i+1)+".cs" names. In debug mode the list holds the
                                // written file paths; otherwise it holds the source text itself.
                                codes = new List<string>
                                            {
                                                toWrite
                                            };
                                codes.AddRange(codeFiles);
                                codes.Add(toWrite2);
                            }
                            else
                            {
                                codes = new List<string>
                                            {
                                                source
                                            };
                                codes.AddRange(addSources);
                                codes.Add(debugSource);
                            }

                            var cSharpCodeCompiler = new Compiler();
                            if (!cSharpCodeCompiler.CompileSource(InstanceName, codes.ToArray(), references, String.Empty,
                                                                  String.Empty,
                                                                  searchPath, createAssemblyFile))
                            {
                                // Errors are sorted into base or project editors by file name.
                                // Only the first error in the list (errorIndex 0) shows its editor
                                // and moves the caret; later errors are only logged. If the first
                                // error lies in the debug code, no editor is marked.
                                if (cSharpCodeCompiler.CompilerResults.Errors.Count > 0)
                                {
                                    if (reportErrors)
                                    {
                                        for (int errorIndex = 0; errorIndex < cSharpCodeCompiler.CompilerResults.Errors.Count; errorIndex++)
                                        {
                                            CompilerError error = cSharpCodeCompiler.CompilerResults.Errors[errorIndex];
                                            if (error.FileName.EndsWith(".0.cs") || error.FileName.Contains(".BaseScript."))
                                            {
                                                Logger.Log(Name, LogLevel.Error, "Error in base script line: " + error.Line + " > " + error.ErrorText);
                                                Debug("Base script line: " + error.Line + " > " + error.ErrorText);
                                                if (errorIndex == 0)
                                                {
                                                    int lineNumber = cSharpCodeCompiler.CompilerResults.Errors[0].Line - 1;
                                                    ((DockForm)baseTextEditor.Parent).Show(dockPanel);
                                                    MarkError(baseTextEditor, lineNumber, cSharpCodeCompiler.CompilerResults.Errors[0].Column);
                                                }
                                            }
                                            else
                                            {
                                                bool projectScriptFound = false;
                                                for (int scriptIndex = 0; scriptIndex < addSources.Length; scriptIndex++)
                                                {
                                                    if (error.FileName.EndsWith("." + (scriptIndex + 1) + ".cs") || error.FileName.Contains(".ProjectScript" + scriptIndex + "."))
                                                    {
                                                        projectScriptFound = true;
                                                        Logger.Log(Name, LogLevel.Error, "Error in project script " + addProjecTitels[scriptIndex] + " line: " + error.Line + " > " + error.ErrorText);
                                                        Debug("Project script " + addProjecTitels[scriptIndex] + " line: " + error.Line + " > " + error.ErrorText);
                                                        if (errorIndex == 0)
                                                        {
                                                            int lineNumber = cSharpCodeCompiler.CompilerResults.Errors[0].Line - 1;
                                                            ((DockForm)addProjectTextEditors[scriptIndex].Parent).Show(dockPanel);
                                                            MarkError(addProjectTextEditors[scriptIndex], lineNumber, cSharpCodeCompiler.CompilerResults.Errors[0].Column);
                                                        }
                                                    }
                                                }
                                                // Errors that match no editor, such as those in the
                                                // debug expression, go to the trace view only and
                                                // are not written to the log.
                                                if (!projectScriptFound)
                                                {
                                                    Debug(error.ErrorText);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Debug("Script successfully compiled!");
                                if (debugMode)
                                {
                                    // A debug build is loaded from its DLL file and not cached,
                                    // because the next debug build writes a new file anyway.
                                    compiledAssembly = Assembly.LoadFile(createAssemblyFile);
                                }
                                else
                                {
                                    compiledAssembly = cSharpCodeCompiler.CompilerResults.CompiledAssembly;
                                    // This is only reached when both debug flags are false, so the
                                    // cache lookup above ran and missed; Add therefore never meets
                                    // an existing key.
                                    scriptHashtable.Add(scriptKey, compiledAssembly);
                                }

                                // Every script source must declare LORREVEX.UserScript;
                                // GetScriptBegin emits that partial class.
                                activeUserScript = (Script)compiledAssembly.CreateInstance("LORREVEX.UserScript");
                                // CreateInstance returns null when the assembly has no public type
                                // with that name.
                                if (activeUserScript == null)
                                {
                                    throw new Exception("Can't create user script");
                                }

                                // The startup order is fixed: Initialize, then set Interface
                                // through interfaceType's constructor taking MainForm, then
                                // InitializeUserScreenControls and ScriptInitialized. The same
                                // sequence appears for cached assemblies and in RunScript(Script),
                                // so a change must be made in all three places.
                                activeUserScript.Initialize();
                                var constructorInfo = interfaceType.GetConstructor(new[] { typeof(MainForm) });
                                if (constructorInfo == null)
                                {
                                    throw new Exception("Can't create script interface");
                                }
                                activeUserScript.Interface = (Interface.Interface)constructorInfo.Invoke(new object[] { mainForm });
                                activeUserScript.InitializeUserScreenControls();
                                activeUserScript.ScriptInitialized();
                                Debug("Script successfully created!");
                                scriptCreated = true;

                                // The reflection window is pointed at the new instance only after
                                // initialization has finished.
                                reflectionWindow.SetActiveUserScript(activeUserScript);
                            }
                        }
                        finally
                        {
                            Directory.SetCurrentDirectory(directory);
                        }
                    }
                    else
                    {
                        scriptEmpty = true;
                    }
                }
                else
                {
                    // On a cache hit no compile happens, but a new UserScript instance is created,
                    // so script fields start fresh on every build.
                    activeUserScript = (Script)compiledAssembly.CreateInstance("LORREVEX.UserScript");
                    if (activeUserScript == null)
                    {
                        throw new Exception("Can't create user script");
                    }

                    activeUserScript.Initialize();
                    var constructorInfo = interfaceType.GetConstructor(new[] { typeof(MainForm) });
                    if (constructorInfo == null)
                    {
                        throw new Exception("Can't create script interface");
                    }
                    activeUserScript.Interface = (Interface.Interface)constructorInfo.Invoke(new object[] { mainForm });
                    activeUserScript.InitializeUserScreenControls();
                    activeUserScript.ScriptInitialized();
                    Debug("Script successfully created!");
                    scriptCreated = true;

                    reflectionWindow.SetActiveUserScript(activeUserScript);
                }
            }
            catch (Exception ex)
            {
                // Each failure is logged twice: once as the exception and once as message plus
                // stack trace at ErrorTrace level.
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.Message + ": " + ex.StackTrace);
            }

            return scriptCreated;
        }

        /// <summary>
        /// Directory.GetFiles throws when the cache folder is missing; the only caller wraps these
        /// calls in an empty catch.
        /// </summary>
        private void DeleteFiles(string searchPattern)
        {
            string debugAssemblyCachePath = GetBaseDirectoryName() + "\\" + DebugAssemblyCache;
            string[] files = Directory.GetFiles(debugAssemblyCachePath, searchPattern);
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The path is DataPath\DebugAssemblyCache\Title.&lt;scriptType&gt;.&lt;pid&gt;.cs, so
        /// within one process each script type always reuses the same file name and a new build
        /// overwrites it.
        /// </summary>
        private string WriteCsFile(string code, string scriptType)
        {
            string scriptTypeFile = GetBaseDirectoryName() + "\\" + DebugAssemblyCache + "\\" + AssemblyTitle + "." + scriptType + "." + Process.GetCurrentProcess().Id + ".cs";
            StreamWriter sw = new StreamWriter(scriptTypeFile);
            sw.Write(code);
            sw.Flush();
            sw.Close();
            return scriptTypeFile;
        }

        /// <summary>
        /// Closes the class and the namespace that GetScriptBegin opens; the two must always be
        /// used as a pair.
        /// </summary>
        private static string GetScriptEnd()
        {
            return "   }" + Environment.NewLine +
                   "}" + Environment.NewLine;
        }

        /// <summary>
        /// Builds the text that goes in front of a script body: an optional banner for the base
        /// script, one using line per configured entry and per additional namespace, a derived
        /// LORREVEX using, then the namespace and an opened partial UserScript class that derives
        /// from the program's script type.
        /// </summary>
        private string GetScriptBegin(bool baseScript)
        {
            var interfaceTypeName = mainForm.Program.ScriptType.Name;
            // Replace removes InstanceName wherever it occurs in the type name. For example, type
            // "AbcEngine" with InstanceName "Engine" gives "Abc", which becomes "using
            // LORREVEX.ABC;".
            var abbreviation = interfaceTypeName.Replace(InstanceName, String.Empty);

            string scriptBegin = String.Empty;
            if (baseScript)
            {
                scriptBegin += "//============================================================" + Environment.NewLine;
                scriptBegin += "// Toolmonitor base script" + Environment.NewLine;
                scriptBegin += "//" + Environment.NewLine;
                scriptBegin += "// Please note: This script is a global script for all " + Environment.NewLine;
                scriptBegin += "//              toolmonitors and instances of this toolmonitor" + Environment.NewLine;
                scriptBegin += "//              type at the same location (path) and" + Environment.NewLine;
                scriptBegin += "//              non-project related!" + Environment.NewLine;
                scriptBegin += "//" + Environment.NewLine;
                scriptBegin += "//============================================================" + Environment.NewLine;
                scriptBegin += Environment.NewLine;
            }
            
            // The options hold one namespace per line; blank lines are dropped by
            // RemoveEmptyEntries.
            var usings = scriptEngineOptions.Usings.Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string usingValue in usings)
            {
                scriptBegin += "using " + usingValue + ";" + Environment.NewLine;
            }
            
            foreach (string additionalNameSpace in additionalNamespaces)
            {
                scriptBegin += "using " + additionalNameSpace + ";" + Environment.NewLine;
            }
            
            // The interface type name without the instance name gives the namespace suffix, which
            // is added in upper case. The framework's own Script type has none.
            if (abbreviation != String.Empty)
                scriptBegin += "using LORREVEX." + abbreviation.ToUpper() + ";" + Environment.NewLine;
            // The class is left open, and the caller appends the body and GetScriptEnd. The number
            // of lines produced here also sets the caret line chosen in
            // BaseTextEditorControlTextChanged.
            scriptBegin += Environment.NewLine +
                           "namespace LORREVEX" + Environment.NewLine +
                           "{" + Environment.NewLine +
                           "   public partial class UserScript : " + interfaceTypeName + Environment.NewLine +
                           "   {" + Environment.NewLine;

            return scriptBegin;
        }

        /// <summary>
        /// Gives the error line the line style 0, which ResetMarkedError later treats as the error
        /// marker and removes. The caret is moved only when the editor can take focus, but
        /// errorMarked is always set so the next edit clears the marks.
        /// </summary>
        private void MarkError(SyntaxEdit textEditorControl, int lineNumber, int column)
        {
            if (textEditorControl.Source.LineStyles.GetLineStyle(lineNumber) != 0)
            {
                textEditorControl.Source.LineStyles.SetLineStyle(lineNumber, 0);
            }

            if (textEditorControl.CanFocus)
            {
                textEditorControl.Focus();
                textEditorControl.Position = new Point(column - 1, lineNumber);
            }

            errorMarked = true;
        }

        /// <summary>
        /// Each configured reference is one line. If it names an existing file relative to the
        /// current directory (the main form's folder during CreateScript), it is made absolute;
        /// otherwise it is passed on exactly as written.
        /// </summary>
        private void AddAditionalReferences(ref String references)
        {
            string[] refs = scriptEngineOptions.References.Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string dllfile in refs)
            {
                string fullPath = dllfile;
                if (File.Exists(fullPath))
                {
                    fullPath = Path.GetFullPath(fullPath);
                }
                references += fullPath + ";";
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Shorthand for a black trace line.
        /// </summary>
        public void Debug(params object[] value)
        {
            Debug(Color.Black, value);
        }

        /// <summary>
        /// Each value is formatted by BuildDebugString and joined with spaces. The loop stops once
        /// the text passes 1020 characters, and the message is then cut to 1020 characters with "
        /// ..." added, so a 1500-character string shows its first 1020. The result goes to the
        /// trace view with a HH:mm:ss.f time, to the main form and to the log at Debug level.
        /// </summary>
        public void Debug(Color color, params object[] value)
        {
            StringBuilder stringBuilder = new StringBuilder();
            bool dummy;

            foreach (object o in value)
            {
                if (stringBuilder.Length > 0)
                    stringBuilder.Append(" ");

                stringBuilder.Append(BuildDebugString(o, out dummy));

                if (stringBuilder.Length > 1020) break;
            }

            var message = stringBuilder.ToString();

            if (message.Length > 1020) 
                message = message.Substring(0, 1020) + " ...";

            TraceViewMessage messageEntry = new TraceViewMessage(new List<string> { DateTime.Now.ToString("HH:mm:ss.f"), message }, color);
            traceView.AddLogLine(messageEntry);
            mainForm.OnScriptEngineDebug(message, color);
            Logger.Log(InstanceName, LogLevel.Debug, message);
        }

        /// <summary>
        /// null becomes "null" and non-arrays use ToString. Arrays become bracketed,
        /// comma-separated lists built recursively, and a non-array element containing a comma or
        /// quote is quoted CSV-style with doubled quotes. For example, {1, "a,b", null, int[]{2,3}}
        /// gives [1,"a,b",null,[2,3]]; the nested array is not quoted because its isArray flag is
        /// true. An empty array gives "[]".
        /// </summary>
        public static string BuildDebugString(object value, out bool isArray)
        {
            if (value == null)
            {
                isArray = false;
                return "null";
            }

            System.Array arr = value as System.Array;
            StringBuilder stringBuilder = new StringBuilder();

            if (arr != null)
            {
                stringBuilder.Append("[");
                int count = 0;
                foreach (object o in arr)
                {
                    if (count > 0)
                        stringBuilder.Append(",");

                    bool dummy;
                    string debugString = BuildDebugString(o, out dummy);

                    if (!dummy && (debugString.Contains(",") || debugString.Contains("\"")))
                    {
                        stringBuilder.Append("\"");
                        stringBuilder.Append(debugString.Replace("\"", "\"\""));
                        stringBuilder.Append("\"");
                        count++;
                        continue;
                    }

                    stringBuilder.Append(debugString);
                    count++;
                }
                stringBuilder.Append("]");
                isArray = true;
                return stringBuilder.ToString();
            }

            isArray = false;
            return value.ToString();
        }

        public void AddTrace(object value)
        {
            Trace.AddLogLine(value);
        }

        /// <summary>
        /// Main-menu start: clears the last error shown by the main form, wraps old unwrapped
        /// scripts, then runs.
        /// </summary>
        public void RunScriptFromMainMenu()
        {
            mainForm.ClearLastError();
            ConvertOldScripts();
            RunScript();
        }

        /// <summary>
        /// Any running script is stopped first. Compilation happens only when no script instance
        /// exists, so repeated runs reuse the current instance until it is cleared.
        /// </summary>
        public void RunScript()
        {
            try
            {
                // Stop old running script
                TryStopScript();

                if (activeUserScript == null)
                {
                    CreateScript(true, false, false);
                }

                if (activeUserScript != null)
                {
                    traceView.Clear();
                    Logger.Log(Name, LogLevel.Info, "Start script");

                    activeUserScript.BeginAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.Message + ": " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs a script object supplied by the caller instead of compiling the editors. It applies
        /// the same startup sequence as CreateScript, but calls ClearScript rather than
        /// TryStopScript beforehand.
        /// </summary>
        public void RunScript(Script script)
        {
            try
            {
                traceView.Clear();

                ClearScript();

                activeUserScript = script;
                activeUserScript.Initialize();
                var constructorInfo = interfaceType.GetConstructor(new[] { typeof(MainForm) });
                if (constructorInfo == null)
                {
                    throw new Exception("Can't create script interface");
                }
                activeUserScript.Interface = (Interface.Interface)constructorInfo.Invoke(new object[] { mainForm });
                activeUserScript.InitializeUserScreenControls();
                activeUserScript.ScriptInitialized();
                Debug("Script successfully created!");

                reflectionWindow.SetActiveUserScript(activeUserScript);

                Logger.Log(Name, LogLevel.Info, "Start script");

                activeUserScript.BeginAsync();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.Message + ": " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Forces a file-based debug build, then passes the overload the base and project code
        /// files that exist on disk. The debug expression file is never included, and an empty path
        /// fails File.Exists and is skipped.
        /// </summary>
        public void LaunchDebugger()
        {
            try
            {
                CreateScript(true, false, true);
                if (activeUserScript != null)
                {
                    traceView.Clear();
                    Logger.Log(Name, LogLevel.Info, "Start script");

                    var scriptAssemblies = new List<string>();
                    if (baseCodeFile != string.Empty)
                    {
                        if (File.Exists(baseCodeFile))
                        {
                            scriptAssemblies.Add(baseCodeFile);
                        }
                    }
                    foreach (var codeFile in addProjectCodeFile)
                    {
                        if (File.Exists(codeFile))
                        {
                            scriptAssemblies.Add(codeFile);
                        }
                    }

                    LaunchDebugger(AssemblyTitle, scriptAssemblies.ToArray());
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.Message + ": " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Restores the editor state from options. updateFromOptionsActive stays true throughout,
        /// so the text-changed handler ignores the loading. It is reset after the catch, so an
        /// exception does not leave it set.
        /// </summary>
        public void UpdateFromOptions()
        {
            updateFromOptionsActive = true;
            try
            {
                // Migrates the older single-text format: non-empty Text becomes one project tab
                // named "Project" with its outlines. Text is then emptied, so the migration runs
                // at most once per saved setting.
                if (scriptEngineOptions.Text != String.Empty)
                {
                    scriptEngineOptions.AddTabs = new List<string> { "Project" };
                    scriptEngineOptions.AddText = new List<string> { scriptEngineOptions.Text };
                    scriptEngineOptions.AddProjectOutlines = new List<int[]> { scriptEngineOptions.ProjectOutlines };

                    scriptEngineOptions.Text = String.Empty;
                    scriptEngineOptions.ProjectOutlines = new int[0];
                }

                // If either list is missing, all three are reset together so their indices stay
                // aligned, and any saved outlines are dropped.
                if (scriptEngineOptions.AddTabs == null || scriptEngineOptions.AddText == null)
                {
                    scriptEngineOptions.AddTabs = new List<string>();
                    scriptEngineOptions.AddText = new List<string>();
                    scriptEngineOptions.AddProjectOutlines = new List<int[]>();
                }

                // Tabs are restored only when texts and tab names line up one to one.
                // addProjectTextEditors[i] is read right after AddProjectTab, so the i-th tab's
                // editor must be at index i.
                if (scriptEngineOptions.AddText.Count == scriptEngineOptions.AddTabs.Count)
                {
                        for (int i = 0; i < scriptEngineOptions.AddTabs.Count; i++)
                        {
                            string tab = scriptEngineOptions.AddTabs[i];
                            AddProjectTab(tab);
                            addProjectTextEditors[i].Text = scriptEngineOptions.AddText[i];
                        }
                }

                // An empty saved layout falls back to the default arrangement: both explorers
                // docked right and every editor shown in the dock panel.
                if (scriptEngineOptions.Layout == String.Empty)
                {
                    projectExplorerDockFrom.Show(dockPanel, DockState.DockRight);
                    scriptExplorerDockFrom.Show(dockPanel, DockState.DockRight);

                    DockForm activeContainer = baseTextEditor.Parent as DockForm;
                    if (activeContainer != null)
                        activeContainer.Show(dockPanel);

                    foreach (SyntaxEdit syntaxEdit in addProjectTextEditors)
                    {
                        DockForm toShow = syntaxEdit.Parent as DockForm;
                        if (toShow != null)
                            toShow.Show(dockPanel);
                    }
                }
                else
                    LoadDockContent(scriptEngineOptions.Layout);
                
                // BaseScriptFileName is a format string filled with the data path as {0} and the
                // assembly title as {1}.
                string fileName = String.Format(BaseScriptFileName, GetBaseDirectoryName(), AssemblyTitle);
                if (File.Exists(fileName))
                {
                    // loadActive keeps LoadFile's text changes from restarting the save timer. An
                    // empty file sets baseTextEditorWasEmpty, so the first later keystroke wraps
                    // the editor.
                    loadActive = true;
                    baseTextEditor.LoadFile(fileName);
                    if (GetBaseTextEditorText().Length == 0)
                    {
                        baseTextEditorWasEmpty = true;
                    }
                    loadActive = false;
                }
                ConvertOldScripts();
                // Old scripts are wrapped only after all editors are loaded, and the trace box
                // height is restored last.
                traceView.Height = scriptEngineOptions.TraceBoxHeight;
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.Message + ": " + ex.StackTrace);
            }
            updateFromOptionsActive = false;
        }

        /// <summary>
        /// Only editors with non-blank text are wrapped, so an empty editor stays empty.
        /// </summary>
        private void ConvertOldScripts()
        {
            if (GetBaseTextEditorText().Trim() != string.Empty)
            {
                ConvertOldScript(baseTextEditor, true);
            }
            foreach (SyntaxEdit addProjectTextEditor in addProjectTextEditors)
            {
                if (GetSyntaxEditorTextSafe(addProjectTextEditor).Trim() != string.Empty)
                {
                    ConvertOldScript(addProjectTextEditor, false);
                }
            }
        }

        /// <summary>
        /// A script is treated as already wrapped if the word "namespace" appears anywhere in it,
        /// even in a comment. Otherwise every line is indented six spaces and the text is wrapped
        /// in GetScriptBegin and GetScriptEnd; for example "Debug(1);" becomes the header, "
        /// Debug(1);", a newline and the closing braces.
        /// </summary>
        private void ConvertOldScript(SyntaxEdit syntaxEdit, bool baseScript)
        {
            if (!GetSyntaxEditorTextSafe(syntaxEdit).Contains("namespace"))
            {
                for (int i = 0; i < syntaxEdit.Lines.Count; i++)
                {
                    syntaxEdit.Lines[i] = "      " + syntaxEdit.Lines[i];
                }
                syntaxEdit.Text = GetScriptBegin(baseScript) + GetSyntaxEditorTextSafe(syntaxEdit) + Environment.NewLine + GetScriptEnd();
            }
        }

        public string AssemblyTitle
        {
            get
            {
                object[] attributes = mainForm.Program.MainFormType.Assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    var titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title != String.Empty)
                    {
                        return titleAttribute.Title;
                    }
                }
                return Path.GetFileNameWithoutExtension(mainForm.Program.MainFormType.Assembly.CodeBase);
            }
        }

        /// <summary>
        /// The data path is the root for the base script file and the debug cache folder.
        /// </summary>
        private string GetBaseDirectoryName()
        {
            return mainForm.Program.DataPath;
        }

        #endregion

        #region Events

        void SaveToolStripMenuItemClick(object sender, EventArgs e)
        {
            SaveScript();
        }

        void LoadToolStripMenuItemClick(object sender, EventArgs e)
        {
            LoadSelectedScript();
        }

        /// <summary>
        /// Auto-save is started before the run, and any exception is logged instead of reaching the
        /// menu.
        /// </summary>
        void RunToolStripMenuItemClick(object sender, EventArgs e)
        {
            mainForm.TryStartAutoSave();
            TryRun();
        }

        /// <summary>
        /// Runs the same sequence as RunScriptFromMainMenu, but logs any exception instead of
        /// propagating it.
        /// </summary>
        private void TryRun()
        {
            try
            {
                mainForm.ClearLastError();
                ConvertOldScripts(); 
                RunScript();
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.Message + ": " + ex.StackTrace);
            }
        }

        void StopToolStripMenuItemClick(object sender, EventArgs e)
        {
            TryStopScript();
        }

        /// <summary>
        /// The progress bar follows the script's IsActive state only while this control is visible;
        /// while it is hidden the bar keeps its last state. The checks avoid setting Visible when
        /// it would not change.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            if (Visible)
            {
                if (activeUserScript != null)
                {
                    if (activeUserScript.IsActive)
                    {
                        if (!progressBar.Visible)
                            progressBar.Visible = true;
                    }
                    else
                    {
                        if (progressBar.Visible)
                            progressBar.Visible = false;
                    }
                }
                else
                {
                    if (progressBar.Visible)
                        progressBar.Visible = false;
                }
            }
        }

        /// <summary>
        /// Skips the scan of every editor unless MarkError has marked something since the last
        /// reset.
        /// </summary>
        private void ResetMarkedErrors()
        {
            if (errorMarked)
            {
                ResetMarkedError(baseTextEditor);
                foreach (SyntaxEdit syntaxEdit in addProjectTextEditors)
                {
                    ResetMarkedError(syntaxEdit);
                }
                errorMarked = false;
            }
        }

        /// <summary>
        /// Removes only entries whose style is 0, the value MarkError uses; lines with other styles
        /// keep them.
        /// </summary>
        private static void ResetMarkedError(SyntaxEdit syntaxEdit)
        {
            for (int i = 0; i < syntaxEdit.Lines.Count; i++)
            {
                if (syntaxEdit.Source.LineStyles.GetLineStyle(i) == 0)
                {
                    syntaxEdit.Source.LineStyles.RemoveLineStyle(i);
                }
            }
        }

        /// <summary>
        /// Compiles and initializes the script without starting it, after auto-save, clearing the
        /// last error and wrapping old scripts.
        /// </summary>
        void CreateToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                mainForm.TryStartAutoSave();
                mainForm.ClearLastError();
                ConvertOldScripts();
                CreateScript(true, false, false);
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.Message + ": " + ex.StackTrace);
            }
        }

        /// <summary>
        /// A blank debug input simply runs the script. Otherwise a bare name gets "()", so "Reset"
        /// becomes "Reset()". A debug build is made, and only on success is the expression added to
        /// the history without duplicates. The history is capped at 256 by dropping the oldest
        /// entry, the combo list is rebuilt, ScriptActiveDebug is called and the reflection tree is
        /// refreshed afterwards.
        /// </summary>
        private void DebugButtonClick(object sender, EventArgs e)
        {
            try
            {
                mainForm.TryStartAutoSave();
                string debugString = debugInputComboBox.Text.Trim();
                if (!Equals(debugString, String.Empty))
                {
                    if (debugString.IndexOf('(') == -1)
                    {
                        debugString += "()";
                        debugInputComboBox.Text = debugString;
                    }
                    CreateScript(true, true, false);
                    if (activeUserScript != null)
                    {
                        if (debugHistory.IndexOf(debugString) == -1)
                        {
                            debugHistory.Add(debugString);
                            if (debugHistory.Count > 256)
                            {
                                debugHistory.RemoveAt(0);
                            }
                        }
                        debugInputComboBox.Items.Clear();

                        foreach (string historyEntry in debugHistory)
                        {
                            debugInputComboBox.Items.Add(historyEntry);
                        }
                        activeUserScript.ScriptActiveDebug();
                        reflectionWindow.RefreshTreeView();
                    }
                }
                else
                {
                    TryRun();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.Message + ": " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Forwards the startup call only when a script instance exists; exceptions are logged.
        /// </summary>
        public void StartUp()
        {
            try
            {
                if (activeUserScript != null)
                {
                    activeUserScript.ScriptStartUp();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.Message + ": " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Does nothing while options are loading. The first edit of an empty base editor wraps its
        /// text into the class skeleton. Every edit clears error marks, restarts the save timer
        /// unless a file load is running, and calls ClearScript.
        /// </summary>
        private void BaseTextEditorControlTextChanged(object sender, EventArgs e)
        {
            if (!updateFromOptionsActive)
            {
                try
                {
                    if (baseTextEditorWasEmpty)
                    {
                        baseTextEditorWasEmpty = false;
                        ConvertOldScript(baseTextEditor, true);
                        // Typing goes on behind the first typed text, now in the class body.
                        int bodyLine = GetScriptBegin(true).Split('\n').Length - 1;
                        baseTextEditor.Position = new Point(baseTextEditor.Lines[bodyLine].Length, bodyLine);
                    }

                    ResetMarkedErrors();

                    if (!loadActive)
                    {
                        saveTimer.Stop();
                        saveTimer.Start();
                    }

                    ClearScript();
                }
                catch (Exception ex)
                {
                    Logger.Log(GetType().ToString(), LogLevel.Error, ex);
                    Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, ex.Message + ": " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Returns true only when a matching method was found and invoked or started. bindingAttr
        /// holds parameter types. If no method matches them, a parameterless method with the same
        /// name is tried and the arguments are dropped. A missing script or method, or an exception
        /// from the call, is caught by the outer catch, logged with a summary of the call, and
        /// gives false.
        /// </summary>
        public bool RunScriptByName(string name, bool async, bool createScript, bool throwExceptionIfMethodNotFound, Type[] bindingAttr, object[] invokeAttr)
        {
            try
            {
                if (createScript)
                {
                    if (activeUserScript == null)
                    {
                        CreateScript(true, false, false);
                    }
                }

                if (activeUserScript == null)
                {
                    if (throwExceptionIfMethodNotFound)
                    {
                        throw new Exception("No active user script available for: " + name);
                    }
                }
                else
                {
                    // The name is converted by MakeNameCSharpConform before the lookup, while the
                    // string overload below uses the name unchanged.
                    name = StringTools.MakeNameCSharpConform(name);
                    MethodInfo method = activeUserScript.GetType().GetMethod(name, bindingAttr);
                    if (method == null && bindingAttr.GetLength(0) > 0)
                    {
                        // Try if a method without parameters exists...
                        invokeAttr = new object[] { };
                        method = activeUserScript.GetType().GetMethod(name, new Type[] { });
                    }

                    if (method != null)
                    {
                        if (async)
                        {
                            // Any asynchronous run already registered under this name is aborted
                            // before the new one is started under the same name.
                            activeUserScript.AbortAsync(name);
                            activeUserScript.BeginAsync(name, () => method.Invoke(activeUserScript, invokeAttr));
                        }
                        else
                        {
                            try
                            {
                                method.Invoke(activeUserScript, invokeAttr);
                            }
                            catch (Exception ex)
                            {

                                // The exception is shown in the trace view, then rethrown so the
                                // outer catch logs it and the method returns false.
                                DebugException(ex);
                                throw;
                            }
                        }
                        return true;
                    }
                    else
                    {
                        if (throwExceptionIfMethodNotFound)
                        {
                            throw new Exception("Method not found: " + name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(GetType().ToString(), LogLevel.Error,
                new Exception("ScriptEngine.RunScriptByName(name=\"" + name + "\", async=" + async + ", createScript=" + createScript + ", ...)", ex));

                Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, LORREVEX.Framework.Logger.Logger.GetExceptionStackTrace(ex));
            }
            return false;
        }

        /// <summary>
        /// The invocation wrapper is removed so the trace shows the script's own exception and
        /// stack trace.
        /// </summary>
        public void DebugException(Exception exception)
        {
            var innerMost = LORREVEX.Framework.Logger.Logger.RemoveTargetInvocationException(exception);
            var message = innerMost.Message;
            var stackTrace = innerMost.StackTrace;
            DebugException(message, stackTrace);
        }

        private void DebugException(string message, string stackTrace)
        {
            if (InvokeRequired)
            {
                Invoke(new VoidDelegate(() =>
                                            {
                                                DebugException(message, stackTrace);
                                            }));
                return;
            }

            Debug(Color.Fuchsia, "Exception in script: " + message);
            if (stackTrace != null)
            {
                var lines = stackTrace.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    if (line.Contains("UserScript.ActiveDebug()") || line.Contains("Interface.Script"))
                    {
                        break;
                    }

                    var channel = StringTools.ReplaceIgnoreCase(line, debugCodeFile, "Debug code");
                    channel = StringTools.ReplaceIgnoreCase(channel, baseCodeFile, "Base script");
                    for (var i = 0; i < addProjectCodeFile.Length; i++)
                    {
                        var codeFile = addProjectCodeFile[i];
                        channel = StringTools.ReplaceIgnoreCase(channel, codeFile, String.Format("\"{0}\"", addProjecTitels[i]));
                    }
                    Debug(Color.Fuchsia, channel);
                }
            }
        }

        /// <summary>
        /// A variant that returns a string and throws instead of returning false. It finds only
        /// parameterless methods and uses the name unchanged. A synchronous call returns the
        /// result's ToString, or an empty string for null. An asynchronous call returns an empty
        /// string right away.
        /// </summary>
        public string RunScriptByName(string name, bool async)
        {
            if (activeUserScript == null)
            {
                CreateScript(true, false, false);
            }

            if (activeUserScript != null)
            {
                MethodInfo method = activeUserScript.GetType().GetMethod(name, new Type[] { });
                if (method != null)
                {
                    if (async)
                    {
                        activeUserScript.AbortAsync(name);
                        activeUserScript.BeginAsync(name, () => method.Invoke(activeUserScript, new object[] { }));
                    }
                    else
                    {
                        object obj;
                        try
                        {
                            obj = method.Invoke(activeUserScript, new object[] { });
                        }
                        catch (Exception ex)
                        {
                            DebugException(ex);
                            throw;
                        }
                        if (obj != null)
                        {
                            return obj.ToString();
                        }
                    }
                    return String.Empty;
                }
                throw new Exception("Method not found: " + name);
            }
            throw new Exception("Can't create user script");
        }
        #endregion
    }
}
