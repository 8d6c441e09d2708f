/*
 * Tests the library's outside interfaces and helpers end to end. Each test builds its own objects
 * and checks the results it reads back through the same interfaces. A LinBench wraps a running
 * main form, and the script test sets its options through a callback before the form starts. The
 * tests cover these areas: the DLL interface, script calls and trace output, test manager and tool
 * monitor path templates, the Script async helper, the compiler, the interpreter's parameter file
 * and the step analyzer's XML tree.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using LORREVEX.Forms;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Interface;
using LORREVEX.Framework.IPStepAnalyze;
using LORREVEX.Framework.TestManager;
using Xunit;

namespace Lin.Tests
{
    /// <summary>
    /// The interfaces for other programs and scripts, and the test manager parts.
    /// </summary>
    public class LibraryInterfaceTests
    {
        [Fact]
        public void DllInterface_StartsTheLinProgramOnItsOwnThreadAndTheInterfaceDrivesIt()
        {
            var dll = new DllInterface(typeof(LinProgram));
            dll.InitEx(true, false, true, false, false, false, null, "", false, false, false, false, "bench", "", "");
            // The main form is read by reflection through the non-public MainForm property;
            // InvokeRequired being true shows it runs on a thread other than the test's.
            var form = (LinMainForm)typeof(Interface).GetProperty("MainForm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dll.Interface);
            Assert.True(form.InvokeRequired);

            string ldf = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "bench.ldf");
            dll.Interface.SetValue("LoadLDFFile", ldf);
            Assert.Equal(ldf, dll.Interface.GetString("LoadedLDFFile"));
            dll.Interface.SetTitle("Bench tool");
            // The title is read through Invoke, because the form belongs to the program's thread.
            Assert.Equal("Bench tool", (string)form.Invoke((Func<string>)(() => form.Text)));

            dll.Close();
            Assert.True(form.IsClosed);
        }

        [Fact]
        public void ScriptInterface_RunsUserScriptMethodsWaitsForThemAndWritesToTheScriptTrace()
        {
            const string script = "public double Twice(double value) { return 2 * value; }\r\n" +
                                  "public void Pause() { System.Threading.Thread.Sleep(300); }";
            // The script is given as the text of a project tab titled Project 1, the way saved
            // options hold it.
            using (var bench = new LinBench(o => { o.ScriptEngineOptions.AddTabs.Add("Project 1"); o.ScriptEngineOptions.AddText.Add(script); }))
            {
                ScriptInterface scripts = bench.Interface.Script;
                // Twice(3) gives 6, returned as text.
                Assert.Equal("6", scripts.RunUserScriptByNameParameterValue("Twice", false, 3));
                // The call comes back with empty text while Pause's 300 ms sleep is still running,
                // as the 0 ms wait returning false shows.
                Assert.Equal("", scripts.RunUserScriptByNameNoParameter("Pause", true));
                Assert.False(scripts.WaitForUserScript("Pause", 0));
                Assert.True(scripts.WaitForUserScript("Pause", 5000));
                scripts.Debug(Color.Red, "debugged", 1);
                // The Debug output must reach the editor's trace view, with the text and the value
                // joined by a space at the end of the line.
                Assert.Contains(bench.Run(() => bench.MainForm.ScriptEngine.Controls.OfType<TraceView>().Single().GetAllLogLines()), line => line.EndsWith("debugged 1"));
            }
        }

        [Fact]
        public void InfoClasses_TranslatePathTemplatesOfTheTestManagerAndTheToolMonitor()
        {
            using (var bench = new LinBench())
            {
                // As a test manager starts the tool (DllInterface.InitEx).
                bench.MainForm.Program.TestManagerPresent = true;
                // Ident 7 with remote ident TM1, giving the log, types and steps folders used by
                // the templates below and one user field, Voltage, written as 13,5.
                bench.Interface.SetTestManagerInfo(7, "TM1", "C:\\TM", "C:\\TM\\Types\\A1", "C:\\TM\\Log", "C:\\TM\\Types", "C:\\TM\\Sys", "C:\\TM\\Steps", "C:\\TM\\Lng", "A1", "Seats", "", 1, 9, 1, 4, 2, new[] {"Voltage"}, new[] {"13,5"}, "en", 0, "Automatic", 1, "Operator");
                TestManagerInfo testManager = bench.MainForm.RegisteredTestManagers["TM1"];
                // Templates match case-insensitively and come back upper-cased: %log% becomes
                // C:\TM\LOG.
                Assert.Equal("C:\\TM\\LOG\\A.TXT", testManager.GlobalInfo.TranslatePathTemplate("%log%\\a.txt"));
                // %TYP% maps to the type folder C:\TM\Types\A1 and %IPS% to the steps folder, both
                // upper-cased.
                Assert.Equal("C:\\TM\\TYPES\\A1\\X\\C:\\TM\\STEPS\\S.IPS", testManager.GlobalInfo.TranslatePathTemplate("%TYP%\\x\\%IPS%\\s.ips"));
                // The text 13,5 reads back as 13.5.
                Assert.Equal(13.5, testManager.TypeInfo.UserFields["Voltage"].ValueAsDouble);
                // A new ident of the same test manager process replaces the old one.
                bench.Interface.SetTestManagerInfo(7, "TM2", "C:\\TM", "", "", "", "", "", "", "A1", "", "", 0, 0, 0, 0, 0, new string[0], new string[0], "", 0, "", 0, "");
                // Process ident 7 again, now with remote ident TM2, leaves a single entry.
                Assert.Equal("TM2", Assert.Single(bench.MainForm.RegisteredTestManagers).RemoteIdent);

                var toolMonitor = new ToolMonitorInfo(bench.MainForm.Program, bench.MainForm);
                // %TMD% resolves to the bench's data path.
                Assert.Equal((bench.DataPath + "\\bench.ldf").ToUpper(), toolMonitor.GlobalInfo.TranslatePathTemplate("%TMD%\\bench.ldf"));
            }
        }

        [Fact]
        public void AsyncHelper_RunsInTheBackgroundAndHandsBackTheResultOrTheError()
        {
            var script = new Script();
            var gate = new ManualResetEvent(false);
            // The delegate blocks on gate, so Sum is still running for the checks that follow.
            script.BeginAsync("Sum", new DoubleDelegate(() => gate.WaitOne() ? 42 : 0));
            Assert.False(script.WaitAsync("Sum", 50));
            // A second BeginAsync under a name that is still running throws.
            Assert.Throws<Exception>(() => script.BeginAsync("Sum", new DoubleDelegate(() => 1)));
            gate.Set();
            // EndAsync returns the delegate's value once gate is set.
            Assert.Equal(42.0, script.EndAsync("Sum", 1000));

            script.BeginAsync("Fail", new VoidDelegate(() => throw new InvalidOperationException("bad")));
            Assert.True(script.WaitAsync("Fail", 1000));
            // The delegate's exception is rethrown from EndAsync with its own type and message.
            Assert.Equal("bad", Assert.Throws<InvalidOperationException>(() => script.EndAsync("Fail", 0)).Message);

            // An error raised while EndAsync is already waiting reaches the caller too.
            script.BeginAsync("Late", new VoidDelegate(() => { Thread.Sleep(100); throw new InvalidOperationException("late"); }));
            Assert.Equal("late", Assert.Throws<InvalidOperationException>(() => script.EndAsync("Late", 1000)).Message);
        }

        [Fact]
        public void Compiler_CompilesSourceAndReportsWarningsAsErrors()
        {
            var compiler = new Compiler();
            // References given with a mix of quotes, semicolons, commas and spaces are still
            // accepted.
            Assert.True(compiler.CompileSource("Bench", new[] {"public static class Calc { public static int Twice(int a) { return 2 * a; } }"}, " \"System.dll\"; System.Core.dll,", "", "", "", null));
            Assert.True(compiler.NewAssemblyCreated);
            Assert.Equal(42, compiler.CompilerResults.CompiledAssembly.GetType("Calc").GetMethod("Twice").Invoke(null, new object[] {21}));

            // An unused local only yields a warning, yet CompileSource fails and no new assembly
            // is made.
            Assert.False(compiler.CompileSource("Bench", new[] {"public static class Calc { public static void Idle() { int unused; } }"}, "System.dll", "", "", "", null));
            Assert.False(compiler.NewAssemblyCreated);
            // The report holds line number 1 and a column number before the message text.
            Assert.Matches("; 1; \\d+; .*unused", compiler.CompilerReport);
        }

        [Fact]
        public void Interpreter_WritesTheParametersIntoAPFileRaisesTheStepEventAndReturnsP0()
        {
            var step = new Step();
            string text = null, file = null;
            // The handler stands in for the interpreter: it reads the written file and sets P0 as
            // the result.
            step.ExecuteInterpreterEvent += fileName =>
            {
                file = fileName;
                text = File.ReadAllText(fileName);
                step.Interpreter.SetParameter(0, 2.5);
            };
            // Parameters become P1 to P4 in order, each with a typed declaration, and P0 takes the
            // return value.
            object result = step.Interpreter.Execute("Scale", IPType.Real, 1.5, "it's", new[] {1, 2}, new[] {"a", "b"});
            Assert.Equal(2.5, result);
            // Single quotes inside strings are doubled, e.g. it's is written as 'it''s'.
            Assert.Equal("static\n  P0 : real = 0;\n  P1 : real = 1.5;\n  P2 : string = 'it''s';\n  P3 : vector = [1, 2];\n" +
                         "  P4 : stringvector = ['a', 'b'];\nstep\n  P0 := Scale (P1, P2, P3, P4);\nend.\n", text.Replace("\r\n", "\n"));
            // The parameter file is deleted once the call returns.
            Assert.False(File.Exists(file));

            var parameter = new IPParam(true);
            // This handler runs together with the first one, which still sets P0.
            step.ExecuteInterpreterEvent += fileName => step.Interpreter.SetParameter(1, "done");
            step.Interpreter.Execute("Check", IPType.Void, parameter);
            // The IPParam passed in receives the value the handler set at index 1.
            Assert.Equal("done", parameter.Value);
        }

        [Fact]
        public void IpStepAnalyze_TreeReadFromXmlIsWrittenBackAsCode()
        {
            const string xml = @"<Nodes>
  <Library><Code>uses Bench;</Code></Library>
  <IpStep>
    <Comment>{ seat heating }</Comment>
    <ProcedureDefinition>
      <Code>procedure Heat(level : real);</Code>
      <VariableDeclaration><Code>var x : real;</Code></VariableDeclaration>
      <Block><Code>begin</Code><Code>x := level * 2;</Code><Code>end;</Code></Block>
    </ProcedureDefinition>
    <StepBlock>
      <Code>step</Code>
      <Procedure><Code>Heat</Code><Parameter><Code>(3)</Code></Parameter></Procedure>
      <Repeat><Code>repeat</Code><Code>Heat(1);</Code><Until><Code>until</Code><Code>x &gt; 2</Code></Until></Repeat>
      <Code>end.</Code>
    </StepBlock>
  </IpStep>
</Nodes>";
            var nodes = (Nodes)new XmlSerializer(typeof(Nodes)).Deserialize(new StringReader(xml));
            // GetCode joins the code of every node with single spaces, in document order.
            Assert.Equal("uses Bench; { seat heating } procedure Heat(level : real); var x : real; begin x := level * 2; end; step Heat (3) repeat Heat(1); until x > 2 end.", nodes.GetCode());
            // With the callback, Library and ProcedureDefinition nodes end in a bar, and the
            // comment and the (3) parameter are dropped.
            Assert.Equal("uses Bench;| procedure Heat(level : real); var x : real; begin x := level * 2; end;| step Heat repeat Heat(1); until x > 2 end.",
                         nodes.GetCode(true, true, (node, code) => node is Library || node is ProcedureDefinition ? code + "|" : code));

            // nodes[1] is the IpStep after the Library; inside it, index 1 is the procedure that
            // follows the comment.
            IpStep ipStep = Assert.IsType<IpStep>(nodes[1]);
            var definition = Assert.IsType<ProcedureDefinition>(ipStep.GetNodes()[1]);
            Assert.Equal("procedure Heat", definition.GetName());
            Assert.Equal("var x : real;", definition.GetVaraibles().GetNodes().GetCode());
            Assert.Equal("begin x := level * 2; end;", definition.GetBlock().GetNodes().GetCode());
            // Inside the step block, index 2 is the Repeat, after the step keyword and the Heat
            // call.
            var repeat = Assert.IsType<Repeat>(ipStep.GetNodes()[2].GetNodes()[2]);
            Assert.Equal("until x > 2", repeat.GetConditionNodes().GetCode());
        }
    }
}
