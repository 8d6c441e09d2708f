/*
 * Turns a user-written lock precondition into compiled C# and evaluates it as a boolean.
 * createPreconditionMethodCode scans the text for variable tokens framed by one of
 * vNameEnclosureChars. It asks the data provider for each name's interface type and replaces each
 * token with a call to the matching MainForm getter. The resulting method body is spliced into
 * baseClassCode, compiled in memory and instantiated as a RealConditionChecker that overrides
 * PreconditionFulfilled. Callers then run ConditionFulfilled, which times the check and keeps its
 * last result.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using Microsoft.CSharp;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Tools;

namespace LORREVEX.Framework.LockRules
{
    /// <summary>
    /// Serves both as the base class of the generated checker and as a data-access provider, so
    /// generated code reads values through the MainForm field it inherits. A direct instance, not
    /// made by CreateConditionChecker, always reports true because PreconditionFulfilled is not
    /// overridden.
    /// </summary>
    public class ConditionChecker : IVirtualInterfaceDataAccessProvider
    {
        /// <summary>
        /// Order matters: the first entry whose flags are all present in a name's interface type
        /// decides which getter is generated, so a name that supports both GetString and GetValue
        /// is read as a string. Each entry's ToString() is also used verbatim as the MainForm
        /// method name in generated code.
        /// </summary>
        public static readonly LORREVEX.Framework.Forms.VirtualInterfaceType[] SupportedVirtualInterfaceTypes = new VirtualInterfaceType[] { VirtualInterfaceType.GetString, VirtualInterfaceType.GetValue, VirtualInterfaceType.GetStream, VirtualInterfaceType.GetStringStream };
        public readonly LORREVEX.Framework.Forms.IVirtualInterfaceDataAccessProvider MainForm;
        public readonly string Precondition;
        /// <summary>
        /// Holds the generated method source passed in by CreateConditionChecker, not the original
        /// precondition text.
        /// </summary>
        public readonly string MethodCode;

        public long LastConditionCheckDurationMilliseconds { get => lastConditionCheckDurationMilliseconds; }

        public bool LastConditionCheckResult { get; set; }

        /// <summary>
        /// Stays -1 until the first ConditionFulfilled call completes.
        /// </summary>
        long lastConditionCheckDurationMilliseconds = -1L;

        /// <summary>
        /// Template for the generated subclass; {PreconditionFulfilled} is replaced with the
        /// override built by createPreconditionMethodCode. Its constructor takes a MainForm, so the
        /// provider handed to CreateConditionChecker must be a MainForm at runtime or
        /// Activator.CreateInstance finds no matching constructor.
        /// </summary>
        static string baseClassCode = @"
using System;
using System.Windows.Forms;
using LORREVEX.Framework.Forms;

namespace LORREVEX.Framework.LockRules
{                
    public class RealConditionChecker : ConditionChecker
    {                
        public RealConditionChecker(MainForm viProvider, string precondition, string methodCode) : base (viProvider, precondition, methodCode)
        {
        }
        {PreconditionFulfilled}
    }
}
";

        public ConditionChecker(LORREVEX.Framework.Forms.IVirtualInterfaceDataAccessProvider mainForm, string precondition, string methodCode)
        {
            this.MainForm = mainForm;
            this.Precondition = precondition;
            this.MethodCode = methodCode;
        }

        /// <summary>
        /// Stores the outcome in LastConditionCheckResult and the elapsed time in
        /// LastConditionCheckDurationMilliseconds even when evaluation throws; an exception leaves
        /// the stored result false and is rethrown only after the duration is recorded.
        /// </summary>
        public bool ConditionFulfilled()
        {
            Stopwatch sw = new Stopwatch();
            Exception exc = null;
            bool b = false;
            sw.Start();
            try
            {
                b = PreconditionFulfilled();
            }
            catch (Exception _exc)
            {
                exc = _exc;
                b= false;
            }
            finally
            {
                LastConditionCheckResult = b;
            }
            sw.Stop();
            lastConditionCheckDurationMilliseconds = sw.ElapsedMilliseconds;
            if (exc != null)
            {
                throw exc;
            }
            else
            {
                return b;
            }
        }




        /// <summary>
        /// Overridden by the compiled RealConditionChecker; the base version returns true.
        /// </summary>
        protected virtual bool PreconditionFulfilled()
        {
            return true;
        }

        /// <summary>
        /// Token framing characters: '%' leaves the getter's value unchanged (numeric), '§' wraps
        /// it in Convert.ToBoolean, '$' converts it to a string. A token must open and close with
        /// the same character.
        /// </summary>
        private static char[] vNameEnclosureChars = new char[] { '%', '§', '$' };

        /// <summary>
        /// Creates a ConditionChecker instance from the precondition text
        /// </summary>
        /// <exception cref="ConditionCheckerCreationException">An CompilerError occurred when compiling the precondition method source code.</exception>
        /// <exception cref="System.Exception">A precondition was not set.</exception>
        public static ConditionChecker CreateConditionChecker(LORREVEX.Framework.Forms.IVirtualInterfaceDataAccessProvider viProvider, string precondition)
        {
            // Parsing can throw before anything is compiled: a plain Exception for an empty
            // precondition or an unpaired framing character, a ConditionCheckerCreationException
            // for unknown or unsupported names.
            string mCode = createPreconditionMethodCode(viProvider, precondition);
            string code = baseClassCode.Replace("{PreconditionFulfilled}", mCode);
            CompilerParameters cp = new CompilerParameters();
            cp.GenerateExecutable = false;
            cp.GenerateInMemory = true;
            cp.ReferencedAssemblies.Add("System.dll");
            cp.ReferencedAssemblies.Add("System.Windows.Forms.dll");
            // The generated class derives from ConditionChecker and names MainForm, so both
            // assemblies must be referenced, and the docking library that holds MainForm's base
            // types.
            cp.ReferencedAssemblies.Add(typeof(ConditionChecker).Assembly.Location);
            cp.ReferencedAssemblies.Add(typeof(MainForm).Assembly.Location);
            cp.ReferencedAssemblies.Add(typeof(WinFormsUI.Docking.DockContent).Assembly.Location);
            // Compilation runs on every call with GenerateInMemory, so each checker creation
            // produces and loads a new assembly.
            CompilerResults cr = (new CSharpCodeProvider()).CompileAssemblyFromSource(cp, new string[] { code });
            if (cr.Errors.HasErrors)
            {
                // Each compiler error is reported with its number, position in the generated
                // source and text; the generated source is appended afterwards so those positions
                // can be matched.
                StringBuilder sb = new StringBuilder();
                foreach (CompilerError ce in cr.Errors)
                {
                    sb.AppendFormat("Error {0}: Zeile {1}, Spalte {2}: {3}\r\n", ce.ErrorNumber, ce.Line, ce.Column, ce.ErrorText);
                }
                int i = 0;
                // Normalising CRLF to CR before splitting keeps Windows line endings from
                // producing empty entries; each source line is then listed with its zero-based
                // index.
                foreach(string line in code.Replace("\r\n", "\r").Split('\r'))
                {
                    sb.AppendFormat("{0,1}: {1}\r\n", i, line);
                    i++;
                }
                int count = cr.Errors.Count;
                throw new ConditionCheckerCreationException(string.Format("Compiling failed! There were {0} errors when compiling!", count), count, sb.ToString());
            }
            Assembly assy = cr.CompiledAssembly;
            // This name must match the namespace and class declared in baseClassCode.
            Type ctype = assy.GetType("LORREVEX.Framework.LockRules.RealConditionChecker");
            // The constructor receives the generated method source as methodCode, so MethodCode
            // exposes what was actually compiled.
            return (ConditionChecker)Activator.CreateInstance(ctype, new object[] { viProvider, precondition, mCode });
        }

        /// <summary>
        /// Tries to compile the precondition text and returns whether compiling succeeded
        /// </summary>
        /// <exception cref="ConditionCheckerCreationException">An error occurred when parsing the precondition.</exception>
        /// <exception cref="System.Exception">A precondition was not set.</exception>
        public static bool TryToCompilePrecondition(LORREVEX.Framework.Forms.IVirtualInterfaceDataAccessProvider viProvider, string outputName, string precondition, out CompilerResults compileResult)
        {
            // compileResult stays null when parsing throws before compilation.
            compileResult = null;
            string mCode = createPreconditionMethodCode(viProvider, precondition);
            string code = baseClassCode.Replace("{PreconditionFulfilled}", mCode);
            CompilerParameters cp = new CompilerParameters();
            cp.GenerateExecutable = false;
            cp.GenerateInMemory = true;
            cp.ReferencedAssemblies.Add("System.dll");
            cp.ReferencedAssemblies.Add("System.Windows.Forms.dll");
            cp.ReferencedAssemblies.Add(typeof(ConditionChecker).Assembly.Location);
            cp.ReferencedAssemblies.Add(typeof(MainForm).Assembly.Location);
            cp.ReferencedAssemblies.Add(typeof(WinFormsUI.Docking.DockContent).Assembly.Location);
            // Same compiler setup as CreateConditionChecker, but no checker is instantiated; only
            // the errors in compileResult decide the return value.
            compileResult = (new CSharpCodeProvider()).CompileAssemblyFromSource(cp, new string[] { code });
            return (!compileResult.Errors.HasErrors);
        }


        private static string createPreconditionMethodCode(LORREVEX.Framework.Forms.IVirtualInterfaceDataAccessProvider mainForm, string precondition)
        {
            // Null, empty or whitespace-only preconditions are rejected before scanning.
            if (StringTools.IsNullOrWhiteSpace(precondition))
            {
                throw new System.Exception(string.Format("Wrong usage of the method {0}.{1}: precondition must not be null", typeof(ConditionChecker).Name, MemberInfoGetting.GetThisMemberName()));
            }
            string functionHead = @"
            protected override bool PreconditionFulfilled()
            {
                {MethodContent}
            }";

            List<VirtualInterfaceTokenData> vit = new List<VirtualInterfaceTokenData>();
            string result = precondition;
            string errorMessage = "";
            int startPos, stopPos = -1;
            // Pairs each opening framing character with the next framing character of any kind.
            // stopPos starts at -1 so the first search begins at index 0, and each later search
            // begins just after the previous closing character. Example: "%a% > 1 $" yields "%a%"
            // and then throws for the unmatched '$'.
            while ((startPos = precondition.IndexOfAny(vNameEnclosureChars, stopPos + 1)) > -1)
            {
                // A pair such as "%a$" passes this test but makes the VirtualInterfaceTokenData
                // constructor throw ArgumentException because the framing characters differ.
                stopPos = precondition.IndexOfAny(vNameEnclosureChars, startPos + 1);
                if (stopPos > startPos)
                {
                    string token = precondition.Substring(startPos, stopPos - startPos + 1);
                    // Inserting at the front reverses the order of appearance; replacements later
                    // run in that reversed order.
                    vit.Insert(0, new VirtualInterfaceTokenData(token));
                }
                else
                {
                    errorMessage = string.Format("Syntax error in lock precondition: unallowed usage of '{0}'", precondition[startPos]);
                    throw new Exception(errorMessage);
                }
            }
            int errorCount = 0;

            for (int i = 0; i < vit.Count; i++)
            {
                VirtualInterfaceTokenData vn = vit[i];
                // determine VirtualInterfaceType
                try
                {
                    // A lookup failure is only written to the console; ViType then stays None and
                    // the name is counted as invalid below.
                    vn.ViType = mainForm.GetInterfaceType(vn.Name);
                }
                catch(Exception _exc)
                {
                    Console.WriteLine(_exc.Message);
                }
                // Invalid and unsupported names are all collected into errorMessage before
                // anything throws, so one exception reports every bad name.
                if (vn.ViType == VirtualInterfaceType.None || vn.ViType == VirtualInterfaceType.Invalid)
                {
                    errorCount++;
                    vn.IsValidVirtualInterfaceName = false;
                    errorMessage += string.Format("Error {0}: Invalid virtual interface name \"{1}\"\r\n", errorCount, vn.Name);
                    continue;
                }
                else
                {
                    foreach (VirtualInterfaceType vit2 in SupportedVirtualInterfaceTypes)
                    {
                        // Flags test: the name qualifies for a getter when its type has all bits
                        // of that supported type.
                        if ((vn.ViType & vit2) == vit2)
                        {
                            vn.IsValidVirtualInterfaceName = true;
                            string getFunctionName = vit2.ToString();
                            // Example: "%Temp%" whose type includes GetValue becomes
                            // MainForm.GetValue("Temp", false, "GetValue of/from \"Temp\" for
                            // condition check"), leaving tracing enabled with a trace text naming
                            // the variable.
                            vn.TokenReplacementCode = string.Format("MainForm.{0}(\"{1}\", false, \"{2} of/from \\\"{3}\\\" for condition check\")", getFunctionName, vn.Name, getFunctionName, vn.Name);
                            switch (vn.EnclosingChar)
                            {
                                case '§':
                                    vn.TokenReplacementCode = string.Format("Convert.ToBoolean({0})", vn.TokenReplacementCode);
                                    break;
                                case '$': // string

                                    vn.TokenReplacementCode = string.Format("({0}).ToString()", vn.TokenReplacementCode);
                                    break;
                                case '%': // double
                                default:
                                    // nothing to do here
                                    break;
                            }
                            // Stops at the first supported type, so later entries of
                            // SupportedVirtualInterfaceTypes are ignored for this name.
                            break;
                        }
                    }
                    if (!vn.IsValidVirtualInterfaceName)
                    {
                        errorCount++;
                        errorMessage += string.Format("Error {0}: Unsupported virtual interface type(s) of virtual interface name \"{1}\". Supported virtual interface types are ", errorCount, vn.Name);
                        foreach (VirtualInterfaceType vit2 in SupportedVirtualInterfaceTypes)
                        {
                            errorMessage += vit2.ToString();
                        }
                        continue;
                    }
                }
            }
            if (errorCount > 0)
            {
                throw new ConditionCheckerCreationException(string.Format("Creating of the precondition check method failed! There were {0} errors when parsing the precondition!", errorCount), errorCount, errorMessage);
            }
            else
            {
                foreach(VirtualInterfaceTokenData tokenData in vit)
                {
                    // Replace substitutes every occurrence, so a name used several times is
                    // rewritten on its first pass and later duplicate entries find nothing left to
                    // replace.
                    result = result.Replace(tokenData.Token, tokenData.TokenReplacementCode);
                }
                // functionHead here contains no "return", so the test comes down to the semicolon:
                // text without one is treated as a single expression and returned through
                // Convert.ToBoolean, while text with one must supply its own statements and
                // return. Example: "%Temp% > 20" becomes object o =
                // (object)(MainForm.GetValue(...) > 20); return Convert.ToBoolean(o);.
                if (!result.Contains(";") && !functionHead.Contains("return"))
                {
                    result = string.Format(
@"
                object o = (object)({0});
                return Convert.ToBoolean(o);", result);
                }
            }
            functionHead = functionHead.Replace("{MethodContent}", result);
            return functionHead;
        }
        /// <summary>
        /// One framed token found in the precondition, with lookup and code-generation results
        /// filled in later by createPreconditionMethodCode.
        /// </summary>
        private class VirtualInterfaceTokenData
        {
            public VirtualInterfaceTokenData(string token)
            {
                if (StringTools.IsNullOrWhiteSpace(token)) throw new System.ArgumentNullException(nameof(token));

                char enclosingChar = token[0];
                // The last character must equal the first, and the first must be one of
                // vNameEnclosureChars; the joined-string check works because each framing
                // character is a single char and ',' is not among them.
                if (token[token.Length - 1] != enclosingChar || !StringTools.Join(",", vNameEnclosureChars).Contains(enclosingChar.ToString()))
                {
                    throw new System.ArgumentException("Token must be framed in between characters: " + StringTools.Join(",", vNameEnclosureChars), nameof(token));
                }
                Token = token;
                // Name excludes the framing characters, e.g. "$Label$" gives "Label".
                Name = token.Substring(1, token.Length - 2);
                IsValidVirtualInterfaceName = false;
                ViType = VirtualInterfaceType.None;
                EnclosingChar = enclosingChar;
            }

            public bool IsValidVirtualInterfaceName { get; set; }

            public VirtualInterfaceType ViType { get; set; }
            public string Name { get; }
            public string Token { get; }
            public char EnclosingChar { get; }

            /// <summary>
            /// Set only once a supported type is found, so it stays null for invalid names.
            /// </summary>
            public string TokenReplacementCode { get; set; }
        }

        /// <summary>
        /// These interface members forward unchanged to MainForm, giving any holder of a checker
        /// the same data access as the provider it wraps.
        /// </summary>
        public string GetString(string name)
        {
            return MainForm.GetString(name);
        }

        public string[] GetStringStream(string name)
        {
            return MainForm.GetStringStream(name);
        }

        public double GetValue(string name)
        {
            return MainForm.GetValue(name);
        }


        public void SetEvent(string name)
        {
            MainForm.SetEvent(name);
        }

        public void SetValue(string name, string value)
        {
            MainForm.SetValue(name, value);
        }
        public void SetValue(string name, double value)
        {
            MainForm.SetValue(name, value);
        }

        public void SetValue(string name, double[] value)
        {
            MainForm.SetValue(name, value);
        }

        public void SetValue(string name, string[] value)
        {
            MainForm.SetValue(name, value);
        }

        public List<LORREVEX.Framework.Forms.ValidVirtualInterfaceName> GetAllValidVirtualInterfaceNames(bool stored = false)
        {
            return MainForm.GetAllValidVirtualInterfaceNames(stored);
        }

        public List<LORREVEX.Framework.Forms.ValidVirtualInterfaceName> GetValidVirtualInterfaceNames()
        {
            return MainForm.GetValidVirtualInterfaceNames();
        }

        public VirtualInterfaceType GetInterfaceType(string name)
        {
            return MainForm.GetInterfaceType(name);
        }

        public VirtualInterfaceType GetInterfaceType(string toolMonitor, string name)
        {
            return MainForm.GetInterfaceType(toolMonitor, name);
        }

        /// <summary>
        /// The three-argument overloads (name, disableTrace, traceInfo) have the same call shape
        /// that generated token code uses on MainForm.
        /// </summary>
        public double[] GetStream(string name, bool disableTrace, string traceInfo)
        {
            return MainForm.GetStream(name, disableTrace, traceInfo);
        }

        public double[] GetStream(string toolMonitor, string name)
        {
            return MainForm.GetStream(toolMonitor, name);
        }

        public string GetString(string name, bool disableTrace, string traceInfo)
        {
            return MainForm.GetString(name, disableTrace, traceInfo);
        }

        public string GetString(string toolMonitor, string name)
        {
            return MainForm.GetString(toolMonitor, name);
        }

        public string[] GetStringStream(string name, bool disableTrace, string traceInfo)
        {
            return MainForm.GetStringStream(name, disableTrace, traceInfo);
        }

        public string[] GetStringStream(string toolMonitor, string name)
        {
            return MainForm.GetStringStream(toolMonitor, name);
        }


        public double GetValue(string name, bool disableTrace, string traceInfo)
        {
            return MainForm.GetValue(name, disableTrace, traceInfo);
        }

        public double GetValue(string toolMonitor, string name)
        {
            return MainForm.GetValue(toolMonitor, name);
        }
        public void SetEvent(string name, bool disableTrace, string traceInfo)
        {
            MainForm.SetEvent(name, disableTrace, traceInfo);
        }

        public void SetEvent(string toolMonitor, string name)
        {
            MainForm.SetEvent(toolMonitor, name);
        }

        public void SetRemoteEvent(string value)
        {
            MainForm.SetRemoteEvent(value);
        }

        public void SetStream(string name, double[] value, bool disableTrace, string traceInfo)
        {
            MainForm.SetStream(name, value, disableTrace, traceInfo);
        }

        public void SetStream(string name, string[] value, bool disableTrace, string traceInfo)
        {
            MainForm.SetStream(name, value, disableTrace, traceInfo);
        }

        public void SetStream(string toolMonitor, string name, double[] value)
        {
            MainForm.SetStream(toolMonitor, name, value);
        }

        public void SetStringStream(string toolMonitor, string name, string[] value)
        {
            MainForm.SetStringStream(toolMonitor, name, value);
        }

        public void SetValue(string name, string value, bool disableTrace, string traceInfo)
        {
            MainForm.SetValue(name, value, disableTrace, traceInfo);
        }

        public void SetValue(string toolMonitor, string name, double value)
        {
            MainForm.SetValue(toolMonitor, name, value);
        }

        public void SetValue(string toolMonitor, string name, string value)
        {
            MainForm.SetValue(toolMonitor, name, value);
        }
        /// <summary>
        /// Message holds only a summary line; the per-error details from parsing or compiling, and
        /// their count, are carried in ErrorsText and ErrorsCount.
        /// </summary>
        public class ConditionCheckerCreationException : System.Exception
        {
            public int ErrorsCount { get; private set; }
            public string ErrorsText { get; private set; }
            
            public ConditionCheckerCreationException(string message, int errorsCount, string errorsText) : base(message)
            {
                ErrorsText = errorsText;
                ErrorsCount = errorsCount;
            }
        }
    }
}
