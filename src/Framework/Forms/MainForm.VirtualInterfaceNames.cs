/*
 * Resolves dotted virtual interface names against the main form and reports how many handlers
 * accept each one. Each Get or Set method compares the name against known keys and acts only when
 * query is false. GetVirtualInterfaceType calls every one of these overloads with query set to
 * true and turns each nonzero count into a VirtualInterfaceType flag, after first letting the
 * script engine claim the name. Names offered for browsing are collected in registeredNames
 * through the RegisterVirtualInterfaceName overloads, RegisterEnum and RegisterMenuItems. Static
 * wrappers send the same kinds of calls to another toolmonitor over .NET Remoting, choosing TCP or
 * IPC from the form of its address.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using LORREVEX.Framework.Tools;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.UserSettings;
using LORREVEX.Framework.Remoting;

namespace LORREVEX.Framework.Forms
{
    public partial class MainForm : LORREVEXForm, IVirtualInterfaceDataAccessProvider
    {
        /// <summary>
        /// Returns the number of handlers that accept name as a readable string, and fills value
        /// only when query is false. GetAttribute runs first so the switch sees only the head
        /// segment; names such as Toolmonitor.GetLastError are matched on Toolmonitor plus the
        /// attribute GetLastError.
        /// </summary>
        protected virtual int GetValue(string name, out string value, bool query, bool stored)
        {
            string attribute = GetAttribute(ref name);
            // GetToolmonitorValue always assigns value, at least to an empty string, and its match
            // count is the starting total. A name that no case below matches therefore returns 0
            // with value still empty.
            int usageCount = GetToolmonitorValue(name, attribute, out value, query);

            switch (name)
            {
                // The remainder is split a second time, as the example shows: the first part picks
                // the named setup and the rest picks the value inside it. If UserSettingsSupport
                // is off, the setup is unknown, or the value is unknown, nothing is counted, so
                // the name is not reported as a readable string.
                case "UserSettings": // e.g. UserSettings.Slave.Baudrate
                    if (Program.UserSettingsSupport)
                    {
                        string item = GetAttribute(ref attribute); // Baudrate, attribute is Slave
                        NamedSetup namedSetup = Options.UserSettings.GetNamedSetupByName(attribute);

                        if (namedSetup != null)
                        {
                            SetupValue SetupValue = namedSetup.GetSetupValueByName(item);
                            if (SetupValue != null)
                            {
                                // A string form exists for every setup value, so any type is
                                // counted here, unlike the double overload, which counts only
                                // numeric-like types.
                                ++usageCount;
                                if (!query)
                                    value = SetupValue.StringValue;
                            }
                        }
                    }

                    break;

                // Only the bare name counts; ToolmonitorTestMode with any attribute after it adds
                // nothing and leaves value empty.
                case "ToolmonitorTestMode":
                    if (attribute == "")
                    {
                        ++usageCount;
                        if (!query)
                            value = TestMode.ToString();
                    }

                    break;

                // The current preset is returned as the stored string; writing it goes through
                // SetValue, which loads the preset from file.
                case "CurrentPreset":
                    if (attribute == "")
                    {
                        ++usageCount;
                        if (!query)
                            value = CurrentPreset;
                    }

                    break;

                // Like the other bare names, NextEvent is counted only without an attribute;
                // GetNextEvent is called only on a real read, never during a type probe.
                case "NextEvent":
                    if (attribute == "")
                    {
                        ++usageCount;
                        if (!query)
                            value = GetNextEvent();
                    }

                    break;

                // Counted whether or not an attribute follows, so both InterfaceType alone and
                // InterfaceType.<name> report as readable. The attribute is the name whose type
                // GetInterfaceType looks up, and the result is the enum's ToString text.
                case "InterfaceType":
                    ++usageCount;
                    if (!query)
                        value = GetInterfaceType(attribute).ToString();
                    break;

                case "InterfaceNames":
                    if (attribute == "")
                    {
                        ++usageCount;
                        if (!query)
                        {
                            // Each valid name becomes one entry ending in a semicolon:
                            // Card.Name:Type when a card is set, otherwise Name:Type. For card C1,
                            // name Speed and type GetValue the entry is C1.Speed:GetValue;. With
                            // no valid names the result is an empty string.
                            StringBuilder names = new StringBuilder();
                            foreach (ValidVirtualInterfaceName validName in GetAllValidVirtualInterfaceNames(false))
                            {
                                if (validName.Card != string.Empty)
                                {
                                    names.AppendFormat("{0}.{1}:{2};", validName.Card, validName.Name, validName.InterfaceType);
                                }
                                else
                                {
                                    names.AppendFormat("{0}:{1};", validName.Name, validName.InterfaceType);
                                }
                            }
                            value = names.ToString();
                        }
                    }
                    break;

                case "ToolmonitorLockIdent":
                    if (attribute == "")
                    {
                        ++usageCount;
                        if (!query)
                            value = ToolmonitorLockIdent;
                    }

                    break;
                default:
                    break;
            }
            return usageCount;
        }

        /// <summary>
        /// Same counting scheme as the string overload, but for numeric reads and without the
        /// Toolmonitor prefix step. A name that matches nothing returns 0.
        /// </summary>
        protected virtual int GetValue(string name, out double value, bool query, bool stored)
        {
            int usageCount = 0;
            // This value stays in place whenever the name is unknown or query is true, so callers
            // that ignore the count see this large negative number instead of zero.
            value = -999999999.0;
            string attribute = GetAttribute(ref name);

            switch (name)
            {
                case "UserSettings": // e.g. UserSettings.Slave.Baudrate
                    if (Program.UserSettingsSupport)
                    {
                        // Uses the same two-step split as the string overload: the setup name,
                        // then the value name within it.
                        string item = GetAttribute(ref attribute); // Baudrate, attribute is Slave
                        NamedSetup namedSetup = Options.UserSettings.GetNamedSetupByName(attribute);

                        if (namedSetup != null)
                        {
                            SetupValue SetupValue = namedSetup.GetSetupValueByName(item);
                            if (SetupValue != null)
                            {
                                // Each boxed type needs its own branch because unboxing an object
                                // requires the exact stored type. A single cast to double would
                                // throw InvalidCastException for a boxed Int32. Only the types
                                // tested here are counted; a setup value of any other type, such
                                // as a string, is not reported as a readable number.
                                if (SetupValue.RawValue is bool)
                                {
                                    // A bool maps to 1.0 for true and 0.0 for false.
                                    ++usageCount;
                                    if (!query)
                                        value = (((bool)SetupValue.RawValue) == true) ? 1.0 : 0.0;
                                }
                                else if (SetupValue.RawValue is Int16)
                                {
                                    ++usageCount;
                                    if (!query)
                                        value = (Int16)SetupValue.RawValue;
                                }
                                else if (SetupValue.RawValue is Int32)
                                {
                                    ++usageCount;
                                    if (!query)
                                        value = (Int32)SetupValue.RawValue;
                                }
                                else if (SetupValue.RawValue is Int64)
                                {
                                    ++usageCount;
                                    if (!query)
                                        value = (Int64)SetupValue.RawValue;
                                }
                                else if (SetupValue.RawValue is UInt16)
                                {
                                    ++usageCount;
                                    if (!query)
                                        value = (UInt16)SetupValue.RawValue;
                                }
                                else if (SetupValue.RawValue is UInt32)
                                {
                                    ++usageCount;
                                    if (!query)
                                        value = (UInt32)SetupValue.RawValue;
                                }
                                else if (SetupValue.RawValue is UInt64)
                                {
                                    ++usageCount;
                                    if (!query)
                                        value = (UInt64)SetupValue.RawValue;
                                }
                                else if (SetupValue.RawValue is byte)
                                {
                                    ++usageCount;
                                    if (!query)
                                        value = (byte)SetupValue.RawValue;
                                }
                                else if (SetupValue.RawValue is sbyte)
                                {
                                    ++usageCount;
                                    if (!query)
                                        value = (sbyte)SetupValue.RawValue;
                                }
                                else if (SetupValue.RawValue is float)
                                {
                                    ++usageCount;
                                    if (!query)
                                        value = (float)SetupValue.RawValue;
                                }
                                else if (SetupValue.RawValue is decimal)
                                {
                                    ++usageCount;
                                    if (!query)
                                        value = Convert.ToDouble(((decimal)SetupValue.RawValue));
                                }
                                else if (SetupValue.RawValue is double)
                                {
                                    ++usageCount;
                                    if (!query)
                                        value = (double) SetupValue.RawValue;
                                }
                                else if (SetupValue.RawValue is TimeSpan)
                                {
                                    ++usageCount;
                                    if (!query)
                                    {
                                        // The span becomes its total length in seconds, including
                                        // the fraction.
                                        TimeSpan ValueTimeSpan = (TimeSpan) SetupValue.RawValue;
                                        // TimeSpan.TotalSeconds is the whole span in seconds,
                                        // so a span of 1 minute 30 seconds yields 90.0.
                                        value = ValueTimeSpan.TotalSeconds;
                                    }
                                }
                                else if (SetupValue.RawValue is DateTime)
                                {
                                    ++usageCount;
                                    if (!query)
                                    {
                                        DateTime ValueDateTime = (DateTime)SetupValue.RawValue;
                                        // Ticks counts 100-nanosecond intervals, so the number is
                                        // an absolute tick count, not seconds or days.
                                        value = ValueDateTime.Ticks;
                                    }
                                }
                                else if (SetupValue.RawValue is Color)
                                {
                                    ++usageCount;
                                    if (!query)
                                    {
                                        // Packs the color as red, green and blue bytes with alpha
                                        // dropped. For R=255, G=128, B=0 the result is 255*65536 +
                                        // 128*256 + 0 = 16744448.
                                        Color colorValue = (Color)SetupValue.RawValue;
                                        value = colorValue.R * 256 * 256 +
                                                colorValue.G * 256 +
                                                colorValue.B;
                                    }
                                }
                            }
                        }
                    }

                    break;

                case "EventCount":
                    // EventCount is counted only without an attribute; GetEventCount is called
                    // only on a real read.
                    if (attribute == string.Empty)
                    {
                        ++usageCount;
                        if (!query)
                            value = GetEventCount();
                    }

                    break;

                // Mirrors the string case, but returns the interface type as its numeric value
                // instead of its name.
                case "InterfaceType":
                    ++usageCount;
                    if (!query)
                        value = (double)GetInterfaceType(attribute);
                    break;

                case "IsValidCardName":
                    // Counted whether or not an attribute is given, so a probe always reports
                    // IsValidCardName as readable. On a real read an empty attribute always yields
                    // 0.0.
                    ++usageCount;
                    if (!query)
                    {
                        value = 0.0;
                        if (attribute != string.Empty)
                        {
                            // Goes through every open form. Forms that are not a Card, or that
                            // have no CardParameter, are skipped. A match on either CardName or
                            // DefaultName sets 1.0 and ends the search.
                            foreach (LORREVEXForm lorrevexForm in LORREVEXForms)
                            {
                                Card card = lorrevexForm as Card;
                                if (card != null)
                                {
                                    CardParameter cardParameter = card.CardParameter;
                                    if (cardParameter != null)
                                    {
                                        if (cardParameter.CardName == attribute ||
                                            cardParameter.DefaultName == attribute)
                                        {
                                            value = 1.0;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                case "MenuActionEnabled":
                    // Counts only when MenuActionSupport is on and a menu path follows. The path
                    // is passed to FindMenu on the main menu strip. The result is 1.0 only for a
                    // menu that is found and enabled; a missing or disabled menu gives 0.0.
                    if (Program.MenuActionSupport)
                    {
                        if (attribute != string.Empty)
                        {
                            ++usageCount;
                            if (!query)
                            {
                                ToolStripMenuItem menu = FindMenu(attribute, mainMenuStrip.Items);
                                value = (menu != null && menu.Enabled == true) ? 1.0 : 0.0;
                            }
                        }
                    }

                    break;

                default:
                    break;
            }

            return usageCount;
        }

        /// <summary>
        /// Add a name from derived toolmonitor to the list of virtual interface names as simple string
        /// </summary>
        protected void RegisterVirtualInterfaceName(string name)
        {
            // Uses defaults: level 0, can be followed, not extended, not special. The longer
            // overloads below let callers override these defaults one at a time, in this order.
            registeredNames.Add(new VirtualInterfaceRegisteredName(name, 0, true, false, false));
        }

        /// <summary>
        /// Add a name from derived toolmonitor to the list of virtual interface names as simple string
        /// </summary>
        protected void RegisterVirtualInterfaceName(string name, int level)
        {
            // Same defaults as the one-argument overload, but with the caller's level.
            registeredNames.Add(new VirtualInterfaceRegisteredName(name, level, true, false, false));
        }

        /// <summary>
        /// Add a name from derived toolmonitor to the list of virtual interface names as simple string with extended information
        /// </summary>
        protected void RegisterVirtualInterfaceName(string name, int level, bool canFollowed)
        {
            // extended and specialName stay false; RegisterMenuItems uses this form with
            // canFollowed false for leaf menu entries.
            registeredNames.Add(new VirtualInterfaceRegisteredName(name, level, canFollowed, false, false));
        }

        /// <summary>
        /// Add a name from derived toolmonitor to the list of virtual interface names as simple string with extended information
        /// </summary>
        protected void RegisterVirtualInterfaceName(string name, int level, bool canFollowed, bool extended)
        {
            // Only specialName keeps its default of false here.
            registeredNames.Add(new VirtualInterfaceRegisteredName(name, level, canFollowed, extended, false));
        }

        /// <summary>
        /// Add a name  with flags from derived toolmonitor to the list of virtual interface names as simple string
        /// </summary>
        protected void RegisterVirtualInterfaceName(string name, int level, bool canFollowed, bool extended, bool specialName)
        {
            // The full form; every other string overload calls the same constructor with fixed
            // defaults filled in.
            registeredNames.Add(new VirtualInterfaceRegisteredName(name, level, canFollowed, extended, specialName));
        }

        /// <summary>
        /// Add all names from an enum to the list of virtual interface names as simple string
        /// </summary>
        protected void RegisterVirtualInterfaceName(Type type)
        {
            // The two shortest Type overloads register enum members as extended; the
            // three-argument one below passes false.
            RegisterEnum(type, 0, true, true);
        }

        /// <summary>
        /// Add all names from an enum to the list of virtual interface names as simple string
        /// </summary>
        protected void RegisterVirtualInterfaceName(Type type, int level)
        {
            // Level is set by the caller; canFollowed and extended are both true.
            RegisterEnum(type, level, true, true);
        }

        /// <summary>
        /// Add all names from an enum to the list of virtual interface names as simple string
        /// </summary>
        protected void RegisterVirtualInterfaceName(Type type, int level, bool canFollowed)
        {
            // extended is false here, unlike the two shorter Type overloads.
            RegisterEnum(type, level, canFollowed, false);
        }

        /// <summary>
        /// Add all names from an enum to the list of virtual interface names as simple string with extended information
        /// </summary>
        protected void RegisterVirtualInterfaceName(Type type, int level, bool canFollowed, bool extended)
        {
            // Passes all flags through unchanged to RegisterEnum.
            RegisterEnum(type, level, canFollowed, extended);
        }

        /// <summary>
        /// Counts handlers that accept name as an event, and fires them only when query is false.
        /// The count from SetToolmonitorEvent, which handles Toolmonitor.&lt;action&gt;, is added
        /// first. After that, bare names go to the switch and dotted names are checked only as
        /// MenuAction.&lt;menu path&gt;.
        /// </summary>
        protected virtual int SetEvent(string name, bool query, bool store)
        {
            string attribute = GetAttribute(ref name);
            int usageCount = SetToolmonitorEvent(name, attribute, query);

            if (attribute == string.Empty)
                switch (name)
                {
                    case "ShowMainMenu":
                        ++usageCount;
                        if (!query)
                            ShowMainMenu(true);
                        break;

                    case "HideMainMenu":
                        ++usageCount;
                        if (!query)
                            HideMainMenu(true);
                        break;

                    case "OpenSetup":
                        ++usageCount;
                        if (!query)
                            ShowOptions();
                        break;

                    case "ScriptEdit":
                        ++usageCount;
                        if (!query)
                            ShowScriptEngine();
                        break;

                    case "ClearEvents":
                        ++usageCount;
                        if (!query)
                            ClearEvents();
                        break;

                    // Close ends this main form, so the module exits like any other close of the
                    // form.
                    case "ExitModul":
                        ++usageCount;
                        if (!query)
                            Close();
                        break;

                    // Clears the lock ident that SetValue sets and GetValue reads.
                    case "ResetToolmonitorLockIdent":
                        ++usageCount;
                        if (!query)
                            ToolmonitorLockIdent = string.Empty;
                        break;
                    default:
                        break;
                }
            else
            {
                if (Program.MenuActionSupport)
                {
                    if (name == "MenuAction")
                    {
                        // The menu is searched again on every call. An item counts only if it is
                        // found and enabled, so a type probe reports MenuAction.<path> as an event
                        // only while the item can be clicked. PerformClick then raises the item's
                        // Click handlers as a user click would.
                        ToolStripMenuItem menu = FindMenu(attribute, mainMenuStrip.Items);
                        if (menu != null && menu.Enabled == true)
                        {
                            ++usageCount;
                            if (!query)
                            {
                                menu.PerformClick();
                            }
                        }
                    }
                }
            }

            return usageCount;    
        }
        /// <summary>
        /// The base form accepts no double streams and returns 0, so GetVirtualInterfaceType sets
        /// no SetStream flag unless an override counts the name.
        /// </summary>
        protected virtual int SetStream(string name, double[] value, bool query, bool store)
        {
            return 0;
        }

        /// <summary>
        /// Same as the double form: returns 0, so no SetStringStream flag unless an override counts
        /// the name.
        /// </summary>
        protected virtual int SetStream(string name, string[] value, bool query, bool store)
        {
            return 0;
        }

        /// <summary>
        /// Unlike GetValue and SetEvent, this method does not split the name, so the whole name is
        /// compared against the cases. The count from SetToolmonitorValue is added first. In query
        /// mode nothing is parsed or loaded, which is why GetVirtualInterfaceType can probe with an
        /// empty string without causing the exceptions below.
        /// </summary>
        protected virtual int SetValue(string name, string value, bool query, bool store)
        {
            int usageCount = SetToolmonitorValue(name, value, query);

            switch (name)
            {
                case "ToolmonitorTestMode":
                    ++usageCount;
                    if (!query)
                    {
                        // The value is checked against the TestMode names before anything else,
                        // including the EncryptSetup check. An unknown mode is therefore reported
                        // as invalid even when setting the mode would be refused anyway.
                        if (!ContainsEnum(value, typeof(TestMode)))
                            throw new Exception("Invalid test mode: " + value);

                        TestMode testMode = (TestMode)Enum.Parse(typeof(TestMode), value);
                        // When EncryptSetup is on, the mode is never changed through this value;
                        // the call throws instead, after the value has already been parsed.
                        if (Options.GeneralOptions.EncryptSetup == true)
                        {
                            throw new Exception("Set ToolmonitorTestMode not allowed, if a password is required for local mode.");
                        }
                        else
                        {
                            SetTestMode(testMode);
                        }
                    }
                    break;

                case "CurrentPreset":
                    ++usageCount;
                    // The value is passed as the preset to load, together with the flag true.
                    if (!query)
                        LoadPresetFromFile(value, true);
                    break;

                case "TraceLevel":
                    ++usageCount;
                    // Enum.Parse accepts a member name or a numeric string and throws
                    // ArgumentException for anything else. A rejected level leaves the current
                    // level unchanged and passes the error to the caller.
                    if (!query)
                        Logger.TraceLevel = (TraceLevel)Enum.Parse(typeof(TraceLevel), value);
                    break;

                case "LogLevel":
                    ++usageCount;
                    // Same parsing rules as TraceLevel, applied to Logger.LogLevel.
                    if (!query)
                        Logger.LogLevel = (LogLevel)Enum.Parse(typeof(LogLevel), value);
                    break;

                case "ToolmonitorLockIdent":
                    ++usageCount;
                    // Stored as given; an empty string has the same effect as the
                    // ResetToolmonitorLockIdent event.
                    if (!query)
                        ToolmonitorLockIdent = value;
                    break;
                default:
                    break;
            }

            return usageCount;
        }

        /// <summary>
        ///  ....Remoting:     Call a remote toolmonitors GetInterfaceType()
        /// </summary>
        static private int GetInterfaceTypeRemote(string toolMonitor, string name)
        {
            // Returns the remote side's interface type as an int. Connection and call failures are
            // rethrown with the name and toolmonitor in the message, and the original exception is
            // kept as the inner exception.
            RemotingInterface remoting = GetRemotingInterface(toolMonitor);
            try
            {
                return remoting.GetInterfaceType(name);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Can't get interface type '{0}' from remote toolmonitor: {1} ({2})", name, toolMonitor, e.Message), e);
            }
        }// GetInterfaceTypeRemote()

        /// <summary>
        /// ....Remoting:       Make an instance of shared object RemotingInterface
        /// </summary>
        static private RemotingInterface GetRemotingInterface(string toolMonitor)
        {
            RemotingInterface remoting;
            try
            {
                remoting = ((RemotingInterface)(Activator.GetObject(typeof(RemotingInterface), String.Format("{0}{1}/RemotingInterface",
                        toolMonitor.Contains(":") == true ? "tcp://" : "ipc://", toolMonitor))));

            }
            catch (Exception e)
            {
                // A null toolMonitor fails at Contains and is also wrapped here as a connection
                // error.
                throw new Exception(String.Format("Can't connect to remote toolmonitor: {0} ({1})", toolMonitor, e.Message), e);
            }
            return remoting;
        }// GetRemotingInterface()

        /// <summary>
        ///  ....Remoting:     Call a remote toolmonitors GetStream()
        /// </summary>
        static private double[] GetStreamRemote(string toolMonitor, string name)
        {
            // Each wrapper gets a fresh proxy on every call; no proxy is cached between calls.
            RemotingInterface remoting = GetRemotingInterface(toolMonitor);
            try
            {
                // Returns the remote double stream as-is; a failure is wrapped with the stream
                // name.
                return remoting.GetStream(name);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Can't get stream '{0}' from remote toolmonitor: {1} ({2})", name, toolMonitor, e.Message), e);
            }
        }// GetStreamRemote()

        /// <summary>
        ///  ....Remoting:     Call a remote toolmonitors GetString()
        /// </summary>
        static private string GetStringRemote(string toolMonitor, string name)
        {
            RemotingInterface remoting = GetRemotingInterface(toolMonitor);
            try
            {
                // Reads the remote value in its string form; the wrapped message reads the same as
                // the one used for numeric reads.
                return remoting.GetString(name);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Can't get value '{0}' from remote toolmonitor: {1} ({2})", name, toolMonitor, e.Message), e);
            }
        }// GetStringRemote()

        /// <summary>
        ///  ....Remoting:     Call a remote toolmonitors GetStringStream()
        /// </summary>
        static private string[] GetStringStreamRemote(string toolMonitor, string name)
        {
            RemotingInterface remoting = GetRemotingInterface(toolMonitor);
            try
            {
                // The remote string stream is returned unchanged to the caller.
                return remoting.GetStringStream(name);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Can't get string stream '{0}' from remote toolmonitor: {1} ({2})", name, toolMonitor, e.Message), e);
            }
        }// GetStringStreamRemote()

        /// <summary>
        ///  ....Remoting:     Call a remote toolmonitors GetValue()
        /// </summary>
        static private double GetValueRemote(string toolMonitor, string name)
        {
            RemotingInterface remoting = GetRemotingInterface(toolMonitor);
            try
            {
                // Reads the remote value as a double; only the remote side decides which numeric
                // handler answers.
                return remoting.GetValue(name);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Can't get value '{0}' from remote toolmonitor: {1} ({2})", name, toolMonitor, e.Message), e);
            }
        }// GetValueRemote()

        /// <summary>
        ///  ....Remoting:     Call a remote toolmonitors SetEvent()
        /// </summary>
        static private void SetEventRemote(string toolMonitor, string name)
        {
            RemotingInterface remoting = GetRemotingInterface(toolMonitor);
            try
            {
                // Fires the remote event; the call returns nothing, so the only sign of failure is
                // the wrapped exception.
                remoting.SetEvent(name);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Can't set event '{0}' for remote toolmonitor: {1} ({2})", name, toolMonitor, e.Message), e);
            }
        }// SetEventRemote()

        /// <summary>
        ///  ....Remoting:     Call a remote toolmonitors SetStream()
        /// </summary>
        static private void SetStreamRemote(string toolMonitor, string name, double[] value)
        {
            RemotingInterface remoting = GetRemotingInterface(toolMonitor);
            try
            {
                // Sends the whole array in one remote call.
                remoting.SetStream(name, value);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Can't set stream '{0}' for remote toolmonitor: {1} ({2})", name, toolMonitor, e.Message), e);
            }
        }// SetStreamRemote()

        /// <summary>
        ///  ....Remoting:     Call a remote toolmonitors SetStringStream()
        /// </summary>
        static private void SetStringStreamRemote(string toolMonitor, string name, string[] value)
        {
            RemotingInterface remoting = GetRemotingInterface(toolMonitor);
            try
            {
                // Sends the whole string array in one remote call.
                remoting.SetStringStream(name, value);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Can't set string stream '{0}' for remote toolmonitor: {1} ({2})", name, toolMonitor, e.Message), e);
            }
        }// SetStringStreamRemote()

        /// <summary>
        ///  ....Remoting:     Call a remote toolmonitors SetValue()
        /// </summary>
        static private void SetValueRemote(string toolMonitor, string name, double value)
        {
            RemotingInterface remoting = GetRemotingInterface(toolMonitor);
            try
            {
                // Numeric form of the remote setter.
                remoting.SetValue(name, value);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Can't set value '{0}' for remote toolmonitor: {1} ({2})", name, toolMonitor, e.Message), e);
            }
        }// SetValueRemote()

        /// <summary>
        ///  ....Remoting:     Call a remote toolmonitors SetValue()
        /// </summary>
        static private void SetValueRemote(string toolMonitor, string name, string value)
        {
            RemotingInterface remoting = GetRemotingInterface(toolMonitor);
            try
            {
                // String form of the remote setter; overload resolution on the value type picks
                // which remote SetValue is called.
                remoting.SetValue(name, value);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Can't set value '{0}' for remote toolmonitor: {1} ({2})", name, toolMonitor, e.Message), e);
            }
        }// SetValueRemote()

        #region forbidden

        // ----------------------------------------------------------------

        bool CanFollowing(string name)
        {
            bool canFollowed;
            try
            {
                // Probes the name with a placeholder segment appended, so for Foo it asks for the
                // type of Foo._. A result of None gives true.
                canFollowed = (GetVirtualInterfaceType(name + "._") == VirtualInterfaceType.None) ? true : false;
            }
            catch (Exception)
            {
                // An exception during the probe also gives true.
                canFollowed = true;
            }
            return canFollowed;
        }// CanFollowing()

        /// <summary>
        ///  ....Virtual interface:      Get string value from toolmonitor
        /// </summary>
        private int GetToolmonitorValue(string name, string attribute, out string value, bool query)
        {
            // value is an out parameter and must be assigned on every path. The empty string is
            // what the string GetValue passes on for names that no handler matches.
            value = "";
            int usageCount = 0;
            // Only the Toolmonitor head name is handled here, and GetLastError is its only
            // readable attribute.
            if (name == "Toolmonitor")
            {
                switch (attribute)
                {
                    case "GetLastError":
                        ++usageCount;
                        if (!query)
                            value = GetLastError();
                        break;
                    default:
                        break;
                }
            }
            return usageCount;
        }// GetToolmonitorValue()
        
        /// <summary>
        /// ....Virtual interface:      Get all enumerable names of the toolmonitor
        /// </summary>
        private bool GetValidVirtualInterfaceNames(string name, List<ValidVirtualInterfaceName> validNames)
        {
            bool validName = false;

            // Adds the name, with an empty card, only when some handler or the script engine
            // reports a type other than None for it. The list is filled in place, so callers can
            // collect results over many calls.
            VirtualInterfaceType type = GetVirtualInterfaceType(name);
            if (type != VirtualInterfaceType.None)
            {
                validNames.Add(new ValidVirtualInterfaceName(string.Empty, name, type));
                validName = true;
            }

            return validName;
        }// GetValidVirtualInterfaceNames()

        /// <summary>
        ///  ....Virtual interface:      Get the interface type of the given interface name
        ///                              check all the virtual functions by using a dummy value
        ///                              null string, null array.
        /// </summary>
        private VirtualInterfaceType GetVirtualInterfaceType(string name)
        {
            VirtualInterfaceType type = VirtualInterfaceType.None;
            try
            {
                // When the script engine claims the name, its type is returned outright and the
                // built-in handlers are never probed. This lets a script add a name or replace the
                // type of a native one.
                VirtualInterfaceType scriptType;
                if (ScriptEngine != null)
                {
                    // check if interface is handled by script
                    // if yes, no further action
                    if (ScriptEngine.OnGetInterfaceType(name, out scriptType))
                    {
                        return scriptType;
                    }
                }

                // Simple method
                if ((SetEvent(name, /* query */ true, /* store */ true) > 0))
                    type |= VirtualInterfaceType.SetEvent;

                // SimpleValue method
                if ((SetValue(name, string.Empty, /* query */ true, /* store */ true) > 0))
                    type |= VirtualInterfaceType.SetValue;

                // DoubleStream set method
                if ((SetStream(name, new double[] { }, /* query */ true, /* store */ true) > 0))
                    type |= VirtualInterfaceType.SetStream;

                // StringStream set method
                if ((SetStream(name, new string[] { }, /* query */ true, /* store */ true) > 0))
                    type |= VirtualInterfaceType.SetStringStream;

                // Each probe calls a handler with query true, so nothing runs and only the count
                // matters; each nonzero count ORs one flag into type. In this class, CurrentPreset
                // is counted by SetValue and by the string GetValue, so it gains SetValue and
                // GetString. The out values are never read; they only select the overload.
                string testString;
                if ((GetValue(name, out testString, /* query */ true, /* store */ true) > 0))
                    type |= VirtualInterfaceType.GetString;

                double testDouble;
                if ((GetValue(name, out testDouble, /* query */ true, /* store */ true) > 0))
                    type |= VirtualInterfaceType.GetValue;

                double[] testDoubleStream;
                if ((GetStream(name, out testDoubleStream, /* query */ true, /* store */ true) > 0))
                    type |= VirtualInterfaceType.GetStream;

                string[] testStringStream;
                if ((GetStream(name,out testStringStream, /* query */ true, /* store */ true) > 0))
                    type |= VirtualInterfaceType.GetStringStream;

            }
            catch
            {
                // Any exception from a probe throws away the flags already gathered and reports
                // None, so a name whose handler throws in query mode is treated as unknown.
                type = VirtualInterfaceType.None;
            }

            return type;
        }// GetVirtualInterfaceType()

        /// <summary>
        /// RegisterEnum - Register an Enumeration from Toolmonitor for virtual interface
        /// </summary>
        private void RegisterEnum(Type type, int level, bool canFollowed, bool extended)
        {
            // Only types whose base type is named Enum are registered; any other type adds nothing
            // and raises no error. For an enum, GetFields returns its members plus the value__
            // field, which is marked as a special name, so the IsSpecialName test keeps just the
            // member names.
            if (type.BaseType != null)
                if (type.BaseType.Name == "Enum")
                    foreach (System.Reflection.FieldInfo fieldInfo in type.GetFields())
                        if (!fieldInfo.IsSpecialName)
                            registeredNames.Add(new VirtualInterfaceRegisteredName(fieldInfo.Name, level, canFollowed, extended, false));
        }

        /// <summary>
        /// ....Virtual interface:  Register the interface names of the items from the menu
        /// </summary>
        private void RegisterMenuItems(ToolStripItemCollection toolStripItemCollection, string name)
        {
            // Walks the menu tree depth first. Items that are not menu items, such as separators,
            // are skipped.
            foreach (ToolStripItem toolStripItem in toolStripItemCollection)
            {
                if (toolStripItem is ToolStripMenuItem)
                {
                    ToolStripMenuItem menuItem = (ToolStripMenuItem)toolStripItem;

                    // A disabled item is skipped together with its whole submenu, so the
                    // registered names reflect the enabled state at the time of this call.
                    if (menuItem.Enabled)
                    {
                        // Dots in the menu text become underscores so the text does not add an
                        // extra segment. Under the prefix Menu, an item with the text Save.As
                        // registers as Menu.Save_As.
                        string subName = string.Format("{0}.{1}", name, menuItem.Text.Replace('.', '_'));
                        // Items with a submenu only extend the prefix; only leaf items are
                        // registered, and they are marked as not followable.
                        if (menuItem.DropDownItems.Count > 0)
                            RegisterMenuItems(menuItem.DropDownItems, subName);
                        else
                            RegisterVirtualInterfaceName(subName, 0, false);
                    }
                }
            }
        }

        /// <summary>
        /// ....Virtual interface:  Register the interface names of the toolmonitor
        /// </summary>
        private void RegisterToolmonitorVirtualInterface()
        {
            // Each name uses the one-argument overload, so all are level 0 and followable.
            // Registering only adds the names to registeredNames; whether a name does anything is
            // decided by the name checks in the Get and Set methods.
            RegisterVirtualInterfaceName("Toolmonitor.GetLastError");
            RegisterVirtualInterfaceName("Toolmonitor.ShowWindow");
            RegisterVirtualInterfaceName("Toolmonitor.ShowWindow.Float");
            RegisterVirtualInterfaceName("Toolmonitor.ShowWindow.Bottom");
            RegisterVirtualInterfaceName("Toolmonitor.ShowWindow.Left");
            RegisterVirtualInterfaceName("Toolmonitor.ShowWindow.Right");
            RegisterVirtualInterfaceName("Toolmonitor.ShowWindow.Top");
            RegisterVirtualInterfaceName("Toolmonitor.ShowWindow.Document");
            RegisterVirtualInterfaceName("Toolmonitor.ShowWindow.BottomAutoHide");
            RegisterVirtualInterfaceName("Toolmonitor.ShowWindow.LeftAutoHide");
            RegisterVirtualInterfaceName("Toolmonitor.ShowWindow.RightAutoHide");
            RegisterVirtualInterfaceName("Toolmonitor.ShowWindow.TopAutoHide");
            RegisterVirtualInterfaceName("Toolmonitor.HideWindow");
            RegisterVirtualInterfaceName("Toolmonitor.LoadPreset");
            RegisterVirtualInterfaceName("Toolmonitor.SavePreset");
            RegisterVirtualInterfaceName("Toolmonitor.SetPos");
            RegisterVirtualInterfaceName("Toolmonitor.SetSize");
            RegisterVirtualInterfaceName("Toolmonitor.Show");
            RegisterVirtualInterfaceName("Toolmonitor.ShowNormal");
            RegisterVirtualInterfaceName("Toolmonitor.Maximize");
            RegisterVirtualInterfaceName("Toolmonitor.Minimize");
            RegisterVirtualInterfaceName("Toolmonitor.Restore");
            RegisterVirtualInterfaceName("Toolmonitor.Hide");
            RegisterVirtualInterfaceName("Toolmonitor.Activate");
            RegisterVirtualInterfaceName("Toolmonitor.ClearLastError");
            RegisterVirtualInterfaceName("Toolmonitor.SetTestModeAutomatic");
            RegisterVirtualInterfaceName("Toolmonitor.SetTestModeNone");
            RegisterVirtualInterfaceName("Toolmonitor.SetTestModeStepByStep");
            RegisterVirtualInterfaceName("Toolmonitor.InvokeMode");
            RegisterVirtualInterfaceName("Toolmonitor.TopMost");
            RegisterVirtualInterfaceName("Toolmonitor.SetTestManagerEvent");
        }

        /// <summary>
        ///  ....Virtual interface:      Execute an event to the toolmonitor
        /// </summary>
        private int SetToolmonitorEvent(string name, string attribute, bool query)
        {
            // Handles Toolmonitor.<action> after the caller has split off the attribute. Each show
            // or window-state action first calls ShowToolmonitorEmbedded with a zero handle, zero
            // position and size, and both flags false, and only then shows the form or sets
            // WindowState.
            int usageCount = 0;
            if (name == "Toolmonitor")
            {
                switch (attribute)
                {
                    case "Show":
                        ++usageCount;
                        if (!query)
                        {
                            ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false);
                            Show();
                        }
                        break;

                    // ShowNormal and Restore run exactly the same steps.
                    case "ShowNormal":
                        ++usageCount;
                        if (!query)
                        {
                            ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false);
                            this.WindowState = FormWindowState.Normal;
                        }
                        break;
                    case "Restore":
                        ++usageCount;
                        if (!query)
                        {
                            ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false);
                            this.WindowState = FormWindowState.Normal;
                        }
                        break;

                    case "Maximize":
                        ++usageCount;
                        if (!query)
                        {
                            ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false);
                            this.WindowState = FormWindowState.Maximized;
                        }
                        break;

                    case "Minimize":
                        ++usageCount;
                        if (!query)
                        {
                            ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false);
                            this.WindowState = FormWindowState.Minimized;
                        }
                        break;

                    // The form is hidden first, then the floating windows, so no floating window
                    // stays visible once the main form is hidden.
                    case "Hide":
                        ++usageCount;
                        if (!query)
                        {
                            this.Hide();
                            HideAllFlotingWindows();
                        }
                        break;

                    case "Activate":
                        ++usageCount;
                        if (!query)
                            this.Activate();
                        break;

                    // Clears the value that Toolmonitor.GetLastError reads.
                    case "ClearLastError":
                        ++usageCount;
                        if (!query)
                            ClearLastError();
                        break;

                    // These three events call SetTestMode directly; the EncryptSetup check in
                    // SetValue applies only when ToolmonitorTestMode is set as a value.
                    case "SetTestModeAutomatic":
                        ++usageCount;
                        if (!query)
                            SetTestMode(TestMode.Automatic);
                        break;

                    case "SetTestModeNone":
                        ++usageCount;
                        if (!query)
                            SetTestMode(TestMode.None);
                        break;

                    case "SetTestModeStepByStep":
                        ++usageCount;
                        if (!query)
                            SetTestMode(TestMode.StepByStep);
                        break;
                    default:
                        break;
                }
            }
            return usageCount;
        }

        #endregion
    }// class MainForm
}// namespace LORREVEX.Framework.Forms
