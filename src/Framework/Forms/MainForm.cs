/*
 * Resolves named values, streams, interface types and user scripts for callers of the virtual
 * interface by searching several sources in a fixed order: script engine hooks first, then a
 * remote toolmonitor reached over the client channel, then a local tool, then this form's own
 * variables, and last every Card form whose card name or default name matches the prefix taken
 * from the name. Local lookups run in two passes. A counting pass, with the third argument true,
 * must find exactly one owner, and a fetching pass, with that argument false, then reads from that
 * owner. A missing name raises NameNotDefinedException and a name owned twice raises a plain
 * Exception. Remote lookups start an asynchronous delegate and wait for it on the calling thread.
 * When virtual interface tracing is on, each call logs its name and result in blue, or the
 * unwrapped exception message in fuchsia, and then rethrows the exception.
 */
using LORREVEX.Framework.Logger;
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Net.Sockets;
using System.Windows.Forms;   
using System.Management;
using System.Threading;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using LORREVEX.Framework;
using LORREVEX.Framework.Interface;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.WinFormsUI.Docking;
using System.Data.OleDb;
using System.Diagnostics.Eventing.Reader;
using Application = System.Windows.Forms.Application;

using System.Linq;

namespace LORREVEX.Framework.Forms
  {
  #region - class MainForm
  /// <summary>
  /// Partiell class MainForm.
  /// </summary>
  public partial class MainForm : LORREVEXForm, IVirtualInterfaceDataAccessProvider
    {
    #region protected fields
    protected bool IsInitialized;
    /// <summary>
    /// Starts true, while IsInitialized starts false; both are protected, so derived forms can read
    /// and change them.
    /// </summary>
    protected bool SafeDefaultPresetOnlyIfChanged = true;
    #endregion protected fields

    #region private fields
    /// <summary>
    /// Readonly fixes only the list references: items can still be added and removed, and these
    /// lists are never null.
    /// </summary>
    private readonly List<ToolStripMenuItem> additionalUserScreenMainMenus = new List<ToolStripMenuItem>();
    private readonly List<Designer> designers = new List<Designer>();
    private readonly GlobalVariableList globalVariableList = new GlobalVariableList();
    private List<string> eventList = new List<string>();
    /// <summary>
    /// Starts true, as does showInTaskBar; every other private bool field here starts false.
    /// </summary>
    private bool firstInit = true;
    private FormBorderStyle formBorderStyle;
    private FormWindowState formWindowState;
    private bool ignoreChanges;
    /// <summary>
    /// Remoting channel fields; each stays null until a value is assigned to it.
    /// </summary>
    private IpcChannel ipcChannel;
    private string lastAutoSave;
    private string lastError;
    private bool lockProjectChangesAndExit;
    private bool newEvent;
    private bool onlyLayoutChanged;
    private bool optionsChanged;
    private bool showInTaskBar = true;
    /// <summary>
    /// Holds an exception as an object, so it can be kept and looked at after the point where it
    /// was caught.
    /// </summary>
    private Exception startupException;
    private bool statusLineUsed;
    private TcpChannel tcpChannel;
    private bool visible;
    private VirtualInterfaceSelectorForm virtualInterfaceSelector;
    #endregion private fields

    #region designer fields
    /// <summary>
    /// References to the dock panel, the main menu and context menu items, the status strip, the
    /// file dialogs, the tray icon, the wait panel and the three timers that make up the main
    /// window.
    /// </summary>
    private DockPanel dockPanel;
    private MenuStrip mainMenuStrip;
    private ToolStripMenuItem projectToolStripMenuItem;
    private ToolStripMenuItem saveToolStripMenuItem;
    private ToolStripMenuItem loadToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem16;
    private ToolStripMenuItem presetsToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem4;
    private ToolStripMenuItem exitToolStripMenuItem;
    private ToolStripMenuItem infoToolStripMenuItem;
    private ToolStripMenuItem aboutToolStripMenuItem;
    private ToolStripMenuItem helpToolStripMenuItem;
    private ToolStripMenuItem contentToolStripMenuItem;
    private StatusStrip statusStrip;
    private ToolStripStatusLabel toolStripStatusLabel;
    private ToolStripSplitButton toolStripSplitButton;
    private ToolStripMenuItem clearToolStripMenuItem;
    private SaveFileDialog saveProjectDialog;
    private OpenFileDialog openProjectDialog;
    private ToolStripMenuItem closeAllToolStripMenuItem;
    private ToolStripMenuItem scriptToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem11;
    private ToolStripMenuItem scriptRunToolStripMenuItem;
    private ToolStripMenuItem scriptStopToolStripMenuItem;
    private ToolStripMenuItem scriptEditorToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem5;
    private ToolStripMenuItem setupToolStripMenuItem;
    private ToolStripMenuItem optionsToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem7;
    private ToolStripMenuItem registerCOMServerToolStripMenuItem;
    private ToolStripMenuItem eventsToolStripMenuItem;
    private ToolStripMenuItem loggerToolStripMenuItem;
    private ToolStripMenuItem traceToolStripMenuItem;
    private ToolStripMenuItem localToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem1;
    private ToolStripMenuItem loadWindowPositionToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem2;
    private System.Windows.Forms.Timer timer;
    private ToolStripSeparator toolStripMenuItem3;
    private ToolStripMenuItem importToolStripMenuItem;
    private ToolStripMenuItem exportToolStripMenuItem;
    private ToolStripMenuItem interfaceToolStripMenuItem;
    private ContextMenuStrip contextMenuStrip;
    private ToolStripMenuItem showMainMenuToolStripMenuItem;
    private ToolStripMenuItem hideToolStripMenuItem;
    private ToolStripSeparator hideSpaceToolStripMenuItem;
    private NotifyIcon notifyIcon;
    private ToolStripSeparator toolStripMenuItem6;
    private ToolStripMenuItem virtualInterfaceToolStripMenuItem;
    private Panel mainFormBasePanel;
    private ToolStripMenuItem visualizationToolStripMenuItem;
    private ToolStripMenuItem saveAsToolStripMenuItem;
    private ToolStripMenuItem reportToolStripMenuItem;
    private ToolStripMenuItem reportViewToolStripMenuItem;
    private System.Windows.Forms.Timer resizeTimer;
    private ToolStripMenuItem statusLightToolStripMenuItem;
    private Panel pleaseWaitPanel;
    private PictureBox pleaseWaitLogoPictureBox;
    private Label pleaseWaitLabel;
    private Label pleaseWaitTitleLabel;
    private System.Windows.Forms.Timer autoSaveTimer;
    private ToolStripMenuItem restoreToolStripMenuItem;
    private OpenFileDialog openAutoSaveFileDialog;
    private ToolStripMenuItem generalHelpToolStripMenuItem;
    private ToolStripSeparator globalVariablesSpliterToolStripMenuItem;
    private ToolStripMenuItem globalVariablesToolStripMenuItem;
    private ToolStripSeparator layoutSpaceToolStripMenuItem;
    private ToolStripMenuItem layoutToolStripMenuItem;
    private ToolStripMenuItem toolsToolStripMenuItem;
    private ToolStripMenuItem remoteToolStripMenuItem;
    private ToolStripSeparator clockSeparatorToolStripMenuItem;
    private ToolStripMenuItem clockToolStripMenuItem;
    private ToolStripSeparator toolbarSeperatorToolStripMenuItem;
    private ToolStripMenuItem toolbarToolStripMenuItem;
    private ToolStripMenuItem changeLogToolStripMenuItem;
    private ToolStripSeparator fTDIDeviceListSpaceToolStripMenuItem;
    private ToolStripMenuItem fTDIDeviceListToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem8;
    private ToolStripMenuItem exportScriptToolStripMenuItem;
    private ToolStripMenuItem exportScriptAndVisualizationToolStripMenuItem;
    private ToolStripMenuItem ExportLogicDesignersToolStripMenuItem;
    private SaveFileDialog exportFileDialog;
    private ToolStripMenuItem importToolStripMenuItem1;
    private ToolStripMenuItem importScriptAndVisualizationToolStripMenuItem;
    private ToolStripMenuItem importLogicDesignersToolStripMenuItem;
    private OpenFileDialog importFileDialog;
    private ToolStripMenuItem virtualInterfaceSelectorToolStripMenuItem;
    private ToolStripSeparator resetSpaceToolStripMenuItem;
    private ToolStripMenuItem resetToolStripMenuItem;
    private ToolStripSeparator curveDisplaySplitterToolStripMenuItem;
    private ToolStripMenuItem curveDisplayToolStripMenuItem;
    private ToolStripMenuItem scriptCurveDisplayToolStripMenuItem;
    private ToolStripMenuItem filterToolStripMenuItem;
    #endregion designer fields

    #region public methods
    /// <summary>
    /// Win32 import that activates the given window handle; SetLastError = true lets
    /// Marshal.GetLastWin32Error report why a call failed, and a zero return means no window was
    /// active before.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr SetActiveWindow(IntPtr hWnd);

    /// <summary>
    /// Executes the user script described by parameter name.
    /// </summary>
    /// <param name="name">The user script name.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="traceInfo">The trace info.</param>
    /// <returns></returns>   
    /// <exception cref="T:NameNotDefinedException">Thrown when the user script definition is not found.</exception>
    /// <exception cref="T:Exception">Thrown when the user script definition is duplicate.</exception>
    /// <exception cref="AccessDeniedException">Thrown when the variable (user script get code) got no access.</exception>
    public string ExecuteUserScript(string name, string parameter, string traceInfo)
      {
      // Every failure inside the try, including lookup errors, is logged in the catch when tracing
      // is on and then rethrown.
      try
        {
        if (Logger.TraceVirtualInterface())
          {
          string parameterTrace = parameter;

          // Limits the logged parameter to 256 characters: a 300-character parameter is logged as
          // its first 256 characters followed by "...", so long payloads don't flood the log.
          if (parameterTrace.Length > 256)
            {
            parameterTrace = parameterTrace.Substring(0, 256) + "...";
            }

          VirtualInterface.AddLogLine(new string[] { name, parameterTrace }, Color.Blue, traceInfo);
          }

        int internalCount = 0;
        // The first pass passes true, discards the return value and only reads internalCount,
        // which the engine fills with the number of matching user script starts.
        ScriptEngine.ExecuteUserScript(name, parameter, typeof(string), true, ref internalCount, string.Empty, false, true);

        // Zero matches means the script name is unknown; more than one means the name is
        // ambiguous, and neither case may go on to execution.
        if (internalCount == 0) // Not found User script start
          {
          throw new NameNotDefinedException(string.Format("Name \"{0}\" not defined", name));
          }
        else if (internalCount > 1)
          {
          throw new Exception(string.Format("Name \"{0}\" duplicate defined", name));
          }

        // Now run the code...
        internalCount = 0;
        // The second pass, with the flag false, runs the script; typeof(string) is passed as the
        // expected result type, which matches the cast of the returned object.
        string value = (string)ScriptEngine.ExecuteUserScript(name, parameter, typeof(string), false, ref internalCount, string.Empty, false, true);
        // The counter is reset before this pass, so exactly one start must run again; any other
        // count means the script could not be executed even though the first pass found it.
        if (internalCount != 1) // Found User script start
          {
          throw new Exception(string.Format("Can't execute user script  \"{0}\"", name));
          }

        return value;
        }
      catch (Exception ex)
        {
        if (Logger.TraceVirtualInterface())
          {
          VirtualInterface.AddLogLine(new string[] { name }, Color.Blue, traceInfo);
          VirtualInterface.AddLogLine(new string[] { LORREVEX.Framework.Logger.Logger.RemoveTargetInvocationException(ex).Message }, Color.Fuchsia, "Exception");
          }

        // A bare throw keeps the original stack trace; the log lines above only record the name
        // and the message with any TargetInvocationException wrapper removed.
        throw;
        }
      }

    public void ExecuteUserScriptAsync(string name, string parameter)
      {
      int internalCount = 0;
      // Same two-pass check as ExecuteUserScript, but with no result type and null instead of an
      // empty string. The last two flags are flipped to true, false, and no return value is read,
      // so the caller gets nothing back.
      ScriptEngine.ExecuteUserScript(name, parameter, null, true, ref internalCount, null, true, false);

      if (internalCount == 0) // Not found User script start
        {
        throw new NameNotDefinedException(string.Format("Name \"{0}\" not defined", name));
        }
      else if (internalCount > 1)
        {
        throw new Exception(string.Format("Name \"{0}\" duplicate defined", name));
        }

      internalCount = 0;
      ScriptEngine.ExecuteUserScript(name, parameter, null, false, ref internalCount, null, true, false);
      // After the count is reset, the run pass must again report exactly one script start.
      if (internalCount != 1) // Found User script start
        {
        throw new Exception(string.Format("Can't execute user script  \"{0}\"", name));
        }
      }

    public List<ValidVirtualInterfaceName> GetAllValidVirtualInterfaceNames(bool storedIfAvaliable = false)
      {
      // With storedIfAvaliable set, a non-empty cached list is returned as is, without rebuilding
      // or re-registering.
      if (storedIfAvaliable && validVirtualInterfaceNames != null && validVirtualInterfaceNames.Count > 0)
        {
        return validVirtualInterfaceNames;
        }

      // Names are registered again when they were never registered or when the caller wants a
      // fresh list. Example: with storedIfAvaliable true, an empty cache and namesRegistered
      // already true, registration is skipped but the list is still rebuilt.
      if (!namesRegistered || !storedIfAvaliable)
        {
        RegisterVirtualInterfaceNames();
        }

      // A new list replaces the cache, so later cached calls see the result of this rebuild; the
      // caller receives the same list instance that is cached.
      validVirtualInterfaceNames = new List<ValidVirtualInterfaceName>();
      validVirtualInterfaceNames.AddRange(GetValidVirtualInterfaceNames());
      // Only Card forms add names, each after this form's own names; entries are appended with
      // AddRange and no de-duplication is done.
      foreach (var form in LORREVEXForms)
        {
        Card card = form as Card;
        if (card != null)
          {
          validVirtualInterfaceNames.AddRange(card.GetValidVirtualInterfaceNames());
          }
        }

      return validVirtualInterfaceNames;
      }
    /// <summary>
    /// Gets the type of the interface. 
    /// Note: the SetEvent() and Reset() mode means any interface related to this name.
    /// 
    /// None            : Not defined
    /// Invalid         : Name error (defined more than one interface type)
    /// SetEvent        : defined as set / reset event
    /// SetValue        : defined as set value (can't execute)
    /// SetStream       : defined as set stream
    /// SetStringStream : defined as set string stream
    /// GetValue        : defined as get value
    /// GetString       : defined as get string
    /// GetStream       : defined as get stream
    /// GetStringStream : defined as get string stream
    /// </summary>
    /// <param name="name">The variable name.</param>
    /// <returns>
    /// None            : Not defined
    /// Invalid         : Name error (defined more than one interface type)
    /// SetEvent        : defined as set / reset event
    /// SetValue        : defined as set value (can't execute)
    /// SetStream       : defined as set stream
    /// SetStringStream : defined as set string stream
    /// GetValue        : defined as get value
    /// GetString       : defined as get string
    /// GetStream       : defined as get stream
    /// GetStringStream : defined as get string stream
    /// </returns>
    public VirtualInterfaceType GetInterfaceType(string name)
      {
      // A script engine hook that reports the name as handled decides the type alone; no other
      // source is asked.
      if (ScriptEngine != null)
        {
        VirtualInterfaceType VirtualInterfaceType;
        if (ScriptEngine.OnGetInterfaceType(name, out VirtualInterfaceType)) return VirtualInterfaceType;
        }

      // The result is built with |= from separate flags, so a name can carry several kinds at
      // once, e.g. a name readable both as a number and as a string ends as GetValue | GetString.
      VirtualInterfaceType result = VirtualInterfaceType.None;

      try
        {
        string toolMonitor;
        // Name is passed by ref, so the helper may hand back a changed name for the remote side; a
        // remote name is answered wholly by the remote toolmonitor.
        if (IsRemoteToolmonitor(ref name, out toolMonitor))
          {
          result = GetInterfaceType(toolMonitor, name);
          return result;
          }
        Tool tool;
        if (IsToolToolmonitor(ref name, out tool))
          {
          result = tool.GetInterfaceType(name);
          return result;
          }

        // GetCardName takes its argument by ref and may change it, so each probe block below
        // starts from a fresh copy of the original name.
        var tname = name;
        // Probes with both flags true and reads only the count; the card loop runs only when this
        // form itself does not own the name.
        int count = SetEvent(name, true, true);
        if (count != 0)
          {
          result |= VirtualInterfaceType.SetEvent;
          }
        else
          {
          string cardName = GetCardName(ref tname);
          foreach (LORREVEXForm form in LORREVEXForms)
            {
            Card card = form as Card;
            if (card != null)
              {
              CardParameter cardParameter = card.CardParameter;
              if (cardParameter != null)
                {
                // An empty card prefix matches every card; otherwise a card matches by its card
                // name or its default name.
                if (((cardName == string.Empty) || (cardParameter.CardName == cardName)) ||
                    (cardParameter.DefaultName == cardName))
                  {
                  var cnt = card.SetEvent(tname, true, true);
                  if (cnt > 0)
                    {
                    result |= VirtualInterfaceType.SetEvent;
                    count += cnt;
                    // A second owner of the same kind makes the name ambiguous, so Invalid is
                    // returned at once and no later kinds are probed.
                    if (count > 1)
                      {
                      return VirtualInterfaceType.Invalid;
                      }
                    }
                  }
                }
              }
            }
          }

        tname = name;
        // An empty string serves only as a dummy argument for the probe; the count decides whether
        // the name is settable as a value.
        count = SetValue(name, string.Empty, true, true);
        if (count != 0)
          {
          result |= VirtualInterfaceType.SetValue;
          }
        else
          {
          string cardName = GetCardName(ref tname);
          foreach (LORREVEXForm form in LORREVEXForms)
            {
            Card card = form as Card;
            if (card != null)
              {
              CardParameter cardParameter = card.CardParameter;
              if (cardParameter != null)
                {
                if (((cardName == string.Empty) || (cardParameter.CardName == cardName)) ||
                    (cardParameter.DefaultName == cardName))
                  {
                  var cnt = card.SetValue(tname, string.Empty, true, true);
                  if (cnt > 0)
                    {
                    result |= VirtualInterfaceType.SetValue;
                    count += cnt;
                    if (count > 1)
                      {
                      return VirtualInterfaceType.Invalid;
                      }
                    }
                  }
                }
              }
            }
          }

        tname = name;
        // An empty double array selects the numeric stream overload for the probe.
        count = SetStream(name, new double[] { }, true, true);
        if (count != 0)
          {
          result |= VirtualInterfaceType.SetStream;
          }
        else
          {
          string cardName = GetCardName(ref tname);
          foreach (LORREVEXForm form in LORREVEXForms)
            {
            Card card = form as Card;
            if (card != null)
              {
              CardParameter cardParameter = card.CardParameter;
              if (cardParameter != null)
                {
                if (((cardName == string.Empty) || (cardParameter.CardName == cardName)) ||
                    (cardParameter.DefaultName == cardName))
                  {
                  var cnt = card.SetStream(tname, new double[] { }, true, true);
                  if (cnt > 0)
                    {
                    result |= VirtualInterfaceType.SetStream;
                    count += cnt;
                    if (count > 1)
                      {
                      return VirtualInterfaceType.Invalid;
                      }
                    }
                  }
                }
              }
            }
          }

        tname = name;
        // An empty string array selects the string stream overload, so the result maps to
        // SetStringStream rather than SetStream.
        count = SetStream(name, new string[] { }, true, true);
        if (count != 0)
          {
          result |= VirtualInterfaceType.SetStringStream;
          }
        else
          {
          string cardName = GetCardName(ref tname);
          foreach (LORREVEXForm form in LORREVEXForms)
            {
            Card card = form as Card;
            if (card != null)
              {
              CardParameter cardParameter = card.CardParameter;
              if (cardParameter != null)
                {
                if (((cardName == string.Empty) || (cardParameter.CardName == cardName)) ||
                    (cardParameter.DefaultName == cardName))
                  {
                  var cnt = card.SetStream(tname, new string[] { }, true, true);
                  if (cnt > 0)
                    {
                    result |= VirtualInterfaceType.SetStringStream;
                    count += cnt;
                    if (count > 1)
                      {
                      return VirtualInterfaceType.Invalid;
                      }
                    }
                  }
                }
              }
            }
          }

        tname = name;
        double valueD;
        // The out value is only a required argument of the probe and is discarded.
        count = GetValue(name, out valueD, true, true);
        if (count != 0)
          {
          result |= VirtualInterfaceType.GetValue;
          }
        else
          {
          string cardName = GetCardName(ref tname);
          foreach (LORREVEXForm form in LORREVEXForms)
            {
            Card card = form as Card;
            if (card != null)
              {
              CardParameter cardParameter = card.CardParameter;
              if (cardParameter != null)
                {
                if (((cardName == string.Empty) || (cardParameter.CardName == cardName)) ||
                    (cardParameter.DefaultName == cardName))
                  {
                  var cnt = card.GetValue(tname, out valueD, true, true);
                  if (cnt > 0)
                    {
                    result |= VirtualInterfaceType.GetValue;
                    count += cnt;
                    if (count > 1)
                      {
                      return VirtualInterfaceType.Invalid;
                      }
                    }
                  }
                }
              }
            }
          }

        tname = name;
        string valueS;
        // Same probe through the string overload of GetValue, mapping to GetString.
        count = GetValue(name, out valueS, true, true);
        if (count != 0)
          {
          result |= VirtualInterfaceType.GetString;
          }
        else
          {
          string cardName = GetCardName(ref tname);
          foreach (LORREVEXForm form in LORREVEXForms)
            {
            Card card = form as Card;
            if (card != null)
              {
              CardParameter cardParameter = card.CardParameter;
              if (cardParameter != null)
                {
                if (((cardName == string.Empty) || (cardParameter.CardName == cardName)) ||
                    (cardParameter.DefaultName == cardName))
                  {
                  var cnt = card.GetValue(tname, out valueS, true, true);
                  if (cnt > 0)
                    {
                    result |= VirtualInterfaceType.GetString;
                    count += cnt;
                    if (count > 1)
                      {
                      return VirtualInterfaceType.Invalid;
                      }
                    }
                  }
                }
              }
            }
          }

        tname = name;
        double[] valuesStreamD;
        // Probes numeric stream reading; the out array is not used.
        count = GetStream(name, out valuesStreamD, true, true);
        if (count != 0)
          {
          result |= VirtualInterfaceType.GetStream;
          }
        else
          {
          string cardName = GetCardName(ref tname);
          foreach (LORREVEXForm form in LORREVEXForms)
            {
            Card card = form as Card;
            if (card != null)
              {
              CardParameter cardParameter = card.CardParameter;
              if (cardParameter != null)
                {
                if (((cardName == string.Empty) || (cardParameter.CardName == cardName)) ||
                    (cardParameter.DefaultName == cardName))
                  {
                  var cnt = card.GetStream(tname, out valuesStreamD, true, true);
                  if (cnt > 0)
                    {
                    result |= VirtualInterfaceType.GetStream;
                    count += cnt;
                    if (count > 1)
                      {
                      return VirtualInterfaceType.Invalid;
                      }
                    }
                  }
                }
              }
            }
          }

        tname = name;
        string[] valuesStreamS;
        // Last probe, for string streams; after it, result holds the OR of every kind found with
        // exactly one owner, or None when nothing matched.
        count = GetStream(name, out valuesStreamS, true, true);
        if (count != 0)
          {
          result |= VirtualInterfaceType.GetStringStream;
          }
        else
          {
          string cardName = GetCardName(ref tname);
          foreach (LORREVEXForm form in LORREVEXForms)
            {
            Card card = form as Card;
            if (card != null)
              {
              CardParameter cardParameter = card.CardParameter;
              if (cardParameter != null)
                {
                if (((cardName == string.Empty) || (cardParameter.CardName == cardName)) ||
                    (cardParameter.DefaultName == cardName))
                  {
                  var cnt = card.GetStream(tname, out valuesStreamS, true, true);
                  if (cnt > 0)
                    {
                    result |= VirtualInterfaceType.GetStringStream;
                    count += cnt;
                    if (count > 1)
                      {
                      return VirtualInterfaceType.Invalid;
                      }
                    }
                  }
                }
              }
            }
          }
        }
      catch
        {
        // Any exception thrown during probing, local or remote, turns the whole answer into
        // Invalid instead of reaching the caller.
        result = VirtualInterfaceType.Invalid;
        }

      return result;
      }

    public VirtualInterfaceType GetInterfaceType(string toolMonitor, string name)
      {
      // The client channel must be set up before the remote call is started.
      InitClientChannel();

      GetInterfaceTypeRemoteDlegate dlgt = new GetInterfaceTypeRemoteDlegate(GetInterfaceTypeRemote);
      // BeginInvoke runs GetInterfaceTypeRemote on a thread-pool thread while this thread waits on
      // the async result.
      IAsyncResult ar = dlgt.BeginInvoke(toolMonitor, name, null, null);
      Wait(ar);
      // EndInvoke returns the remote result and rethrows any exception the remote call raised.
      return (VirtualInterfaceType)dlgt.EndInvoke(ar);
      }

    public Tool GetRemoteToolmonitor(string name)
      {
      // When called from a thread other than the form's UI thread, the lookup is marshalled to the
      // UI thread with Invoke, which re-enters this method there and returns its result.
      if (this.InvokeRequired)
        {
        return (Tool)this.Invoke((Delegate)new ToolDelegate(() => GetRemoteToolmonitor(name)));
        }
      else
        {
        Tool foundToolmonitor = null;
        if (ToolMonitors != null)
          {
          // The loop never stops early, so when several toolmonitors share a tool name the last
          // match in the list wins; null entries are skipped.
          foreach (var tool in ToolMonitors)
            {
            if (tool != null)
              {
              if (name == tool.ToolOptions.ToolName)
                {
                foundToolmonitor = tool;
                }
              }
            }
          }
        // A null ToolMonitors list and a missing name both end here with an exception.
        if (foundToolmonitor == null)
          {
          throw (new Exception("Remote toolmonitor not found for: " + name));
          }
        else
          {
          return foundToolmonitor;
          }
        }
      }

    /// <summary>
    /// Gets the stream.
    /// </summary>
    /// <param name="name">The variable name.</param>
    /// <returns>The current stream.</returns>
    /// <exception cref="T:NameNotDefinedException">Thrown when the variable definition is not found.</exception>
    /// <exception cref="T:Exception">Thrown when the variable definition is duplicate.</exception>
    /// <exception cref="AccessDeniedException">Thrown when the stream variable got no access.</exception>
    public double[] GetStream(string name, bool disableTrace, string traceInfo)
      {
      double[] value;
      try
        {
        double[] streamValuesD;
        // A script engine hook that handles the name supplies the stream directly, skipping
        // remote, tool and local lookup; the trace below is built only for that case.
        if (ScriptEngine != null)
          {
          if (ScriptEngine.OnGetStream(name, out streamValuesD))
            {
            if (Logger.TraceVirtualInterface() && !disableTrace)
              {
              string trace = string.Empty;
              // At most 100 values are logged: a 250-value stream logs values 0 to 99, each
              // followed by "; ", then "...".
              for (int i = 0; i < Math.Min(100, streamValuesD.Length); i++)
                {
                trace += streamValuesD[i] + "; ";
                }
              if (streamValuesD.Length > 100)
                {
                trace += "...";
                }

              VirtualInterface.AddLogLine(new string[] { name, trace }, Color.Blue, traceInfo);
              }
            return streamValuesD;
            }
          }


        // A remote name is fetched from the remote toolmonitor; the by-ref name may come back
        // changed for the remote side.
        string toolMonitor;
        if (IsRemoteToolmonitor(ref name, out toolMonitor))
          {
          value = GetStream(toolMonitor, name);
          }
        else
          {
          Tool tool;
          if (IsToolToolmonitor(ref name, out tool))
            {
            value = tool.GetStream(name);
            }
          else
            {
            int internalCount = 0;
            // foundCard holds the index in LORREVEXForms of the card that owns the name. It stays
            // -1 when this form owns the name.
            int foundCard = -1;

            string tname = name;

            // GetStored reads the name, may change tname through its ref argument, and its result
            // is passed as the last argument to every GetStream lookup below.
            var stored = GetStored(name, ref tname, "Stored");
            // The counting pass on this form; the cards are searched only when it finds nothing.
            int count = GetStream(tname, out value, true, stored);

            if (count == 0)
              {
              string cardName = GetCardName(ref tname);
              foreach (LORREVEXForm form in LORREVEXForms)
                {
                Card card = form as Card;
                if (card != null && card.CardParameter != null)
                  {
                  if (((cardName == string.Empty) || (card.CardParameter.CardName == cardName)) ||
                      (card.CardParameter.DefaultName == cardName))
                    {
                    var cnt = card.GetStream(tname, out value, true, stored);
                    if (cnt > 0)
                      {
                      // Records the most recent matching card, which is the only one whenever no
                      // exception is thrown.
                      foundCard = internalCount;
                      count += cnt;
                      // Counts add up across this form and all matching cards, so a name owned by
                      // two cards, or reported twice by one card, raises the duplicate error.
                      if (count > 1)
                        {
                        // "Name {0} duplicate defined"
                        throw new Exception(string.Format("Name \"{0}\" duplicate defined", name));
                        }
                      }
                    }
                  }

                // internalCount counts every form, not only cards, so it stays a valid index into
                // LORREVEXForms for the later cast.
                internalCount++;
                }
              }

            // With the count at exactly one, the value is read a second time from the single owner
            // with the counting flag off.
            if (count == 0)
              {
              // "Name {0} not defined"
              throw new NameNotDefinedException(string.Format("Name \"{0}\" not defined", name));
              }
            else if (foundCard == -1)
              {
              // This form owns the name; the fetching pass must report exactly one read.
              if (GetStream(tname, out value, false, stored) != 1)
                {
                // Can't get stream "{0}"
                throw new Exception(string.Format("Can't get stream \"{0}\"", name));
                }
              }
            else
              {
              // The stored index picks the owning card out of LORREVEXForms; that card must report
              // exactly one read.
              if (((Card)LORREVEXForms[foundCard]).GetStream(tname, out value, false, stored) != 1)
                {
                // Can't get stream "{0}"
                throw new Exception(string.Format("Can't get stream \"{0}\"", name));
                }
              }
            }
          }

        // Successful reads from remote, tool and local sources share this trace, capped at 100
        // values like the hook path above.
        if (Logger.TraceVirtualInterface() && !disableTrace)
          {
          string trace = string.Empty;
          for (int i = 0; i < Math.Min(100, value.Length); i++)
            {
            trace += value[i] + "; ";
            }
          if (value.Length > 100)
            {
            trace += "...";
            }

          VirtualInterface.AddLogLine(new string[] { name, trace }, Color.Blue, traceInfo);
          }
        }
      catch (Exception ex)
        {
        // Logs the name and the unwrapped error message before the exception goes on unchanged to
        // the caller.
        if (Logger.TraceVirtualInterface() && !disableTrace)
          {
          VirtualInterface.AddLogLine(new string[] { name }, Color.Blue, traceInfo);
          VirtualInterface.AddLogLine(new string[] { LORREVEX.Framework.Logger.Logger.RemoveTargetInvocationException(ex).Message }, Color.Fuchsia, "Exception");
          }

        throw;
        }

      return value;
      }

    public double[] GetStream(string toolMonitor, string name)
      {
      // Same remote pattern as the interface type query: set up the channel, start GetStreamRemote
      // on the thread pool, wait, then end the call.
      InitClientChannel();

      GetStreamRemoteDelegate dlgt = new GetStreamRemoteDelegate(GetStreamRemote);
      IAsyncResult ar = dlgt.BeginInvoke(toolMonitor, name, null, null);
      Wait(ar);
      return dlgt.EndInvoke(ar);
      }

    /// <summary>
    /// Gets the stream.
    /// </summary>
    /// <param name="name">The variable name.</param>
    /// <returns>The current stream.</returns>
    /// <exception cref="T:NameNotDefinedException">Thrown when the variable definition is not found.</exception>
    /// <exception cref="T:Exception">Thrown when the variable definition is duplicate.</exception>
    /// <exception cref="AccessDeniedException">Thrown when the stream variable got no access.</exception>
    public double[] GetStream(string name)
      {
      // The wrapper receives a lambda that captures name; the call always traces, using the label
      // GetStream.
      return SafeDoubleArrayInvoke(new DoubleArrayDelegate(() =>
        {
        return GetStream(name, false, "GetStream");
        }));
      }

    /// <summary>
    /// Returns the value given by parameter name.
    /// </summary>
    /// <param name="name">The value name.</param>
    /// <param name="disableTrace">If set to <c>true</c> tracing is disabled.</param>
    /// <param name="traceInfo">The trace info.</param>
    /// <returns></returns>   
    /// <exception cref="T:NameNotDefinedException">Thrown when the user script definition is not found.</exception>
    /// <exception cref="T:Exception">Thrown when the user script definition is duplicate.</exception>
    /// <exception cref="AccessDeniedException">Thrown when the variable got no access.</exception>   
    public string GetString(string name, bool disableTrace, string traceInfo)
      {
      string valueS;
      try
        {
        string valStr;
        if (ScriptEngine != null)
          {
          // A script engine hook that handles the name returns its string at once, logged only
          // when tracing is on and not disabled.
          if (ScriptEngine.OnGetString(name, out valStr))
            {
            if (Logger.TraceVirtualInterface() && !disableTrace)
              {
              VirtualInterface.AddLogLine(new string[] { name, valStr }, Color.Blue, traceInfo);
              }
            return valStr;
            }
          }

        string toolMonitor;
        if (IsRemoteToolmonitor(ref name, out toolMonitor))
          {
          // A remote name is read as a string from the remote toolmonitor, with the same by-ref
          // name handling as for streams.
          valueS = GetString(toolMonitor, name);
          }
        else
          {
          Tool tool;
          if (IsToolToolmonitor(ref name, out tool))
            {
            // A tool toolmonitor answers the name itself; its result is traced below like any
            // other.
            valueS = tool.GetString(name);
            }
          else
            {
            int internalCount = 0;
            int foundCard = -1;

            string tname = name;

            // Same stored handling as for streams: tname may be changed, and the flag is passed on
            // to every lookup.
            var stored = GetStored(name, ref tname, "Stored");
            // The string overload of GetValue serves as the counting pass for this form.
            int count = GetValue(tname, out valueS, true, stored);

            if (count == 0)
              {
              string cardName = GetCardName(ref tname);
              foreach (LORREVEXForm form in LORREVEXForms)
                {
                Card card = form as Card;
                if (card != null && card.CardParameter != null)
                  {
                  // An empty prefix matches every card; otherwise the card name or default name
                  // must equal the prefix.
                  if (((cardName == string.Empty) || (card.CardParameter.CardName == cardName)) ||
                      (card.CardParameter.DefaultName == cardName))
                    {
                    var cnt = card.GetValue(tname, out valueS, true, stored);
                    if (cnt > 0)
                      {
                      // Holds the index of the owning card; it stays -1 when this form owns the
                      // name.
                      foundCard = internalCount;
                      count += cnt;
                      if (count > 1)
                        {
                        // "Name {0} duplicate defined"
                        throw new Exception(string.Format("Name \"{0}\" duplicate defined", name));
                        }
                      }
                    }
                  }

                // The index runs over all forms, so it can be used directly to index
                // LORREVEXForms.
                internalCount++;
                }
              }

            // Zero owners means the name is unknown anywhere; exactly one owner leads to the
            // fetching pass below.
            if (count == 0)
              {
              // "Name {0} not defined"
              throw new NameNotDefinedException(string.Format("Name \"{0}\" not defined", name));
              }
            else if (foundCard == -1)
              {
              // The fetching pass on this form must report exactly one read, or the value counts
              // as unreadable.
              if (GetValue(tname, out valueS, false, stored) != 1)
                {
                // Can't get value "{0}"
                throw new Exception(string.Format("Can't get value \"{0}\"", name));
                }
              }
            else
              {
              // The card found in the counting pass is read again with the counting flag off.
              if (((Card)LORREVEXForms[foundCard]).GetValue(tname, out valueS, false, stored) != 1)
                {
                // Can't get value "{0}"
                throw new Exception(string.Format("Can't get value \"{0}\"", name));
                }
              }
            }
          }

        // A successful string read is logged whole, without the length cap used for user script
        // parameters.
        if (Logger.TraceVirtualInterface() && !disableTrace)
          {
          VirtualInterface.AddLogLine(new string[] { name, valueS }, Color.Blue, traceInfo);
          }
        }
      catch (Exception ex)
        {
        // Logs the name and the unwrapped message, then rethrows the original exception.
        if (Logger.TraceVirtualInterface() && !disableTrace)
          {
          VirtualInterface.AddLogLine(new string[] { name }, Color.Blue, traceInfo);
          VirtualInterface.AddLogLine(new string[] { LORREVEX.Framework.Logger.Logger.RemoveTargetInvocationException(ex).Message }, Color.Fuchsia, "Exception");
          }
        throw;
        }

      return valueS;
      }

    public string GetString(string toolMonitor, string name)
      {
      // Set up the channel, start GetStringRemote on the thread pool, wait for it, and return what
      // EndInvoke gives back, including any remote exception.
      InitClientChannel();

      GetStringValueRemoteDelegate dlgt = new GetStringValueRemoteDelegate(GetStringRemote);
      IAsyncResult ar = dlgt.BeginInvoke(toolMonitor, name, null, null);
      Wait(ar);
      return dlgt.EndInvoke(ar);
      }

    /// <summary>
    /// Returns the value given by parameter name.
    /// </summary>
    /// <param name="name">The value name.</param>
    /// <returns></returns>   
    /// <exception cref="T:NameNotDefinedException">Thrown when the variable definition is not found.</exception>
    /// <exception cref="T:Exception">Thrown when the variable definition is duplicate.</exception>
    /// <exception cref="AccessDeniedException">Thrown when the variable got no access.</exception>   
    public string GetString(string name)
      {
      // Log lines from this path carry the label GetValue, not GetString, and tracing is always on
      // for this overload.
      return SafeStringInvoke(new StringDelegate(() => { return GetString(name, false, "GetValue"); }));
      }
    
    #endregion public methods
    }
  #endregion class MainForm
  }
