/*
 * Loads, imports and saves option presets for the main form, moves docked and embedded child
 * forms, and wraps delegate calls in typed Safe...Invoke helpers that return fallback values. All
 * of these share the LORREVEXForms list, the Options object, currentPreset and lastLoadedOptions.
 * A preset load hides dockPanel, deinitializes the forms and clears Options, reads new Options,
 * then rebuilds forms, status and modes from them, making dockPanel visible again in a finally
 * block. Saving runs the other way: layout goes into Options, sections marked external are
 * detached and written to sibling files, then reattached. Most invoke helpers first run
 * CheckInterface and CheckInvokeMode, then use an InvokeLevel to choose between logging,
 * rethrowing and a fallback.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Data;
using System.Security.Principal;
using System.Management;
using LORREVEX.Framework.WinFormsUI.Docking;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Interface;
using LORREVEX.Framework.Logger;
using LORREVEX.Framework.Remoting;
using LORREVEX.Framework.Tools;
using LORREVEX.Framework.LogicDesigner;
namespace LORREVEX.Framework.Forms
{ 
	public partial class MainForm: LORREVEXForm, IVirtualInterfaceDataAccessProvider
	{	
		#region HideEmbeddedForms
		/// <summary>
		/// Takes every embedded DockForm out of its host and hides it. If the main form is itself
		/// embedded, it hides that too.
		/// </summary>
		public void HideEmbeddedForms()
		{
			foreach(LORREVEXForm form in LORREVEXForms)
			{
				DockForm dockForm = form as DockForm;
				if(dockForm != null)
				{
					if(dockForm.IsEmbedded)
					{
						// The form is hidden before it is reparented and its border restored, so
						// the reparenting step is not shown on screen.
						dockForm.Hide();

						// Reparents to the desktop window, restores the border style saved in
						// OldFormBorderStyle and clears both embed flags, so the form can later be
						// shown as a normal window.
						dockForm.ParentWindow = GetDesktopWindow();
						dockForm.FormBorderStyle = dockForm.OldFormBorderStyle;
						dockForm.IsEmbedded = false;
						dockForm.IsDockFull = false;
					}	
				}
			}

			if(IsEmbedded)
			{
				visible = false;
				this.Hide();
				// Calls ShowToolmonitorEmbedded with a zero handle, zero bounds and both flags
				// false. The load methods below make the same call before they rebuild the layout.
				ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false);
	
			}
		}
		#endregion

		#region HideMainMenu
		/// <summary>
		/// With the menu gone, MainFormPanel fills the client area. Only when updateOptions is true
		/// is the choice written to Options, and so into the next saved preset.
		/// </summary>
		public void HideMainMenu(bool updateOptions)
		{
			SetMainMenuVisible(false);
			MainFormPanel.Dock = DockStyle.Fill;

			if (updateOptions)
				Options.MainFormLayout.ShowMainMenu = false;

			showMainMenuToolStripMenuItem.Checked = false;
			// Runs after the menu strip and the panel dock have changed, so the dock panel size is
			// recomputed for the new layout.
			AdjustDockPanelSize();

		}

		/// <summary>
		/// Visible and Enabled are set together, so a hidden menu also stops responding.
		/// </summary>
		private void SetMainMenuVisible(bool mainMenuVisible)
		{
			mainMenuStrip.Visible = mainMenuVisible;
			mainMenuStrip.Enabled = mainMenuVisible;
		}
		#endregion

		#region HideWindow
		/// <summary>
		/// "*" hides every form in LORREVEXForms, DockForms and other forms alike. Any other title
		/// hides only the DockForms whose persist string or window text equals it. Every match is
		/// hidden, not just the first one, and nothing happens when no form matches.
		/// </summary>
		public void HideWindow(string title)
		{
			if(title == "*")
			{
				foreach(LORREVEXForm form in LORREVEXForms)
				{
					DockForm dockForm = form as DockForm;
					if(dockForm != null)
					{
						dockForm.Hide();
					}
					else
					{
						form.Hide();
					}
				}
			}
			else
			{
				foreach(LORREVEXForm form in LORREVEXForms)
				{
					DockForm dockForm = form as DockForm;
					if(dockForm != null)
					{
						if(dockForm.GetPersistString() == title || form.Text == title)
						{
							dockForm.Hide();
						}
					}	
				}
			}
		}
		#endregion

		#region ImportAllScriptsFromXml
		/// <summary>
		/// Replaces the script engine options with those read from an XML file, but keeps the
		/// current user screens and their count. It then reloads the whole state as the current
		/// preset.
		/// </summary>
		public void ImportAllScriptsFromXml(string fileName)
		{
			// The current UI state and layout are copied into Options first, so the reload at the
			// end does not lose changes the user has not saved.
			UpdateOptions(true);
			FillLayoutOptions();

			StreamReader streamReader = new StreamReader(fileName);
			string content = streamReader.ReadToEnd();
			streamReader.Close();

			const string separator = "<ScriptEngineOptions>";
			const string separatorEnd = "</ScriptEngineOptions>";

			// Finds the first opening tag and the first closing tag. Both must exist, in that
			// order, or the else branch runs.
			int i1 = content.IndexOf(separator);
			int i2 = content.IndexOf(separatorEnd);

			if(i1 >= 0 && i2 > i1)
			{
				List<UserScreenOptions> userScreenOptions = Options.ScriptEngineOptions.UserScreenOptions;
				int numberUserScreens = Options.ScriptEngineOptions.NumberUserScreens;		
				
				// The substring takes in both tags. Example: content
				// "<A><ScriptEngineOptions>x</ScriptEngineOptions></A>" gives i1 = 3 and i2 = 25,
				// so the length is 25 - 3 + 22 = 44, from the opening "<" to the closing ">".
				string s = content.Substring(i1, i2 - i1 + separatorEnd.Length);							
				// The extracted element is wrapped in a ScriptEngineOptionsHelper root, so it can
				// be deserialized as the ScriptEngineOptions property of that helper type.
				string bytes = "<ScriptEngineOptionsHelper>" + s + "</ScriptEngineOptionsHelper>";
				ScriptEngineOptionsHelper scriptEngineOptionsHelper = (ScriptEngineOptionsHelper)OptionsBase.LoadFromString(bytes, typeof(ScriptEngineOptionsHelper));
				Options.ScriptEngineOptions = scriptEngineOptionsHelper.ScriptEngineOptions;
				// The user screens read before the import are put back, so this import leaves
				// screens unchanged.
				Options.ScriptEngineOptions.UserScreenOptions = userScreenOptions;
				Options.ScriptEngineOptions.NumberUserScreens = numberUserScreens;
			}
			else
			{
				// No complete ScriptEngineOptions block was found. Scripts are reset to a new
				// ScriptEngineOptions that keeps only the user screens and their count.
				Options.ScriptEngineOptions = new ScriptEngineOptions()
					{
						UserScreenOptions = Options.ScriptEngineOptions.UserScreenOptions,
						NumberUserScreens = Options.ScriptEngineOptions.NumberUserScreens
					};
			}

			// Options is round-tripped through XML and loaded as a preset under the current name,
			// so forms are rebuilt from the new options.
			string optionsXml = Options.SaveToString();
			LoadPresetFromString(optionsXml, this.CurrentPreset);
			// This overwrites whatever AdjustLastLoadedOptions set during the reload, so the
			// imported state becomes the last loaded options.
			lastLoadedOptions = optionsXml;
		}
		#endregion

		#region ImportAllUserScreensFromXml
		/// <summary>
		/// Appends the user screens from an XML file to the current ones and adds their count,
		/// leaving everything else as it was. If no complete block is found, nothing is merged, but
		/// the preset is still reloaded.
		/// </summary>
		public void ImportAllUserScreensFromXml(string fileName)
		{
			UpdateOptions(true);
			FillLayoutOptions();

			StreamReader streamReader = new StreamReader(fileName);
			string content = streamReader.ReadToEnd();
			streamReader.Close();

			const string separator = "<ScriptEngineOptions>";
			const string separatorEnd = "</ScriptEngineOptions>";

			int i1 = content.IndexOf(separator);
			int i2 = content.IndexOf(separatorEnd);

			if(i1 >= 0 && i2 > i1)
			{				
				string s = content.Substring(i1, i2 - i1 + separatorEnd.Length);							
				string bytes = "<ScriptEngineOptionsHelper>" + s + "</ScriptEngineOptionsHelper>";
				ScriptEngineOptionsHelper scriptEngineOptionsHelper = (ScriptEngineOptionsHelper)OptionsBase.LoadFromString(bytes, typeof(ScriptEngineOptionsHelper));
				// Example: with 3 screens now and 2 in the file, NumberUserScreens becomes 5 and
				// both imported entries go at the end of the list.
				Options.ScriptEngineOptions.NumberUserScreens += scriptEngineOptionsHelper.ScriptEngineOptions.NumberUserScreens;
				Options.ScriptEngineOptions.UserScreenOptions.AddRange(scriptEngineOptionsHelper.ScriptEngineOptions.UserScreenOptions);
			}

			string optionsXml = Options.SaveToString();
			LoadPresetFromString(optionsXml, this.CurrentPreset);
			lastLoadedOptions = optionsXml;
		}
		#endregion

		#region IsInterfaceDisabled
		/// <summary>
		/// The interface counts as disabled exactly when an exception was recorded during startup.
		/// </summary>
		public bool IsInterfaceDisabled()
		{
			return startupException != null;
		}
		#endregion

		#region LoadDefaultOptionsPreset
		/// <summary>
		/// Uses the default preset file if it exists and the first built-in preset otherwise.
		/// Passing false keeps currentPreset unchanged.
		/// </summary>
		public void LoadDefaultOptionsPreset()
		{
			string defaultFilename = GetDefaultFileName();

			if(File.Exists(defaultFilename))
			{
				LoadPresetFromFile(defaultFilename, false);
			}
			else
			{
				LoadDefaultRessourcePreset();
			}
		}
		#endregion

		#region LoadDefaultRessourcePreset
		public void LoadDefaultRessourcePreset()
		{
			// With no built-in presets an empty string is passed, so LoadPresetFromString skips
			// parsing and builds forms from cleared options. The preset name is set empty too.
			LoadPresetFromString(Program.Presets.Count > 0 ? Program.Presets[0].Content : string.Empty, string.Empty);
		}
		#endregion

		#region LoadDockContentFromFile
		/// <summary>
		/// Applies only the dock layout, window bounds, window state and menu visibility from a
		/// preset file. The rest of the current Options is left alone.
		/// </summary>
		public void LoadDockContentFromFile(string loadOptionsFileName)
		{
			try
			{
				// A missing relative path is retried under Program.DataPath, e.g. "layout.xml"
				// becomes DataPath + "\layout.xml". A missing rooted path fails at once.
				if (!File.Exists(loadOptionsFileName))
				{
					if (!Path.IsPathRooted(loadOptionsFileName))
					{
						loadOptionsFileName = Program.DataPath + "\\" + loadOptionsFileName;
						if (!File.Exists(loadOptionsFileName))
						{
							throw new Exception("File not found: " + loadOptionsFileName);
						}
					}
					else
					{
						throw new Exception("File not found: " + loadOptionsFileName);
					}
				}

				ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false);

				// The panel stays hidden while the layout is rebuilt. The outer finally makes it
				// visible again even when loading throws.
				dockPanel.Visible = false;

				foreach (LORREVEXForm form in LORREVEXForms)
				{
					DockForm dockForm = form as DockForm;
					if (dockForm != null)
					{
						dockForm.Hide();
						// Every DockForm is hidden and detached from the panel, so LoadDockContent
						// starts from an empty panel.
						dockForm.DockPanel = null;
					}

				}


				OptionsData optionData = (OptionsData)OptionsBase.LoadFromEncryptetFile(loadOptionsFileName, Program.OptionsType);
				MainFormLayout mainFormLayout = optionData.MainFormLayout;
				LoadDockContent(mainFormLayout.DockContent);

				// AdjustBounds runs on the loaded layout before its location and size are copied
				// onto the window.
				AdjustBounds(mainFormLayout);

				this.Location = new Point(mainFormLayout.Location.X, mainFormLayout.Location.Y);
				this.Size = new Size(mainFormLayout.Size.Width, mainFormLayout.Size.Height);

				// A minimized window stays minimized. Only a window that is not minimized takes
				// the stored state.
				if (this.WindowState != FormWindowState.Minimized)
				{
					this.WindowState = mainFormLayout.WindowState;
				}

				SetMainMenuVisible(mainFormLayout.ShowMainMenu);
				showMainMenuToolStripMenuItem.Checked = mainFormLayout.ShowMainMenu;
				AdjustDockPanelSize();
			}
			finally
			{
				dockPanel.Visible = true;
			}
		}
		#endregion

        #region LoadDockContentFromString
        /// <summary>
        /// Same as the file variant, but takes the dock layout string directly and does not touch
        /// bounds, window state or menu.
        /// </summary>
        public void LoadDockContentFromString(string dockContent)
		{
			try
			{
				ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false);

				dockPanel.Visible = false;

				foreach(LORREVEXForm form in LORREVEXForms)
				{
					DockForm dockForm = form as DockForm;
					if(dockForm != null)
					{
						dockForm.Hide();
						dockForm.DockPanel = null;
					}

				}

				LoadDockContent(dockContent);

				AdjustDockPanelSize();
			}
			finally
			{
				dockPanel.Visible = true;
			}
		}

		/// <summary>
		/// Unlike LoadDockContentFromString, this neither calls ShowToolmonitorEmbedded nor hides
		/// dockPanel while the forms are detached and the layout reloaded.
		/// </summary>
		public void LoadDockContentFromStringEx(string dockContent)
		{	
			foreach(LORREVEXForm form in LORREVEXForms)
			{
				DockForm dockForm = form as DockForm;
				if(dockForm != null)
				{
					dockForm.Hide();
					dockForm.DockPanel = null;
				}
			}

			LoadDockContent(dockContent);

			AdjustDockPanelSize();
		}
		#endregion

		#region LoadPresetFromFile
		/// <summary>
		/// Replaces all options with those from a preset file, then rebuilds every form. It
		/// resolves relative paths the same way LoadDockContentFromFile does.
		/// </summary>
		public void LoadPresetFromFile(string loadOptionsFileName, bool updateDefaultOptions)
		{
			try
			{
				if(!File.Exists(loadOptionsFileName))
				{
					if(!Path.IsPathRooted(loadOptionsFileName))
					{
						loadOptionsFileName = Program.DataPath + "\\" + loadOptionsFileName;
						if(!File.Exists(loadOptionsFileName))
						{
							throw new Exception("File not found: " + loadOptionsFileName);
						}
					}
					else
					{
						throw new Exception("File not found: " + loadOptionsFileName);
					}
				}

				dockPanel.Visible = false;
				// Forms are torn down and options cleared before the new file is read, so nothing
				// from the previous preset survives a successful load.
				DeinitializeForms();
				ClearOptions();
				try
				{
					Options = (OptionsData)OptionsBase.LoadFromEncryptetFile(loadOptionsFileName, Program.OptionsType);
					AdjustOptions();

					// Each external section is loaded from a sibling file, and only when
					// Program.ExternalSetupFilesSupport allows it. Otherwise the load throws, but
					// the inner finally still rebuilds the forms.
					if (Options.UseExternalScriptFile)
					{
						if (!Program.ExternalSetupFilesSupport)
							throw new Exception("External script file not allowed");

						// An empty ScriptEngineOptions is set before the external load, so if that
						// load throws, the forms are rebuilt with empty script options rather than
						// whatever the main file held.
						Options.ScriptEngineOptions = new ScriptEngineOptions();
						ScriptEngineOptions scriptEngineOptions = LoadScriptFromFile(loadOptionsFileName);
						Options.ScriptEngineOptions = scriptEngineOptions;
					}

					if (Options.UseExternalLogicDesignerFile)
					{
						if (!Program.ExternalSetupFilesSupport)
							throw new Exception("External logic designer file not allowed");

						// Same guard as for scripts: a failed external logic designer load leaves
						// fresh empty options in place.
						Options.LogicDesignerBaseOptions = new LogicDesignerBaseOptions();
						LogicDesignerBaseOptions logicDesignerBaseOptions = LoadLogicDesignerFromFile(loadOptionsFileName);
						Options.LogicDesignerBaseOptions = logicDesignerBaseOptions;
					}

					if (Options.UseExternalCustomFile)
					{
						if (!Program.ExternalSetupFilesSupport)
							throw new Exception("External custom specific setup file not allowed");

						LoadExternalCustomFile(Options, loadOptionsFileName);
					}

				}
				finally
				{
					if(updateDefaultOptions)
					{
						currentPreset = loadOptionsFileName;
					}
					InitializeForms(Options.MainFormLayout.DockContent);	
					UpdateFromOptions();
					AdjustStatusLabel();
					AdjustLocalMode();
					UpdateRemoteMode();					
				}
			}
			finally
			{
				dockPanel.Visible = true;	
			}

			// Placed after both finally blocks, so it runs only when the whole load succeeded.
			AdjustLastLoadedOptions();
		}

		/// <summary>
		/// Hook for loading a custom external setup file. It does nothing here and is called only
		/// when Options.UseExternalCustomFile is set and external files are allowed.
		/// </summary>
		protected virtual void LoadExternalCustomFile(OptionsData optionsData, string fileName)
		{
		}

		/// <summary>
		/// Builds the sibling path by inserting ".LogicDesigner" before the extension, e.g.
		/// "C:\p\a.xml" gives "C:\p\a.LogicDesigner.xml". It throws if that file is missing.
		/// </summary>
		private static LogicDesignerBaseOptions LoadLogicDesignerFromFile(string loadOptionsFileName)
		{
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(loadOptionsFileName);
			string directoryName = Path.GetDirectoryName(loadOptionsFileName);
			string extension = Path.GetExtension(loadOptionsFileName);

			string logicDesignerFileName = string.Format("{0}\\{1}.LogicDesigner{2}", directoryName, fileNameWithoutExtension, extension);
			if (!File.Exists(logicDesignerFileName))
			{
				throw new Exception("Logic designer file not found: " + logicDesignerFileName);
			}

			LogicDesignerOptionsData logicDesignerOptionsData = (LogicDesignerOptionsData)OptionsBase.LoadFromEncryptetFile(logicDesignerFileName, typeof(LogicDesignerOptionsData));
			LogicDesignerBaseOptions logicDesignerBaseOptions = logicDesignerOptionsData.LogicDesignerBaseOptions;
			return logicDesignerBaseOptions;
		}

		/// <summary>
		/// Same naming scheme with ".Script", e.g. "C:\p\a.xml" gives "C:\p\a.Script.xml". A
		/// missing file throws.
		/// </summary>
		private static ScriptEngineOptions LoadScriptFromFile(string loadOptionsFileName)
		{
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(loadOptionsFileName);
			string directoryName = Path.GetDirectoryName(loadOptionsFileName);
			string extension = Path.GetExtension(loadOptionsFileName);

			string scriptFileName = string.Format("{0}\\{1}.Script{2}", directoryName, fileNameWithoutExtension, extension);
			if (!File.Exists(scriptFileName))
			{
				throw new Exception("Script file not found: " + scriptFileName);
			}

			ScriptOptionsData scriptOptionsData = (ScriptOptionsData)OptionsBase.LoadFromEncryptetFile(scriptFileName, typeof(ScriptOptionsData));
			ScriptEngineOptions scriptEngineOptions = scriptOptionsData.ScriptEngineOptions;
			return scriptEngineOptions;
		}
		#endregion

		#region LoadPresetFromString
        /// <summary>
        /// Loads options from an XML string. An empty string skips parsing and leaves the options
        /// as ClearOptions and AdjustOptions made them. The steps follow LoadPresetFromFile, but
        /// without support for external files.
        /// </summary>
        public void LoadPresetFromString(string content, string preset)
		{
			try
			{
				ShowToolmonitorEmbedded(IntPtr.Zero, 0, 0, 0, 0, false, false);

				dockPanel.Visible = false;
				DeinitializeForms();
				ClearOptions();
				if(content != string.Empty)
				{
					LoadOptionsFromString(content);
				}
				AdjustOptions();
				// currentPreset is always replaced here, even by an empty name, unlike the file
				// variant, which does so only on request.
				currentPreset = preset;
				InitializeForms(Options.MainFormLayout.DockContent);
				UpdateFromOptions();
				AdjustStatusLabel();
				AdjustLocalMode();
				UpdateRemoteMode();
			}
			finally
			{
				dockPanel.Visible = true;
			}

			AdjustLastLoadedOptions();
		}
		#endregion

		#region LockProjectChangesAndExit/Lock Delete Unlock
		/// <summary>
		/// Sets the lock flag first, so UpdateMenuMode already sees it when it rebuilds the menus.
		/// </summary>
		public void LockProjectChangesAndExit()
		{
			lockProjectChangesAndExit = true;
			UpdateMenuMode();
		}
		#endregion

		#region MainForm Logger
		public void LogException(Exception e)
		{
			// Both entries go through InvokeIfRequired and are logged under this form's type name:
			// first the exception, then its stack trace.
			InvokeIfRequired(new VoidDelegate(() => 
			{
				Logger.Log(GetType().ToString(), LogLevel.Error, e);
				Logger.Log(GetType().ToString(), LogLevel.ErrorTrace, LORREVEX.Framework.Logger.Logger.GetExceptionStackTrace(e, -1));
			}));
		}

        public void LogException(string message)
		{
			InvokeIfRequired(new VoidDelegate(() => Logger.Log(GetType().ToString(), LogLevel.Error, message)));
		}
		#endregion

		#region OnCreate...
		public virtual void OnCreateScript() {}
		#endregion

		#region OnScriptEngineDebug
		public virtual void OnScriptEngineDebug(string text, Color color)
		{
		}
		#endregion

		#region RegisterDesignerUserControl
		/// <summary>
		/// A type is added only once, so registering it again has no effect.
		/// </summary>
		public void RegisterDesignerUserControl(Type type)
		{
			if(!DesignerUserControls.Contains(type))
			{
				DesignerUserControls.Add(type);
			}
		}
		#endregion

		#region RegisterUserData
		/// <summary>
		/// Gives the DataSet to the first ReportView whose CardParameter's CardName or DefaultName
		/// equals the name. Later matches get nothing. Throws when no view matches, including when
		/// every view's CardParameter is null.
		/// </summary>
		public void RegisterUserData(string name, DataSet dataSet)
		{
			foreach(LORREVEXForm form in LORREVEXForms)
			{
				ReportView reportView = form as ReportView;
				if(reportView != null)
				{
					if(reportView.CardParameter != null)
					{
						if(reportView.CardParameter.CardName == name || reportView.CardParameter.DefaultName == name)
						{
							reportView.RegisterUserData(dataSet);
							return;
						}
					}
				}
			}
			throw new Exception(string.Format("Can't register user data for \"{0}\"", name));
		}

		/// <summary>
		/// IEnumerable variant with the same matching: only the first match receives the data, and
		/// no match throws.
		/// </summary>
		public void RegisterUserData(string name, System.Collections.IEnumerable enumerable)
		{
			foreach(LORREVEXForm form in LORREVEXForms)
			{
				ReportView reportView = form as ReportView;
				if(reportView != null)
				{
					if(reportView.CardParameter != null)
					{
						if(reportView.CardParameter.CardName == name || reportView.CardParameter.DefaultName == name)
						{
							reportView.RegisterUserData(enumerable);
							return;
						}
					}
				}
			}
			throw new Exception(string.Format("Can't register user data for \"{0}\"", name));
		}
		#endregion

		#region ReInit
		/// <summary>
		/// Collects the current setup and reloads it as the current preset, so every form is
		/// rebuilt.
		/// </summary>
		public virtual void ReInit()
		{
			string oldOptionData = lastLoadedOptions;

			GetSetup();
			string optionsXml = Options.SaveToString();
			LoadPresetFromString(optionsXml, this.CurrentPreset);

			// lastLoadedOptions is put back to its value from before the reload, so a reinit does
			// not count as loading new options.
			lastLoadedOptions = oldOptionData;
		}
		#endregion

		#region ReleaseEventQueue
		public void ReleaseEventQueue(string remoteId)
		{
			// The id is trimmed before removal, so an id with leading or trailing spaces still
			// removes the entry.
			remoteId = remoteId.Trim();
			testManagerEventQueue.Remove(remoteId);
		}
		#endregion

		#region ResizeEmbeddedForms
		/// <summary>
		/// Only an embedded main form is resized, and only when the size really changes, so an
		/// unchanged size does not set Size again.
		/// </summary>
		public void ResizeEmbeddedForms(int width, int height)
		{
			if(IsEmbedded)
			{
				Size newSize = new Size(width, height);
				if(Size != newSize)
				{
					Size = newSize;
				}
			}
		}

		/// <summary>
		/// Resizes only child DockForms that are both embedded and full-docked. All others keep
		/// their size.
		/// </summary>
		public void ResizeEmbeddedFormsEx(int width, int height)
		{
			foreach(LORREVEXForm form in LORREVEXForms)
			{
				DockForm dockForm = form as DockForm;
				if(dockForm != null)
				{
					if(dockForm.IsEmbedded)
					{
						if(dockForm.IsDockFull)
						{
							Size newSize = new Size(width, height);
							if(dockForm.Size != newSize)
							{
								dockForm.Size = newSize;
							}
						}
					}
				}
			}
		}
		#endregion

		#region RunScriptFromMainForm
		/// <summary>
		/// An auto-save attempt is started before the script runs.
		/// </summary>
		public void RunScriptFromMainForm()
		{
			TryStartAutoSave();
			ScriptEngine.RunScriptFromMainMenu();
		}	

		#endregion

		#region Safe Invoke
		/// <summary>
		/// Runs the delegate through InvokeIfRequired and unboxes the result. A null or non-bool
		/// result throws inside the try, so it is handled like any other failure. Levels below Low
		/// log the failure, levels below Medium rethrow it, and any other level returns false.
		/// </summary>
		public bool SafeBoolInvoke(Delegate method, object[] args)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (bool)InvokeIfRequired(method, args);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeBoolInvoke, method name =" + method?.Method?.Name + ", args = " + StringTools.Join(",", args), e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return false;
			}
		}

		/// <summary>
		/// Same handling as the overload with arguments; the log message has only the method name.
		/// </summary>
		public bool SafeBoolInvoke(Delegate method)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (bool)InvokeIfRequired(method);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeBoolInvoke, method name =" + method?.Method?.Name, e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return false;
			}
		}
		
		/// <summary>
		/// Fallback is an empty byte array, not null, so callers can read Length without a null
		/// check.
		/// </summary>
		public byte[] SafeByteArrayInvoke(Delegate method, object[] args)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (byte[])InvokeIfRequired(method, args);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeByteArrayInvoke, method name =" + method?.Method?.Name + ", args = " + StringTools.Join(",", args), e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return new byte[0];
			}
		}
		/// <summary>
		/// Without arguments; an empty array is still the fallback.
		/// </summary>
		public byte[] SafeByteArrayInvoke(Delegate method)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (byte[])InvokeIfRequired(method);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeByteArrayInvoke, method name =" + method?.Method?.Name, e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return new byte[0];
			}
		}

		/// <summary>
		/// Fallback is 0, which can't be told apart from a real zero byte.
		/// </summary>
		public byte SafeByteInvoke(Delegate method, object[] args)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (byte)InvokeIfRequired(method, args);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeByteInvoke, method name =" + method?.Method?.Name, e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return 0;
			}
		}

		/// <summary>
		/// Same as above without arguments; a null result fails the unboxing and returns 0 when the
		/// level allows it.
		/// </summary>
		public byte SafeByteInvoke(Delegate method)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (byte)InvokeIfRequired(method);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeByteInvoke, method name =" + method?.Method?.Name, e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return 0;
			}
		}
		
		/// <summary>
		/// Fallback is an empty double array.
		/// </summary>
		public double[] SafeDoubleArrayInvoke(Delegate method, object[] args)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (double[])InvokeIfRequired(method, args);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeDoubleArrayInvoke, method name =" + method?.Method?.Name + ", args = " + StringTools.Join(",", args), e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return new double[0];
			}
		}
	
		/// <summary>
		/// Without arguments; an empty array is the fallback.
		/// </summary>
		public double[] SafeDoubleArrayInvoke(Delegate method)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (double[])InvokeIfRequired(method);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeDoubleArrayInvoke, method name =" + method?.Method?.Name, e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return new double[0];
			}
		}

		/// <summary>
		/// Fallback is an outer array of length zero.
		/// </summary>
		public double[][] SafeDoubleArrayOfArraysInvoke(Delegate method)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (double[][])InvokeIfRequired(method);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeDoubleArrayOfArraysInvoke, method name =" + method?.Method?.Name, e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return new double[0][];
			}
		}

		/// <summary>
		/// On a handled failure this returns -999999999.0, so callers must compare against that
		/// value to detect it.
		/// </summary>
		public double SafeDoubleInvoke(Delegate method, object[] args)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (double)InvokeIfRequired(method, args);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeDoubleInvoke, method name =" + method?.Method?.Name + ", args = " + StringTools.Join(",", args), e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return -999999999.0;
			}
		}

		/// <summary>
		/// Same fallback of -999999999.0 for the overload without arguments.
		/// </summary>
		public double SafeDoubleInvoke(Delegate method)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
                return(double)InvokeIfRequired(method);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeDoubleInvoke, method name =" + method?.Method?.Name, e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return -999999999.0;
			}
		}

		/// <summary>
		/// Fallback is an empty int array.
		/// </summary>
		public int[] SafeIntArrayInvoke(Delegate method)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (int[])InvokeIfRequired(method);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeIntArrayInvoke, method name =" + method?.Method?.Name, e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return new int[0];
			}
		}
		
		/// <summary>
		/// Returns -999999999 on a handled failure, matching the double overloads.
		/// </summary>
		public int SafeIntInvoke(Delegate method)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (int)InvokeIfRequired(method);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeIntInvoke, method name =" + method?.Method?.Name, e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return -999999999;
			}
		}

		/// <summary>
		/// A delegate that returns null passes the string[] cast unchanged, so null can come back
		/// without any failure.
		/// </summary>
		public string[] SafeStringArrayInvoke(Delegate method, object[] args)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (string[])InvokeIfRequired(method, args);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeStringArrayInvoke, method name =" + method?.Method?.Name + ", args = " + StringTools.Join(",", args), e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return new string[0];
			}
		}

		/// <summary>
		/// Fallback is an empty string array. A null result is returned as it is.
		/// </summary>
		public string[] SafeStringArrayInvoke(Delegate method)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (string[])InvokeIfRequired(method);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeStringArrayInvoke, method name =" + method?.Method?.Name, e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return new string[0];
			}
		}

		/// <summary>
		/// Fallback is string.Empty. A null delegate result is returned as null.
		/// </summary>
		public string SafeStringInvoke(Delegate method, object[] args)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (string)InvokeIfRequired(method, args);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeStringInvoke, method name =" + method?.Method?.Name + ", args = " + StringTools.Join(",", args), e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return string.Empty;
			}
		}

		/// <summary>
		/// Same as above without arguments.
		/// </summary>
		public string SafeStringInvoke(Delegate method)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (string)InvokeIfRequired(method);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeStringInvoke, method name =" + method?.Method?.Name, e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return string.Empty;
			}
		}

		/// <summary>
		/// Fallback is a new, empty DataTable instance on each failure.
		/// </summary>
		public DataTable SafeDataTableInvoke(Delegate method)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (DataTable)InvokeIfRequired(method);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeDataTableInvoke, method name =" + method?.Method?.Name, e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return new DataTable();
			}
		}

		/// <summary>
		/// Fallback is 0. A result of any type other than a boxed uint throws on unboxing and is
		/// handled as a failure.
		/// </summary>
		public uint SafeUintInvoke(Delegate method, object[] args)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (uint)InvokeIfRequired(method, args);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeUintInvoke, method name =" + method?.Method?.Name + ", args = " + StringTools.Join(",", args), e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return 0;
			}
		}

		/// <summary>
		/// Same as above without arguments.
		/// </summary>
		public uint SafeUintInvoke(Delegate method)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				return (uint)InvokeIfRequired(method);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeUintInvoke, method name =" + method?.Method?.Name, e));
				}
				if(SafeInvoke < InvokeLevel.Medium) throw;
				return 0;
			}
		}

		/// <summary>
		/// The result is thrown away; only the failure handling matters here.
		/// </summary>
		public void SafeVoidInvoke(Delegate method, object[] args)
		{
			CheckInterface();
			CheckInvokeMode();
			try
			{
				InvokeIfRequired(method, args);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeVoidInvoke, method name =" + method?.Method?.Name + ", args = " + StringTools.Join(",", args), e));
				}
				// As in the other overloads, this rethrows when SafeInvoke is below Medium.
				if(SafeInvoke < InvokeLevel.Medium) throw;
			}
		}

		/// <summary>
		/// Uses the unchanged SafeInvoke level and runs CheckInterface.
		/// </summary>
		public void SafeVoidInvoke(Delegate method)
		{
			SafeVoidInvoke(method, false);
		}

		/// <summary>
		/// With invokeLevelHighAsMedium set, the level High is lowered to Medium and CheckInterface
		/// is skipped. Without it, the level is used as it is and the interface is checked.
		/// </summary>
		public void SafeVoidInvoke(Delegate method, bool invokeLevelHighAsMedium)
		{
			InvokeLevel invokeLevel = SafeInvoke;
			if(invokeLevelHighAsMedium)
			{
				if(invokeLevel == InvokeLevel.High)
				{
					invokeLevel = InvokeLevel.Medium;
				}
			}
			else
			{
				CheckInterface();
			}
			SafeVoidInvoke(method, invokeLevel);
		}

		/// <summary>
		/// Logging still depends on the SafeInvoke property, but whether to rethrow depends on the
		/// invokeLevel passed in, which may differ from SafeInvoke when the caller lowered it.
		/// </summary>
		public void SafeVoidInvoke(Delegate method, InvokeLevel invokeLevel)
		{
			CheckInvokeMode(invokeLevel);
			try
			{
				InvokeIfRequired(method);
			}
			catch(Exception e)
			{
				if(SafeInvoke < InvokeLevel.Low)
				{
                    LogException(new Exception("An error occurred while SafeVoidInvoke, method name =" + method?.Method?.Name, e));
				}
				if(invokeLevel < InvokeLevel.Medium) throw;
			}
		}
		#endregion

		#region SaveCurrentPreset
		public void SaveCurrentPreset()
		{
			// Falls back to the default file name when no preset is current. The save is
			// unconditional and does not change currentPreset.
			SavePreset(!string.IsNullOrEmpty(CurrentPreset) ? CurrentPreset : GetDefaultFileName(), false);
		}
		#endregion

		#region SavePreset
		public void SavePreset(string fileName, bool adjustCurrentPreset)
		{
			SavePreset(fileName, adjustCurrentPreset, false);
		}

		/// <summary>
		/// Writes the preset to fileName, and external sections to sibling files. An embedded tool
		/// never saves, so every step is skipped there. saveOnlyIfChanged applies only to the main
		/// file.
		/// </summary>
		public void SavePreset(string fileName, bool adjustCurrentPreset, bool saveOnlyIfChanged)
		{
			if(!Program.IsEmbeddedTool)
			{	
				UpdateOptions(true);
				FillLayoutOptions();	
                
				// ScriptEngine gets its save hook before any external sections are detached.
				if (ScriptEngine != null)
				{
					ScriptEngine.OnPresetSave();
				}
				ScriptEngineOptions scriptEngineOptions;
				bool unsetScriptEngineOptions;
				if (Options.UseExternalScriptFile && Program.ExternalSetupFilesSupport)
				{					
					scriptEngineOptions = Options.ScriptEngineOptions;
					// An external section is set to null in Options, so the main file does not
					// contain it. The local copy is written to its sibling file later.
					Options.ScriptEngineOptions = null;
					unsetScriptEngineOptions = true;
				}
				else
				{
					unsetScriptEngineOptions = false;
					scriptEngineOptions = null;
				}

				LogicDesignerBaseOptions logicDesignerBaseOptions;
				bool unsetLogicDesignerBaseOptions;
				if (Options.UseExternalLogicDesignerFile && Program.ExternalSetupFilesSupport)
				{
					logicDesignerBaseOptions = Options.LogicDesignerBaseOptions;
					Options.LogicDesignerBaseOptions = null;
					unsetLogicDesignerBaseOptions = true;
				}
				else
				{
					unsetLogicDesignerBaseOptions = false;
					logicDesignerBaseOptions = null;
				}

				Exception exception = null;
				if (Options.UseExternalCustomFile && Program.ExternalSetupFilesSupport)
				{
					try
					{
						// An error from the custom file is held until the main file is written and
						// the detached sections are put back. Only then is it thrown, wrapped.
						SaveExternalCustomFile(Options, fileName);
					}
					catch (Exception ex)
					{
						exception = ex;
					}
				}				

				try
				{
					if(Options.GeneralOptions.EncryptSetup)
					{
						Options.SaveToFileEncrypted(fileName, saveOnlyIfChanged);
					}
					else
					{
						Options.SaveToFile(fileName, saveOnlyIfChanged);
					}
				}
				finally
				{					
					if(unsetScriptEngineOptions)
					{
						Options.ScriptEngineOptions = scriptEngineOptions;						
					}
					if (unsetLogicDesignerBaseOptions)
					{
						Options.LogicDesignerBaseOptions = logicDesignerBaseOptions;
					}
					RestoreExternalOptions(Options);
				}
				if(exception != null)
				{
					throw new Exception("Can't save external setup file", exception);
				}
				// The sibling files are written only after the main file succeeded, and only for
				// sections that were detached and not null. The EncryptSetup setting of the main
				// file applies to them as well.
				if(scriptEngineOptions != null)
				{
					ScriptOptionsData scriptOptionsData = new ScriptOptionsData{ ScriptEngineOptions = scriptEngineOptions };

					string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
					string directoryName = Path.GetDirectoryName(fileName);
					string extension = Path.GetExtension(fileName);

					string scriptFileName = string.Format("{0}\\{1}.Script{2}", directoryName, fileNameWithoutExtension, extension);
					if(Options.GeneralOptions.EncryptSetup)
					{
						scriptOptionsData.SaveToFileEncrypted(scriptFileName);
					}
					else
					{
						scriptOptionsData.SaveToFile(scriptFileName);
					}
				}
				if(logicDesignerBaseOptions != null)
				{
					LogicDesignerOptionsData logicDesignerOptionsData = new LogicDesignerOptionsData { LogicDesignerBaseOptions = logicDesignerBaseOptions };

					string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
					string directoryName = Path.GetDirectoryName(fileName);
					string extension = Path.GetExtension(fileName);

					string logicDesignerFileName = string.Format("{0}\\{1}.LogicDesigner{2}", directoryName, fileNameWithoutExtension, extension);
					if (Options.GeneralOptions.EncryptSetup)
					{
						logicDesignerOptionsData.SaveToFileEncrypted(logicDesignerFileName);
					}
					else
					{
						logicDesignerOptionsData.SaveToFile(logicDesignerFileName);
					}
				}
				// Only on request does the saved file become the current preset and the window
				// title get updated.
				if(adjustCurrentPreset)
				{
					currentPreset = fileName;
					UpdateTitle(string.Empty);
				}
			}
		}

		/// <summary>
		/// Hook called after every non-embedded save, once detached sections are back. It does
		/// nothing here.
		/// </summary>
		public virtual void RestoreExternalOptions(OptionsData optionsData)
		{
		}
		#endregion

		#region SaveExternalCustomFile
		/// <summary>
		/// Hook for writing a custom external file. It does nothing here and is called before the
		/// main file is written.
		/// </summary>
		protected virtual void SaveExternalCustomFile(OptionsData optionsData, string fileName)
		{
		}
		#endregion

		#region SetGlobalVariable
		/// <summary>
		/// Each overload passes the name and value to globalVariableList, one per supported value
		/// type: double, string, double[] and string[].
		/// </summary>
		public void SetGlobalVariable(string name, double value)
		{
			globalVariableList.SetGlobalVariable(name, value);
		}

		public void SetGlobalVariable(string name, string value)
		{
			globalVariableList.SetGlobalVariable(name, value);
		}

		public void SetGlobalVariable(string name, double[] value)
		{
			globalVariableList.SetGlobalVariable(name, value);
		}

		public void SetGlobalVariable(string name, string[] value)
		{
			globalVariableList.SetGlobalVariable(name, value);
		}
		#endregion
	}
}
