/*
 * Builds the tabs and controls that a designer toolbox offers. They come either from fixed lists
 * of control types gathered in the constructor or from an XML file named by the toolbox. The
 * constructor fills one type array per tab and sorts most of them by short type name. Optional
 * types are added only when program flags allow them and their helper calls do not throw.
 * PopulateToolboxInfo is the entry point: with no file path it turns those arrays into tabs in a
 * fixed order and drops empty ones. Otherwise it reads the XML and resolves each listed type by
 * full name across the assemblies already loaded in the application domain.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

using LORREVEX.Framework;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.LabView;
using LORREVEX.Framework.Visualization;

namespace LORREVEX.Framework.Designer
{
    /// <summary>
    /// Returns FastReportView from a method of its own, so the constructor can call it inside a try
    /// block and leave the type out if the call throws.
    /// </summary>
    public class ToolboxXmlManagerFastReportViewHelper
    {
        public Type GetControlType()
        {
            return typeof(FastReportView);
        }
    }
    
    /// <summary>
    /// Returns VIPanel for the LabView tab; the constructor calls it only when LabView support is
    /// on, and inside a try block.
    /// </summary>
    public class ToolboxXmlManagerLabViewHelper
    {
        public Type GetControlType()
        {
            return typeof(VIPanel);
        }
    }

    /// <summary>
    /// Returns MediaPlayer; the constructor appends it to the Windows Forms list inside a try
    /// block.
    /// </summary>
    public class ToolboxXmlManagerWindowsMediaPlayerHelper
    {
        public Type GetControlType()
        {
            return typeof(MediaPlayer);
        }
    }

    /// <summary>
    /// Returns the AxAcroPDF wrapper type for the ActiveX tab, requested inside a try block like
    /// the other helpers.
    /// </summary>
    public class ToolboxXmlManagerAdobeHelper
    {
        public Type GetControlType()
        {
            return typeof(AxAcroPDFLib.AxAcroPDF);
        }
    }

    public class ToolboxXmlManager
    {
        /// <summary>
        /// Orders types by their short Name using string.CompareTo, which compares by the current
        /// culture. Namespaces play no part, and a null type throws.
        /// </summary>
        public class SortTypeOnName : IComparer<Type>
        {
            public int Compare(Type x, Type y)
            {
                return x.Name.CompareTo(y.Name);
            }
        }

        private static class Strings
        {
            public const string Name = "Name";
            public const string ToolboxItemCollection = "ToolboxItemCollection";
            public const string Type = "Type";

            public const string WindowsForms = "Windows Forms";
            public const string LORREVEXControls = "LORREVEX Controls";
            public const string Frames = "Frames";
            public const string FastReport = "FastReport";
            public const string LabView = "LabView";
            public const string User = "User Controls";
            public const string ActiveX = "ActiveX";
        }

        /// <summary>
        /// Supplies FilePath, which decides in PopulateToolboxInfo whether tabs come from the fixed
        /// arrays or from XML.
        /// </summary>
        private readonly Toolbox toolbox;
        /// <summary>
        /// One array per default tab, picked by tab name in PopulateToolboxItems(ToolboxTab).
        /// labViewControlsToolTypes and userControlsToolTypes can stay null, which yields an empty
        /// tab.
        /// </summary>
        private readonly Type[] windowsFormsToolTypes;
        private readonly Type[] lorrevexControlsToolTypes;
        private readonly Type[] fastReportControlsToolTypes;
        private readonly Type[] labViewControlsToolTypes;
        private readonly Type[] frameControlsToolTypes;
        private readonly Type[] userControlsToolTypes;
        private readonly Type[] activeXControlsToolTypes;

        /// <summary>
        /// Fills every per-tab array before storing toolbox. program may be null, in which case the
        /// LabView and CurveAnalysis types are left out; userTypes is stored as given and may be
        /// null.
        /// </summary>
        public ToolboxXmlManager(Toolbox toolbox, Type[] userTypes, Program program)
        {
            var typeList = new List<Type>();
            // Toolbox Frame-Controls

            // 2D-Windows-Forms-Controls for frames
            typeList.AddRange(new[]{
                        typeof(Cross),
                        typeof(Line),
                        typeof(InverseLine),
                        typeof(Rectangle),
                        typeof(RoundedRectangle),
                        typeof(Ellipse),
                        typeof(Arc),
                        typeof(Pie),
                    });

            // Sorting by short name fixes the display order; for these eight shapes the result
            // runs Arc, Cross, Ellipse, InverseLine, Line, Pie, Rectangle, RoundedRectangle.
            typeList.Sort(new SortTypeOnName());
            frameControlsToolTypes = typeList.ToArray();

            // Toolbox FastReport-Controls
            typeList = new List<Type>();
            try
            {
                // If the call throws, the exception is swallowed and the FastReport tab ends up
                // with no items, so PopulateToolboxTabs() leaves it out.
                typeList.Add(new ToolboxXmlManagerFastReportViewHelper().GetControlType());
            }
            catch
            {
            }
            typeList.Sort(new SortTypeOnName());
            fastReportControlsToolTypes = typeList.ToArray();

            // Toolbox LabView-Controls
            typeList = new List<Type>();
            // Without a program, or with LabViewSupport false, labViewControlsToolTypes stays
            // null. PopulateToolboxItems then assigns an empty collection and the LabView tab is
            // dropped.
            if (program != null)
            {
                if (program.LabViewSupport)
                {
                    try
                    {
                        typeList.Add(new ToolboxXmlManagerLabViewHelper().GetControlType());
                    }
                    catch
                    {
                    }
                    // Assigned only inside this branch; the list holds at most one entry, so it is
                    // not sorted.
                    labViewControlsToolTypes = typeList.ToArray();
                }
            }

            // Toolbox LORREVEX-Controls
            typeList = new List<Type>();
            typeList.AddRange(new[]{
                        typeof(AnalogDisplay),
                        typeof(AnalogInputControl),
                        typeof(AnalogOutputControl),
                        typeof(AnalogValueDisplay),
                        typeof(AutoSizeLed),
                        typeof(BitMaskControl),
                        typeof(Clock),
                        typeof(CIE1931Display),
                        typeof(DataDisplay),
                        typeof(DigitalIoControl),
                        typeof(DutDisplay),
                        typeof(DutDisplayPanel),
                        typeof(Led),
                        typeof(LORREVEXButton),
                        typeof(LORREVEXCheckBox),
                        typeof(LORREVEXCheckedListBox),
                        typeof(LORREVEXComboBox),
                        typeof(LORREVEXDataGrid),
                        typeof(MCDHScrollBar),
                        typeof(LORREVEXLabel),
                        typeof(LORREVEXListBox),
                        typeof(LORREVEXNumericUpDown),
                        typeof(LORREVEXPanel),
                        typeof(LORREVEXTablePanel),
                        typeof(LORREVEXRadioButton),
                        typeof(LORREVEXShortCircuitPanel),
                        typeof(LORREVEXTextBox),
                        typeof(LORREVEXTimer),
                        typeof(LORREVEXTrackBar),
                        typeof(MCDVScrollBar),
                        typeof(LORREVEXDockPanel),
                        typeof(LORREVEXButtonBar),
                        typeof(PolygonDisplay),
                        typeof(TicTacToe),
                        typeof(TicTacToeElement),
                        typeof(TraceView)
                    });
            // CurveAnalysis joins this tab only when a program is given and reports
            // CurveAnalysisSupport; the sort below places it among the others by name.
            if (program != null)
            {
                if (program.CurveAnalysisSupport)
                {
                    typeList.Add(typeof(CurveAnalysis));
                }
            }
            typeList.Sort(new SortTypeOnName());
            lorrevexControlsToolTypes = typeList.ToArray();

            // Toolbox Windows-Forms-Controls
            typeList = new List<Type>();
            typeList.AddRange(new[]{
                        typeof(Button),
                        typeof(CheckBox),
                        typeof(CheckedListBox),
                        typeof(ComboBox),
                        typeof(DateTimePicker),
                        typeof(DataGridView),
                        typeof(DomainUpDown),
                        typeof(GroupBox),
                        typeof(HScrollBar),
                        typeof(Label),
                        typeof(ListBox),
                        typeof(MaskedTextBox),
                        typeof(MonthCalendar),
                        typeof(NumericUpDown),
                        typeof(Panel),
                        typeof(PictureBox),
                        typeof(ProgressBar),
                        typeof(RadioButton),
                        typeof(RichTextBox),
                        typeof(SplitContainer),
                        typeof(Splitter),
                        typeof(StatusBar),
                        typeof(TabControl),
                        typeof(TableLayoutPanel),
                        typeof(TextBox),
                        typeof(TrackBar),
                        typeof(TreeView),
                        typeof(VScrollBar),
                        typeof(WebBrowser),
                    });
            try
            {
                // MediaPlayer joins the Windows Forms tab only when its helper call succeeds. A
                // failure is ignored, and the standard controls still appear.
                typeList.Add(new ToolboxXmlManagerWindowsMediaPlayerHelper().GetControlType());
            }
            catch
            {
            }
            typeList.Sort(new SortTypeOnName());
            windowsFormsToolTypes = typeList.ToArray();

            typeList = new List<Type>();
            // Toolbox ActiveX-Controls
            try
            {
                // A failure here leaves the ActiveX array empty, so that tab is omitted from the
                // default tabs.
                typeList.Add(new ToolboxXmlManagerAdobeHelper().GetControlType());
            }
            catch
            {
            }
            typeList.Sort(new SortTypeOnName());
            activeXControlsToolTypes = typeList.ToArray();

            // Kept as passed in, without sorting, so user controls appear in the caller's order.
            userControlsToolTypes = userTypes;

            this.toolbox = toolbox;
        }

        private Toolbox Toolbox
        {
            get { return toolbox; }
        }

        /// <summary>
        /// Returns null instead of throwing when anything in loading or parsing fails, and also
        /// when the XML yields no tabs. The default path can instead return an empty collection.
        /// </summary>
        public ToolboxTabCollection PopulateToolboxInfo()
        {
            try
            {
                // A null or empty FilePath means no saved layout, so the tabs are built from the
                // constructor's arrays.
                if (string.IsNullOrEmpty(Toolbox.FilePath) || Toolbox.FilePath == string.Empty)
                {
                    return PopulateToolboxTabs();
                }

                var xmlDocument = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the file are not
                // fetched during Load.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(Toolbox.FilePath);
                return PopulateToolboxTabs(xmlDocument);
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            return null;
        }

        private ToolboxTabCollection PopulateToolboxTabs()
        {
            var tabs = new ToolboxTabCollection();

            // The order of names fixes tab order, with LORREVEX Controls first and Windows Forms
            // last. A tab whose item collection is empty is not added, so without LabView support
            // at most six tabs result.
            string[] names = new[] { Strings.LORREVEXControls, Strings.Frames, Strings.FastReport, Strings.LabView, Strings.User, Strings.ActiveX, Strings.WindowsForms };
            for (int i = 0; i < names.Length; i++)
            {
                var toolboxTab = new ToolboxTab { Name = names[i] };
                PopulateToolboxItems(toolboxTab);
                if (toolboxTab.ToolboxItems.Count > 0)
                {
                    tabs.Add(toolboxTab);
                }
            }

            return tabs;
        }

        /// <summary>
        /// Maps a tab name to its array through the Strings constants. An unknown name or a null
        /// array still gives the tab an empty collection, so ToolboxItems is never left unset here.
        /// Each item is labelled with the type's short Name.
        /// </summary>
        private void PopulateToolboxItems(ToolboxTab toolboxTab)
        {
            if (toolboxTab == null) return;

            Type[] types = null;

            switch (toolboxTab.Name)
            {
                case Strings.WindowsForms:
                    types = windowsFormsToolTypes;
                    break;
                case Strings.LORREVEXControls:
                    types = lorrevexControlsToolTypes;
                    break;
                case Strings.Frames:
                    types = frameControlsToolTypes;
                    break;
                case Strings.FastReport:
                    types = fastReportControlsToolTypes;
                    break;
                case Strings.LabView:
                    types = labViewControlsToolTypes;
                    break;
                case Strings.User:
                    types = userControlsToolTypes;
                    break;
                case Strings.ActiveX:
                    types = activeXControlsToolTypes;
                    break;
            }

            var oToolboxItemCollection = new ToolboxItemCollection();

            if (types != null)
            {
                for (int i = 0; i < types.Length; i++)
                {
                    var toolboxItem = new ToolboxItem { Type = types[i], Name = types[i].Name };
                    oToolboxItemCollection.Add(toolboxItem);
                }
            }

            toolboxTab.ToolboxItems = oToolboxItemCollection;
        }

        /// <summary>
        /// Expects a root element whose first child holds one node per tab. Each tab node's first
        /// child must contain a Name element, whose InnerXml becomes the tab name. Tab nodes
        /// without it are skipped, and if none remain null is returned.
        /// </summary>
        private static ToolboxTabCollection PopulateToolboxTabs(XmlDocument xmlDocument)
        {
            if (xmlDocument == null) return null;

            XmlNode xmlNodeToolboxTabCollection = xmlDocument.DocumentElement;
            if (xmlNodeToolboxTabCollection == null) return null;

            // Only the first child of the root is read; any later siblings are ignored.
            XmlNode xmlNodeToolbox = xmlNodeToolboxTabCollection.FirstChild;
            if (xmlNodeToolbox == null) return null;

            XmlNodeList xmlNodeListTabs = xmlNodeToolbox.ChildNodes;

            var tabs = new ToolboxTabCollection();

            foreach (XmlNode tabNode in xmlNodeListTabs)
            {
                if (tabNode == null) continue;

                XmlNode xmlNodeTab = tabNode.FirstChild;
                if (xmlNodeTab == null) continue;

                XmlNode xmlNodeTabName = xmlNodeTab["Name"];
                if (xmlNodeTabName == null) continue;

                var toolboxTab = new ToolboxTab { Name = xmlNodeTabName.InnerXml };
                // The tab is added even when its ToolboxItemCollection element is missing. In that
                // case PopulateToolboxItems returns without assigning ToolboxItems.
                PopulateToolboxItems(tabNode, toolboxTab);
                tabs.Add(toolboxTab);
            }
            if (tabs.Count == 0) return null;
            return tabs;
        }

        /// <summary>
        /// Reads each item's Type element and keeps the first loaded type whose FullName equals its
        /// InnerXml exactly. Items with no Type element or no match are dropped without notice.
        /// Items get only a Type and no Name, unlike the default tabs, and repeated entries in the
        /// XML produce repeated items.
        /// </summary>
        private static void PopulateToolboxItems(XmlNode tabNode, ToolboxTab toolboxTab)
        {
            if (tabNode == null) return;

            XmlNode xmlNodeItemCollection = tabNode["ToolboxItemCollection"];
            if (xmlNodeItemCollection == null) return;

            XmlNodeList xmlNodeListItems = xmlNodeItemCollection.ChildNodes;
            var oToolboxItemCollection = new ToolboxItemCollection();

            foreach (XmlNode itemNode in xmlNodeListItems)
            {
                if (itemNode == null) continue;

                XmlNode xmlNodeType = itemNode["Type"];
                if (xmlNodeType == null) continue;

                bool bIsTypeFound = false;

                // Every item searches all loaded assemblies for a type whose full name matches
                // exactly, and the first match wins. Only assemblies already loaded can match, and
                // an assembly whose types partly fail to load still offers the types that did load.
                Assembly[] oAssemblies = AppDomain.CurrentDomain.GetAssemblies();

                for (int i = 0; i < oAssemblies.Length && !bIsTypeFound; i++)
                {
                    Assembly oAssembly = oAssemblies[i];
                    Type[] oTypes;
                    try
                    {
                        oTypes = oAssembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // Entries for types that failed to load are null in ex.Types, which is why
                        // the match below checks for null.
                        oTypes = ex.Types;
                    }

                    for (int j = 0; j < oTypes.Length && !bIsTypeFound; j++)
                    {
                        Type oType = oTypes[j];

                        // InnerXml is compared as is, so surrounding whitespace or escaped
                        // characters in the element prevent a match.
                        if (oType != null && oType.FullName == xmlNodeType.InnerXml)
                        {
                            var toolboxItem = new ToolboxItem { Type = oType };
                            oToolboxItemCollection.Add(toolboxItem);
                            bIsTypeFound = true;
                        }
                    }
                }
            }

            toolboxTab.ToolboxItems = oToolboxItemCollection;
        }
    }
}
