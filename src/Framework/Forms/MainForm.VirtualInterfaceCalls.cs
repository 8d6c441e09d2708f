/*
 * Implements MainForm's side of the virtual interface: reading and writing named values and
 * streams, raising events, listing the valid names, and running delegates queued from other
 * threads. Each accessor tries the script engine first. Next it checks for a "//monitor/" prefix,
 * which sends the call to a remote tool monitor through an asynchronous delegate. Then it checks
 * for a local tool whose name prefixes the name. Finally it searches MainForm itself and its
 * cards, where a counting pass must find exactly one owner before the real access is made.
 * RegisterVirtualInterface rebuilds the registered-name list, and GetValidVirtualInterfaceNames
 * checks it and throws if any registered name was never used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using LORREVEX.Framework.Interface;
using LORREVEX.Framework.Remoting;

namespace LORREVEX.Framework.Forms
{
    using LORREVEX.Framework.Options;
    using LORREVEX.Framework.UserSettings;

    public partial class MainForm : LORREVEXForm, IVirtualInterfaceDataAccessProvider
    {
        #region Methodes

        #region Public

        /// <summary>
        /// Resolves a string-stream name and returns its elements, tracing the result unless
        /// disableTrace is true. A script handler that claims the name wins outright. Otherwise the
        /// name goes to a remote monitor, a local tool, or MainForm and its cards, in that order.
        /// Any exception is traced (name, then message) and rethrown unchanged.
        /// </summary>
        public string[] GetStringStream(string name, bool disableTrace, string traceInfo)
        {
            string[] value;
            
            try
            {
                // Scripting
                if (ScriptEngine != null)
                {
                    // When OnGetStringStream reports true, its out value is the answer and no
                    // other source is asked, even if MainForm or a card also defines the name.
                    if (ScriptEngine.OnGetStringStream(name, out value))
                    {
                        if (Logger.TraceVirtualInterface() && !disableTrace)
                        {
                            string traceValue = string.Empty;
                            // Only the first 100 elements go into the trace line. For example, 150
                            // elements give 100 entries, each followed by "; ", and then "...".
                            for (int i = 0; i < Math.Min(100, value.Length); i++)
                            {
                                traceValue += value[i] + "; ";
                            }
                            if (value.Length > 100)
                                traceValue += "...";

                            VirtualInterface.AddLogLine(new string[] { name, traceValue }, Color.Blue, traceInfo);
                        }
                        return value;
                    }
                }

                string toolMonitor;
                // IsRemoteToolmonitor strips a leading "//monitor/" from name, so both the remote
                // call and the trace below use the shortened name.
                if (IsRemoteToolmonitor(ref name, out toolMonitor))
                {
                    value = GetStringStream(toolMonitor, name);
                }
                else
                {
                    Tool tool;
                    // A local tool claims the name when the name starts with its ToolName plus a
                    // dot; that prefix is removed before tool.GetStringStream sees it.
                    if (IsToolToolmonitor(ref name, out tool))
                    {
                        value = tool.GetStringStream(name);
                    }
                    else
                    {
                        // MainForm
                        int count = 0;
                        int cardIndex = -1;
                        string adjustedName = name;

                        // GetStored receives the original name and may rewrite adjustedName. Its
                        // bool result is passed as the stored flag to every later lookup. The
                        // getters pass "Stored" as the keyword here, while the setters pass
                        // "Store".
                        bool stored = GetStored(name, ref adjustedName, "Stored");

                        // First pass, with query set to true: only the returned hit count is used,
                        // and the array it puts out is replaced by the second call below. A
                        // positive count from MainForm itself means the cards are never searched.
                        int hits = GetStream(adjustedName, out value, true, stored);
                        if (hits == 0)
                        {
                            // GetCardName may shorten adjustedName. An empty card name lets every
                            // card be searched; otherwise only cards whose CardName or DefaultName
                            // equals it are asked.
                            string cardName = GetCardName(ref adjustedName);

                            foreach (LORREVEXForm lorrevexForm in LORREVEXForms)
                            {
                                Card card = lorrevexForm as Card;
                                if (card != null)
                                {
                                    if (card.CardParameter != null)
                                    {
                                        if (cardName == string.Empty || card.CardParameter.CardName == cardName || card.CardParameter.DefaultName == cardName)
                                        {
                                            int iHits = card.GetStream(adjustedName, out value, true, stored);
                                            if (iHits > 0)
                                            {
                                                // count is advanced for every form in LORREVEXForms,
                                                // not just for cards. This keeps cardIndex a valid
                                                // index into LORREVEXForms for the second pass.
                                                cardIndex = count;
                                            }
                                            hits += iHits;
                                            // The sum is checked after each card, so the second
                                            // owner found aborts the search. For example, cards A
                                            // and B each reporting 1 hit make hits reach 2 at B,
                                            // which throws.
                                            if (hits > 1)
                                                throw new Exception(string.Format("Name \"{0}\" duplicate defined", name));
                                        }
                                    }
                                }
                                count++;
                            }
                        }

                        // A separate NameNotDefinedException is thrown for an unknown name, while
                        // duplicates and failed reads use the plain Exception type, so callers can
                        // tell the cases apart.
                        if (hits == 0)
                            throw new NameNotDefinedException(string.Format("Name \"{0}\" not defined", name));

                        // A cardIndex of -1 means the hit came from MainForm's own GetStream.
                        // Otherwise the card found in the first pass is asked again. The real
                        // read, with query false, must report exactly one hit.
                        if (cardIndex == -1)
                        {
                            if (GetStream(adjustedName, out value, false, stored) != 1)
                                throw new Exception(string.Format("Can't get stream \"{0}\"", name));
                        }
                        else
                        {
                            if ((LORREVEXForms[cardIndex] as Card).GetStream(adjustedName, out value, false, stored) != 1)
                                throw new Exception(string.Format("Can't get stream \"{0}\"", name));
                        }
                    }
                }

                // Reached after a successful read from the remote, tool, MainForm or card branch;
                // the script branch has already traced and returned.
                if (Logger.TraceVirtualInterface() && !disableTrace)
                {
                    string traceValue = string.Empty;
                    for (int i = 0; i < Math.Min(100, value.Length); i++)
                    {
                        traceValue += value[i] + "; ";
                    }
                    if (value.Length > 100)
                        traceValue += "...";

                    VirtualInterface.AddLogLine(new string[] { name, traceValue }, Color.Blue, traceInfo);
                }
            }
            catch (Exception ex)
            {
                // The name is logged before the message because the getters, unlike the setters,
                // do not trace the name up front. The message comes from the exception returned by
                // RemoveTargetInvocationException, while throw rethrows the original exception
                // with its stack.
                if (Logger.TraceVirtualInterface() && !disableTrace)
                {
                    VirtualInterface.AddLogLine(new string[] { name }, Color.Blue, traceInfo);
                    VirtualInterface.AddLogLine(new string[] { LORREVEX.Framework.Logger.Logger.RemoveTargetInvocationException(ex).Message }, Color.Fuchsia, "Exception");
                }
                throw;
            }

            return value;
        }

        /// <summary>
        /// Reads a string stream from the named remote tool monitor. InitClientChannel runs first,
        /// then GetStringStreamRemote is started through the delegate's BeginInvoke. Wait(result)
        /// is called before EndInvoke, which returns the array or rethrows any exception raised by
        /// the remote call.
        /// </summary>
        public string[] GetStringStream(string toolMonitor, string name)
        {
            InitClientChannel();

            GetStringStreamRemoteDelegate d = new GetStringStreamRemoteDelegate(GetStringStreamRemote);
            IAsyncResult result = d.BeginInvoke(toolMonitor, name, null, null);
            Wait(result);
            return d.EndInvoke(result);
        }

        /// <summary>
        /// Public entry: runs the traced overload through SafeStringArrayInvoke with tracing
        /// enabled and "GetStringStream" as the trace label.
        /// </summary>
        public string[] GetStringStream(string name)
        {
            return SafeStringArrayInvoke(new StringArrayDelegate(() => GetStringStream(name, false, "GetStringStream")));
        }

        /// <summary>
        /// Builds the list of valid names by joining registered names of levels 0 to 3 with dots.
        /// It descends a level only when the current part is CanFollowed and CanFollowing accepts
        /// the joined prefix. Every registered name that takes part in a valid combination gets
        /// Used set. The method throws if any name still has Used false at the end.
        /// </summary>
        public List<ValidVirtualInterfaceName> GetValidVirtualInterfaceNames()
        {
            List<ValidVirtualInterfaceName> virtualInterfaceNames = new List<ValidVirtualInterfaceName>();
            foreach (VirtualInterfaceRegisteredName registeredName in registeredNames)
            {
                if (registeredName.Level == 0 && !registeredName.SpecialName)
                {
                    // The GetValidVirtualInterfaceNames overload with a list adds the candidate
                    // when it is valid and reports whether it did; only then is the part marked
                    // Used.
                    if (GetValidVirtualInterfaceNames(registeredName.Name, virtualInterfaceNames))
                        registeredName.Used = true;
                    
                    // For example, a level-0 "A" that is CanFollowed, with CanFollowing("A") true,
                    // is joined with each non-special level-1 name "B" to try "A.B". Deeper levels
                    // repeat this with "A.B.C" and "A.B.C.D". Each level scans the whole
                    // registeredNames list, so the work grows with the product of the list sizes
                    // at each level.
                    if (registeredName.CanFollowed && CanFollowing(registeredName.Name))
                    {
                        foreach (VirtualInterfaceRegisteredName registeredName2 in registeredNames)
                        {
                            if (registeredName2.Level == 1 && !registeredName2.SpecialName)
                            {
                                string name = registeredName.Name + "." + registeredName2.Name;
                                // A combination that fails does not stop the descent: CanFollowing
                                // is still checked for "A.B" even when "A.B" itself was not added.
                                if (GetValidVirtualInterfaceNames(name, virtualInterfaceNames))
                                {
                                    registeredName.Used = true;
                                    registeredName2.Used = true;
                                }
                                
                                if (registeredName2.CanFollowed && CanFollowing(name))
                                {
                                    foreach (VirtualInterfaceRegisteredName registeredName3 in registeredNames)
                                    {
                                        if (registeredName3.Level == 2 && !registeredName3.SpecialName)
                                        {
                                            string name3 = name + "." + registeredName3.Name;
                                            if (GetValidVirtualInterfaceNames(name3, virtualInterfaceNames))
                                            {
                                                registeredName.Used = true;
                                                registeredName2.Used = true;
                                                registeredName3.Used = true;
                                            }
                                            
                                            if (registeredName3.CanFollowed && CanFollowing(name3))
                                            {
                                                foreach (VirtualInterfaceRegisteredName registeredName4 in registeredNames)
                                                {
                                                    if (registeredName4.Level == 3 && !registeredName4.SpecialName)
                                                    {
                                                        // Level 3 is the deepest; its names are not checked
                                                        // for CanFollowed and nothing is appended after
                                                        // them.
                                                        if (GetValidVirtualInterfaceNames(name3 + "." + registeredName4.Name, virtualInterfaceNames))
                                                        {
                                                            registeredName.Used = true;
                                                            registeredName2.Used = true;
                                                            registeredName3.Used = true;
                                                            registeredName4.Used = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Special names are tried on their own, without prefixes and regardless of level. The
            // return value is ignored, so this loop never marks them Used.
            foreach (VirtualInterfaceRegisteredName registeredName in registeredNames)
            {
                if (registeredName.SpecialName)
                    GetValidVirtualInterfaceNames(registeredName.Name, virtualInterfaceNames);
            }

            // Used is never reset in this method, so a flag set earlier stays set. Any name still
            // false, special names included, aborts the whole call with an exception naming it.
            foreach (VirtualInterfaceRegisteredName registeredName in registeredNames)
            {
                if (!registeredName.Used)
                    throw new Exception("Register name not used: MainFom/" + registeredName.Name);
            }

            return virtualInterfaceNames;
        }

        /// <summary>
        /// Same resolution chain as GetStringStream but for a single double: script, remote
        /// monitor, local tool, then MainForm and its cards with a count pass before the read. The
        /// result is traced with double.ToString unless disableTrace is true.
        /// </summary>
        public double GetValue(string name, bool disableTrace, string traceInfo)
        {
            double value;
            
            try
            {
                // Scripting
                if (ScriptEngine != null)
                {
                    // A script that handles the name short-circuits every other source, including
                    // the duplicate check.
                    if (ScriptEngine.OnGetValue(name, out value))
                    {
                        if (Logger.TraceVirtualInterface() && !disableTrace)
                        {
                            VirtualInterface.AddLogLine(new string[] { name, value.ToString() }, Color.Blue, traceInfo);
                        }
                        return value;
                    }
                }

                string toolMonitor;
                // For example, "//M1/Speed" asks the remote monitor "M1" for "Speed".
                if (IsRemoteToolmonitor(ref name, out toolMonitor))
                {
                    value = GetValue(toolMonitor, name);
                }
                else
                {
                    Tool tool;
                    if (IsToolToolmonitor(ref name, out tool))
                    {
                        value = tool.GetValue(name);
                    }
                    else
                    {
                        // MainForm
                        int count = 0;
                        int cardIndex = -1;
                        string adjustedName = name;

                        bool stored = GetStored(name, ref adjustedName, "Stored");

                        // Query pass: only the hit count matters here, and the double it puts out
                        // is overwritten by the real read.
                        int hits = GetValue(adjustedName, out value, true, stored);
                        if (hits == 0)
                        {
                            string cardName = GetCardName(ref adjustedName);

                            foreach (LORREVEXForm lorrevexForm in LORREVEXForms)
                            {
                                Card card = lorrevexForm as Card;
                                if (card != null)
                                {
                                    if (card.CardParameter != null)
                                    {
                                        // For example, with cardName "C2", a card whose CardName
                                        // is "C1" but whose DefaultName is "C2" still matches.
                                        if (cardName == string.Empty || card.CardParameter.CardName == cardName || card.CardParameter.DefaultName == cardName)
                                        {
                                            int iHits = card.GetValue(adjustedName, out value, true, stored);
                                            if (iHits > 0)
                                            {
                                                // count indexes all of LORREVEXForms, so cardIndex
                                                // points back at the same card for the second pass.
                                                cardIndex = count;
                                            }
                                            hits += iHits;
                                            if (hits > 1)
                                                throw new Exception(string.Format("Name \"{0}\" duplicate defined", name));
                                        }
                                    }
                                }
                                count++;
                            }
                        }
                        
                        if (hits == 0)
                            throw new NameNotDefinedException(string.Format("Name \"{0}\" not defined", name));
                        
                        // The real read repeats the call, with query false, on whichever owner the
                        // count pass found; anything but exactly 1 hit is an error.
                        if (cardIndex == -1)
                        {
                            if (GetValue(adjustedName, out value, false, stored) != 1)
                                throw new Exception(string.Format("Can't get value \"{0}\"", name));
                        }
                        else
                        {
                            if ((LORREVEXForms[cardIndex] as Card).GetValue(adjustedName, out value, false, stored) != 1)
                                throw new Exception(string.Format("Can't get value \"{0}\"", name));
                        }
                    }
                }
                
                if (Logger.TraceVirtualInterface() && !disableTrace)
                {
                    VirtualInterface.AddLogLine(new string[] { name, value.ToString() }, Color.Blue, traceInfo);
                }
            }
            catch (Exception ex)
            {
                if (Logger.TraceVirtualInterface() && !disableTrace)
                {
                    VirtualInterface.AddLogLine(new string[] { name }, Color.Blue, traceInfo);
                    VirtualInterface.AddLogLine(new string[] { LORREVEX.Framework.Logger.Logger.RemoveTargetInvocationException(ex).Message }, Color.Fuchsia, "Exception");
                }
                throw;
            }

            return value;
        }

        /// <summary>
        /// Remote double read. The sequence matches the string-stream overload: open the client
        /// channel, start GetValueRemote asynchronously, Wait, then EndInvoke for the value or the
        /// remote exception.
        /// </summary>
        public double GetValue(string toolMonitor, string name)
        {
            InitClientChannel();

            GetDoubleValueRemoteDelegate d = new GetDoubleValueRemoteDelegate(GetValueRemote);
            IAsyncResult result = d.BeginInvoke(toolMonitor, name, null, null);
            Wait(result);
            return d.EndInvoke(result);
        }

        /// <summary>
        /// Public entry: runs the traced GetValue through SafeDoubleInvoke with tracing enabled and
        /// "GetValue" as the label.
        /// </summary>
        public double GetValue(string name)
        {
            return SafeDoubleInvoke(new DoubleDelegate(() => GetValue(name, false, "GetValue")));
        }

        /// <summary>
        /// Drains remotingInvokeList in FIFO order, taking one entry per lock. Each delegate runs
        /// outside the lock, so other threads can keep queueing while it runs. The loop ends the
        /// first time the list is found empty.
        /// </summary>
        public void HandleRemotingInvokeList()
        {
            RemotingInvokeListEntry entry;
            
            do
            {
                lock (remotingInvokeList)
                {
                    if (remotingInvokeList.Count > 0)
                    {
                        entry = remotingInvokeList[0];
                        remotingInvokeList.RemoveAt(0);
                    }
                    else
                        entry = null;
                }
                
                if (entry != null)
                {
                    try
                    {
                        Delegate methode = entry.Delegate;
                        // Dispatch is on the exact delegate type. A delegate of any other type is
                        // not called, but its event is still set, so the waiting RemotingInvoke
                        // returns whatever Result already holds.
                        Type type = methode.GetType();
                        
                        if (type == typeof(VoidDelegate))
                        {
                            ((VoidDelegate)methode)();
                            entry.Result = null;
                        }
                        else if (type == typeof(DoubleDelegate))
                        {
                            entry.Result = ((DoubleDelegate)methode)();
                        }
                        else if (type == typeof(StringDelegate))
                        {
                            entry.Result = ((StringDelegate)methode)();
                        }
                        else if (type == typeof(DoubleArrayDelegate))
                        {
                            entry.Result = ((DoubleArrayDelegate)methode)();
                        }
                        else if (type == typeof(StringArrayDelegate))
                        {
                            entry.Result = ((StringArrayDelegate)methode)();
                        }
                        else if (type == typeof(IntDelegate))
                        {
                            entry.Result = ((IntDelegate)methode)();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is stored, not thrown, so one failing delegate neither
                        // stops the loop nor leaves its caller waiting; RemotingInvoke rethrows it
                        // on the caller's side.
                        entry.Exception = ex;
                    }

                    // Set is reached on success and on failure alike, and it releases the thread
                    // blocked in RemotingInvoke.
                    entry.Event.Set();
                }
            }
            while (entry != null);
        }

        /// <summary>
        /// Splits a "//monitor/rest" name. For "//M1/Speed", searching for "/" from index 2 finds
        /// index 4, so toolMonitor is "M1" and name becomes "Speed". The check nameIndex &gt;= 3
        /// demands at least one monitor character. Names like "///x", or a name with no third
        /// slash, are left untouched and the method returns false.
        /// </summary>
        public bool IsRemoteToolmonitor(ref string name, out string toolMonitor)
        {
            bool isRemoteToolmonitor = false;
            toolMonitor = string.Empty;

            if (name.StartsWith("//"))
            {
                int nameIndex = name.IndexOf("/", 2);
                if (nameIndex >= 3)
                {
                    toolMonitor = name.Substring(2, nameIndex - 2);
                    name = name.Substring(nameIndex + 1);
                    isRemoteToolmonitor = true;
                }
            }

            return isRemoteToolmonitor;
        }

        /// <summary>
        /// Finds the first non-null tool in ToolMonitors whose ToolName followed by a dot starts
        /// name, strips that prefix and returns the tool. For example, tool "T1" turns "T1.Speed"
        /// into "Speed". List order decides the match when one tool name is a prefix of another,
        /// and name changes only when true is returned.
        /// </summary>
        public bool IsToolToolmonitor(ref string name, out Tool toolMonitor)
        {
            toolMonitor = null;

            if (ToolMonitors != null)
            {
                foreach (Tool tool in ToolMonitors)
                {
                    if (tool != null)
                    {
                        if (name.StartsWith(tool.ToolOptions.ToolName + "."))
                        {
                            name = name.Remove(0, tool.ToolOptions.ToolName.Length + 1);
                            toolMonitor = tool;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Loads the dock layout from the default file only when that file exists; a missing file
        /// is ignored and the current layout stays.
        /// </summary>
        public void LoadDefaultDockContentFromFile()
        {
            string fileName = GetDefaultFileName();

            if (File.Exists(fileName))
            {
                LoadDockContentFromFile(fileName);
            }
        }

        /// <summary>
        /// Rebuilds registeredNames from scratch: the fixed level-0 names, then menu item names
        /// when menu actions are supported, then user setting names when user settings are
        /// supported. After those come one IsValidCardName entry per distinct card name, and
        /// finally the tool monitor names. Because the list is cleared first, a second call does
        /// not accumulate duplicates of these names.
        /// </summary>
        public virtual void RegisterVirtualInterface()
        {
            registeredNames.Clear();

            RegisterVirtualInterfaceName("ToolmonitorTestMode", 0);
            RegisterVirtualInterfaceName("TraceLevel", 0);
            RegisterVirtualInterfaceName("LogLevel", 0);
            RegisterVirtualInterfaceName("ClearEvents", 0);
            RegisterVirtualInterfaceName("CurrentPreset", 0);
            RegisterVirtualInterfaceName("NextEvent", 0);
            RegisterVirtualInterfaceName("InterfaceNames", 0);
            RegisterVirtualInterfaceName("EventCount", 0);
            RegisterVirtualInterfaceName("InterfaceType.InterfaceName", 0);
            RegisterVirtualInterfaceName("ShowMainMenu", 0);
            RegisterVirtualInterfaceName("OpenSetup", 0);
            RegisterVirtualInterfaceName("ExitModul", 0);
            RegisterVirtualInterfaceName("ScriptEdit", 0);
            RegisterVirtualInterfaceName("HideMainMenu", 0);
            RegisterVirtualInterfaceName("ResetToolmonitorLockIdent", 0);
            RegisterVirtualInterfaceName("ToolmonitorLockIdent", 0);

            if (Program.MenuActionSupport)
            {
                // The same menu items are registered twice, once for each keyword.
                RegisterMenuItems(mainMenuStrip.Items, "MenuAction");
                RegisterMenuItems(mainMenuStrip.Items, "MenuActionEnabled");
            }

            if (Program.UserSettingsSupport)
            {
                foreach (NamedSetup namedSetup in Options.UserSettings.Items)
                {
                    foreach (SetupValue setupValue in namedSetup.Items)
                    {
                        // For example, setup "Main" with value "Speed" registers
                        // "UserSettings.Main.Speed", using the overload without an explicit level.
                        RegisterVirtualInterfaceName(string.Format("UserSettings.{0}.{1}", namedSetup.Name, setupValue.Name));
                    }
                }
            }

            foreach (LORREVEXForm lorrevexForm in LORREVEXForms)
            {
                Card card = lorrevexForm as Card;
                if (card != null)
                {
                    CardParameter cardParameter = card.CardParameter;
                    if (cardParameter != null)
                    {
                        // A card with a null DefaultName registers nothing, since the CardName
                        // test is nested inside this check. CardName is skipped when it is empty
                        // or equal to DefaultName, so the same IsValidCardName entry is not
                        // registered twice.
                        if (cardParameter.DefaultName != null)
                        {
                            if (cardParameter.DefaultName != string.Empty)
                            {
                                RegisterVirtualInterfaceName("IsValidCardName." + cardParameter.DefaultName, 0);
                            }
                            if (cardParameter.CardName != null)
                            {
                                if (cardParameter.CardName != string.Empty && cardParameter.CardName != cardParameter.DefaultName)
                                {
                                    RegisterVirtualInterfaceName("IsValidCardName." + cardParameter.CardName, 0);
                                }
                            }
                        }
                    }
                }
            }

            RegisterToolmonitorVirtualInterface();
        }

        /// <summary>
        /// Lets scripts add a name through the same overload used for user settings, without a
        /// level argument.
        /// </summary>
        public void RegisterVirtualInterfaceNameFromScript(string name)
        {
            RegisterVirtualInterfaceName(name);
        }

        /// <summary>
        /// Sets namesRegistered before anything is registered. Then it registers MainForm's names,
        /// then each card's own names in LORREVEXForms order, skipping forms that are not cards.
        /// </summary>
        public void RegisterVirtualInterfaceNames()
        {
            namesRegistered = true;

            RegisterVirtualInterface();

            foreach (LORREVEXForm lorrevexForm in LORREVEXForms)
            {
                Card card = lorrevexForm as Card;
                if (card != null)
                {
                    card.RegisterVirtualInterface();
                }
            }
        }

        /// <summary>
        /// Calls a user script method by name and returns its result.
        /// </summary>
        /// <param name="name">Name of the script method.</param>
        /// <param name="parameter">Parameter, or null if there is none.</param>
        /// <returns>result as string</returns>
        public string RemoteMethode(string name, string parameter)
        {
            // Runs the script twice, using the same count-then-act pattern as the property
            // lookups. The first run, with the fourth argument true, is used only for scriptCount,
            // which must be exactly 1: 0 means no script defines the name, and more than 1 means a
            // duplicate. ScriptEngine must be set, as it is used here without a null test.
            int scriptCount = 0;
            ScriptEngine.ExecuteUserScript(name, parameter, typeof(string), true, ref scriptCount, string.Empty, false, true);
            if (scriptCount == 0)
                throw new NameNotDefinedException(string.Format("Name \"{0}\" not defined", name));
            else
            {
                if (scriptCount > 1)
                    throw new Exception(string.Format("Name \"{0}\" duplicate defined", name));
            }

            // scriptCount is passed by ref and counts up, so it is reset before the second run.
            // That run's result is cast to string, and it must again report exactly one script.
            scriptCount = 0;
            string result = (string)ScriptEngine.ExecuteUserScript(name, parameter, typeof(string), false, ref scriptCount, string.Empty, false, true);
            
            if (scriptCount != 1)
                throw new Exception(string.Format("Can't execute user script  \"{0}\"", name));
            
            return result;
        }
        
        /// <summary>
        /// Queues methode, posts HandleRemotingInvokeList with BeginInvoke and blocks until the
        /// handler sets the entry's event. The timeout of -1 means no limit, so the call returns
        /// only after the delegate has been handled. An exception the delegate threw is rethrown
        /// here; otherwise its result is returned, which is null for a VoidDelegate.
        /// </summary>
        public object RemotingInvoke(Delegate methode)
        {
            RemotingInvokeListEntry entry = new RemotingInvokeListEntry(methode);

            lock(remotingInvokeList)
            {
                remotingInvokeList.Add(entry);
            }

            BeginInvoke(new VoidDelegate(HandleRemotingInvokeList));
            
            entry.Event.WaitOne(-1, false);
            if (entry.Exception != null)
            {
                throw entry.Exception;
            }
           
            return entry.Result;
        }

        /// <summary>
        /// Raises a named event. Unlike the getters, the name is traced before resolution, so the
        /// catch logs only the exception message. Resolution follows the same order: script, remote
        /// monitor, local tool, MainForm, then cards.
        /// </summary>
        public void SetEvent(string name, bool disableTrace, string traceInfo)
        {
            if (Logger.TraceVirtualInterface() && !disableTrace)
            {
                VirtualInterface.AddLogLine(new string[] { name }, Color.Green, traceInfo);
            }

            try
            {
                // Scripting
                if (ScriptEngine != null)
                {   
                    if (ScriptEngine.OnSetEvent(name))
                    {
                        return;
                    }
                }

                string toolMonitor;
                if (IsRemoteToolmonitor(ref name, out toolMonitor))
                {
                    SetEvent(toolMonitor, name);
                }
                else
                {
                    Tool tool;
                    if (IsToolToolmonitor(ref name, out tool))
                    {
                        tool.SetEvent(name);
                    }
                    else
                    {
                        // MainForm
                        int count = 0;
                        int cardIndex = -1;
                        string adjustedName = name;

                        // Setters and events pass "Store" as the keyword to GetStored, where the
                        // getters pass "Stored".
                        bool store = GetStored(name, ref adjustedName, "Store");

                        // SetEvent with a query flag returns a hit count; with query true it is
                        // used only to find the owner.
                        int hits = SetEvent(adjustedName, true, store);
                        if (hits == 0)
                        {
                            string cardName = GetCardName(ref adjustedName);

                            foreach (LORREVEXForm lorrevexForm in LORREVEXForms)
                            {
                                Card card = lorrevexForm as Card;
                                if (card != null)
                                {
                                    if (card.CardParameter != null)
                                    {
                                        if (cardName == string.Empty || card.CardParameter.CardName == cardName || card.CardParameter.DefaultName == cardName)
                                        {
                                            int iHits = card.SetEvent(adjustedName, true, store);
                                            if (iHits > 0)
                                            {
                                                // count indexes all of LORREVEXForms, not only the
                                                // cards.
                                                cardIndex = count;
                                            }
                                            hits += iHits;
                                            if (hits > 1)
                                                throw new Exception(string.Format("Name \"{0}\" duplicate defined", name));
                                        }
                                    }
                                }
                                count++;
                            }
                        }
                        
                        if (hits == 0)
                            throw new NameNotDefinedException(string.Format("Name \"{0}\" not defined", name));
                        
                        if (cardIndex == -1)
                        {
                            // The second call, with query false, actually raises the event and
                            // must report exactly one hit.
                            if (SetEvent(adjustedName, false, store) != 1)
                                throw new Exception(string.Format("Can't set value \"{0}\"", name));
                        }
                        else
                        {
                            if ((LORREVEXForms[cardIndex] as Card).SetEvent(adjustedName, false, store) != 1)
                                throw new Exception(string.Format("Can't set value \"{0}\"", name));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (Logger.TraceVirtualInterface() && !disableTrace)
                {
                    VirtualInterface.AddLogLine(new string[] { LORREVEX.Framework.Logger.Logger.RemoveTargetInvocationException(ex).Message }, Color.Fuchsia, "Exception");
                }
                throw;
            }
        }

        /// <summary>
        /// Raises the event on a remote tool monitor through SetEventRemote, waiting for
        /// completion. EndInvoke rethrows any exception from the remote call.
        /// </summary>
        public void SetEvent(string toolMonitor, string name)
        {
            InitClientChannel();

            SetEventRemoteDelegate d = new SetEventRemoteDelegate(SetEventRemote);
            IAsyncResult result = d.BeginInvoke(toolMonitor, name, null, null);
            Wait(result);
            d.EndInvoke(result);
        }

        /// <summary>
        /// Public entry: runs the traced SetEvent through SafeVoidInvoke with tracing enabled and
        /// "SetEvent" as the label.
        /// </summary>
        public void SetEvent(string name)
        {
            SafeVoidInvoke(new VoidDelegate(() => SetEvent(name, false, "SetEvent")));
        }

        /// <summary>
        /// Records an event raised from a remote side. A value already in eventList is not added
        /// again, but newEvent is set in both cases, so a repeated event still signals that
        /// something arrived.
        /// </summary>
        public void SetRemoteEvent(string value)
        {
            if (!eventList.Contains(value))
            {
                eventList.Add(value);
            }
            newEvent = true;
        }

        /// <summary>
        /// Writes a double stream. The value is traced (the first 100 elements, then "..." if
        /// longer) before any resolution, so a failing write still shows what was attempted.
        /// </summary>
        public void SetStream(string name, double[] value, bool disableTrace, string traceInfo)
        {
            if (Logger.TraceVirtualInterface() && !disableTrace)
            {
                string traceValue = string.Empty;
                for (int i = 0; i < Math.Min(100, value.Length); i++)
                {
                    traceValue += value[i] + "; ";
                }
                if (value.Length > 100)
                    traceValue += "...";

                VirtualInterface.AddLogLine(new string[] { name, traceValue }, Color.Green, traceInfo);
            }

            try
            {
                // Scripting
                if (ScriptEngine != null)
                {
                    // A script claiming the stream takes it, and nothing else is written.
                    if (ScriptEngine.OnSetStream(name, value))
                    {
                        return;
                    }
                }

                string toolMonitor;
                if (IsRemoteToolmonitor(ref name, out toolMonitor))
                {
                    SetStream(toolMonitor, name, value);
                }
                else
                {
                    Tool tool;
                    if (IsToolToolmonitor(ref name, out tool))
                    {
                        tool.SetStream(name, value);
                    }
                    else
                    {
                        // MainForm
                        int count = 0;
                        int cardIndex = -1;
                        string adjustedName = name;

                        bool store = GetStored(name, ref adjustedName, "Store");

                        // Count pass: query true, the hit count only.
                        int hits = SetStream(adjustedName, value, true, store);
                        if (hits == 0)
                        {
                            string cardName = GetCardName(ref adjustedName);

                            foreach (LORREVEXForm lorrevexForm in LORREVEXForms)
                            {
                                Card card = lorrevexForm as Card;
                                if (card != null)
                                {
                                    if (card.CardParameter != null)
                                    {
                                        if (cardName == string.Empty || card.CardParameter.CardName == cardName || card.CardParameter.DefaultName == cardName)
                                        {
                                            int iHits = card.SetStream(adjustedName, value, true, store);
                                            if (iHits > 0)
                                            {
                                                // For example, with LORREVEXForms holding a non-card
                                                // form and then card C, C's hit sets cardIndex to 1,
                                                // which the second pass uses to index LORREVEXForms
                                                // directly.
                                                cardIndex = count;
                                            }
                                            hits += iHits;
                                            if (hits > 1)
                                                throw new Exception(string.Format("Name \"{0}\" duplicate defined", name));
                                        }
                                    }
                                }
                                count++;
                            }
                        }
                        
                        if (hits == 0)
                            throw new NameNotDefinedException(string.Format("Name \"{0}\" not defined", name));
                        
                        if (cardIndex == -1)
                        {
                            // The write itself happens here, with query false, and it must hit
                            // exactly one owner.
                            if (SetStream(adjustedName, value, false, store) != 1)
                                throw new Exception(string.Format("Can't set value \"{0}\"", name));
                        }
                        else
                        {
                            if ((LORREVEXForms[cardIndex] as Card).SetStream(adjustedName, value, false, store) != 1)
                                throw new Exception(string.Format("Can't set value \"{0}\"", name));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (Logger.TraceVirtualInterface() && !disableTrace)
                {
                    VirtualInterface.AddLogLine(new string[] { LORREVEX.Framework.Logger.Logger.RemoveTargetInvocationException(ex).Message }, Color.Fuchsia, "Exception");
                }
                throw;
            }
        }

        /// <summary>
        /// String-array overload of SetStream. It follows the same chain but calls
        /// OnSetStringStream, SetStringStream and tool.SetStringStream, and it quotes elements in
        /// the trace.
        /// </summary>
        public void SetStream(string name, string[] value, bool disableTrace, string traceInfo)
        {
            if (Logger.TraceVirtualInterface() && !disableTrace)
            {
                string traceValue = string.Empty;
                for (int i = 0; i < Math.Min(100, value.Length); i++)
                {
                    // Elements containing ';' or a space are wrapped in quotes, with the separator
                    // inside them. For example, "a b" is traced as the quoted text a b; while "ab"
                    // becomes ab; without quotes.
                    if (value[i].IndexOfAny(new char[] { ';', ' ' }) >= 0)
                        traceValue += "\"" + value[i] + "; \"";
                    else
                        traceValue += value[i] + "; ";
                }
                if (value.Length > 100)
                    traceValue += "...";

                VirtualInterface.AddLogLine(new string[] { name, traceValue }, Color.Green, traceInfo);
            }

            try
            {
                // Scripting
                if (ScriptEngine != null)
                {
                    if (ScriptEngine.OnSetStringStream(name, value))
                    {
                        return;
                    }
                }

                string toolMonitor;
                if (IsRemoteToolmonitor(ref name, out toolMonitor))
                {
                    // Remote string streams go through SetStringStream, which uses its own remote
                    // delegate, not the double-stream SetStream.
                    SetStringStream(toolMonitor, name, value);
                }
                else
                {
                    Tool tool;
                    if (IsToolToolmonitor(ref name, out tool))
                    {
                        tool.SetStringStream(name, value);
                    }
                    else
                    {
                        // MainForm
                        int count = 0;
                        int cardIndex = -1;
                        string adjustedName = name;

                        bool store = GetStored(name, ref adjustedName, "Store");

                        int hits = SetStream(adjustedName, value, true, store);
                        if (hits == 0)
                        {
                            string cardName = GetCardName(ref adjustedName);

                            foreach (LORREVEXForm lorrevexForm in LORREVEXForms)
                            {
                                Card card = lorrevexForm as Card;
                                if (card != null)
                                {
                                    if (card.CardParameter != null)
                                    {
                                        if (cardName == string.Empty || card.CardParameter.CardName == cardName || card.CardParameter.DefaultName == cardName)
                                        {
                                            int iHits = card.SetStream(adjustedName, value, true, store);
                                            if (iHits > 0)
                                            {
                                                cardIndex = count;
                                            }
                                            hits += iHits;
                                            if (hits > 1)
                                                throw new Exception(string.Format("Name \"{0}\" duplicate defined", name));
                                        }
                                    }
                                }
                                count++;
                            }
                        }
                        
                        if (hits == 0)
                            throw new NameNotDefinedException(string.Format("Name \"{0}\" not defined", name));
                        
                        if (cardIndex == -1)
                        {
                            if (SetStream(adjustedName, value, false, store) != 1)
                                throw new Exception(string.Format("Can't set value \"{0}\"", name));
                        }
                        else
                        {
                            if ((LORREVEXForms[cardIndex] as Card).SetStream(adjustedName, value, false, store) != 1)
                                throw new Exception(string.Format("Can't set value \"{0}\"", name));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (Logger.TraceVirtualInterface() && !disableTrace)
                {
                    VirtualInterface.AddLogLine(new string[] { LORREVEX.Framework.Logger.Logger.RemoveTargetInvocationException(ex).Message }, Color.Fuchsia, "Exception");
                }
                throw;
            }
        }

        /// <summary>
        /// Remote double-stream write: channel init, asynchronous SetStreamRemote, Wait, then
        /// EndInvoke to complete the call and surface any remote exception.
        /// </summary>
        public void SetStream(string toolMonitor, string name, double[] value)
        {
            InitClientChannel();

            SetStreamRemoteDelegate d = new SetStreamRemoteDelegate(SetStreamRemote);
            IAsyncResult result = d.BeginInvoke(toolMonitor, name, value, null, null);
            Wait(result);
            d.EndInvoke(result);
        }

        /// <summary>
        /// Remote string-stream write, with the same sequence using SetStringStreamRemote.
        /// </summary>
        public void SetStringStream(string toolMonitor, string name, string[] value)
        {
            InitClientChannel();

            SetStringStreamRemoteDelegate d = new SetStringStreamRemoteDelegate(SetStringStreamRemote);
            IAsyncResult result = d.BeginInvoke(toolMonitor, name, value, null, null);
            Wait(result);
            d.EndInvoke(result);
        }

        /// <summary>
        /// Writes a string value, and is virtual so subclasses can replace the whole routine. When
        /// neither MainForm nor any card defines the name, the write falls back to raising an event
        /// of the same name instead of throwing.
        /// </summary>
        public virtual void SetValue(string name, string value, bool disableTrace, string traceInfo)
        {
            if (Logger.TraceVirtualInterface() && !disableTrace)
            {
                VirtualInterface.AddLogLine(new string[] { name, value }, Color.Green, traceInfo);
            }

            try
            {
                // Scripting
                if (ScriptEngine != null)
                {
                    if (ScriptEngine.OnSetValue(name, value))
                    {
                        return;
                    }
                }

                string toolMonitor;
                if (IsRemoteToolmonitor(ref name, out toolMonitor))
                {
                    SetValue(toolMonitor, name, value);
                }
                else
                {
                    Tool tool;
                    if (IsToolToolmonitor(ref name, out tool))
                    {
                        tool.SetValue(name, value);
                    }
                    else
                    {
                        // MainForm
                        int count = 0;
                        int cardIndex = -1;
                        string adjustedName = name;

                        bool store = GetStored(name, ref adjustedName, "Store");

                        int hits = SetValue(adjustedName, value, true, store);
                        if (hits == 0)
                        {
                            string cardName = GetCardName(ref adjustedName);

                            foreach (LORREVEXForm lorrevexForm in LORREVEXForms)
                            {
                                Card card = lorrevexForm as Card;
                                if (card != null)
                                {
                                    if (card.CardParameter != null)
                                    {
                                        if (cardName == string.Empty || card.CardParameter.CardName == cardName || card.CardParameter.DefaultName == cardName)
                                        {
                                            int iHits = card.SetValue(adjustedName, value, true, store);
                                            if (iHits > 0)
                                            {
                                                cardIndex = count;
                                            }
                                            hits += iHits;
                                            if (hits > 1)
                                                throw new Exception(string.Format("Name \"{0}\" duplicate defined", name));
                                        }
                                    }
                                }
                                count++;
                            }
                        }

                        // Fallback: name is unchanged at this point because both prefix checks
                        // returned false. SetEvent then reruns the full chain, including the
                        // script's OnSetEvent, and throws NameNotDefinedException if nothing
                        // defines the name as an event either. It passes false for disableTrace,
                        // so the event is traced even when the caller disabled tracing.
                        if (hits == 0)
                        {
                            SetEvent(name, false, "SetEvent");
                            return;
                        }

                        if (cardIndex == -1)
                        {
                            // The real write, with query false, on the owner found by the count
                            // pass; it must report exactly one hit.
                            if (SetValue(adjustedName, value, false, store) != 1)
                                throw new Exception(string.Format("Can't set value \"{0}\"", name));
                        }
                        else
                        {
                            if ((LORREVEXForms[cardIndex] as Card).SetValue(adjustedName, value, false, store) != 1)
                                throw new Exception(string.Format("Can't set value \"{0}\"", name));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (Logger.TraceVirtualInterface() && !disableTrace)
                {
                    VirtualInterface.AddLogLine(new string[] { LORREVEX.Framework.Logger.Logger.RemoveTargetInvocationException(ex).Message }, Color.Fuchsia, "Exception");
                }
                throw;
            }
        }

        /// <summary>
        /// Sends a double to a remote monitor. The delegate type SetDoubleValueRemoteDelegate
        /// selects the double overload of SetValueRemote.
        /// </summary>
        public void SetValue(string toolMonitor, string name, double value)
        {
            InitClientChannel();

            SetDoubleValueRemoteDelegate d = new SetDoubleValueRemoteDelegate(SetValueRemote);
            IAsyncResult result = d.BeginInvoke(toolMonitor, name, value, null, null);
            Wait(result);
            d.EndInvoke(result);
        }

        /// <summary>
        /// String overload: SetStringValueRemoteDelegate binds the string version of
        /// SetValueRemote, with the same init, Wait and EndInvoke sequence.
        /// </summary>
        public void SetValue(string toolMonitor, string name, string value)
        {
            InitClientChannel();

            SetStringValueRemoteDelegate d = new SetStringValueRemoteDelegate(SetValueRemote);
            IAsyncResult result = d.BeginInvoke(toolMonitor, name, value, null, null);
            Wait(result);
            d.EndInvoke(result);
        }

        /// <summary>
        /// Public entry for string values; goes through SafeVoidInvoke into the traced SetValue,
        /// event fallback included.
        /// </summary>
        public void SetValue(string name, string value)
        {
            SafeVoidInvoke(new VoidDelegate(() => SetValue(name, value, false, "SetValue")));
        }

        /// <summary>
        /// The double is turned into text with ToString, which uses the current culture, so 1.5 can
        /// become "1,5". The string path then handles it, including the event fallback.
        /// </summary>
        public void SetValue(string name, double value)
        {
            SafeVoidInvoke(new VoidDelegate(() => SetValue(name, value.ToString(), false, "SetValue")));
        }

        /// <summary>
        /// Blocks the calling thread for the given number of milliseconds.
        /// </summary>
        public void Sleep(int millisecondsTimeout)
        {
            Thread.Sleep(millisecondsTimeout);
        }

        /// <summary>
        /// Arrays go to SetStream, not SetValue, under the trace label "SetStream". Unlike the
        /// string SetValue, there is no event fallback, so an unknown name throws.
        /// </summary>
        public void SetValue(string name, double[] value)
        {
            SafeVoidInvoke(new VoidDelegate(() => SetStream(name, value, false, "SetStream")));
        }

        public void SetValue(string name, string[] value)
        {
            SafeVoidInvoke(new VoidDelegate(() => SetStream(name, value, false, "SetStream")));
        }

        #endregion

        #region Protected

        /// <summary>
        /// MainForm's default: no streams, zero hits and an empty array, so lookups fall through to
        /// the cards. An override that returns a positive count wins over every card, because cards
        /// are searched only when MainForm reports zero.
        /// </summary>
        protected virtual int GetStream(string name, out double[] value, bool query, bool stored)
        {
            value = new double[0];
            return 0;
        }

        /// <summary>
        /// String-stream counterpart of the default above: an empty array and zero hits, leaving
        /// GetStringStream to search the cards.
        /// </summary>
        protected virtual int GetStream(string name, out string[] value, bool query, bool stored)
        {
            value = new string[0];
            return 0;
        }

        #endregion

        #endregion

    }
}
