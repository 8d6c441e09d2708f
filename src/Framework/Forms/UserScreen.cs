using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// A window whose controls the user lays out in the Designer. The controls and their properties
    /// are kept as XML in UserScreenOptions.Content, which is saved with the setup. When a control's
    /// event (IMCDControlsVirtualInterfaceSupport.Event) fires, its SetEvent, SetValue (with
    /// DoubleValue) and SetString (with StringValue) names go to the virtual interface, where the
    /// running script sees them first (Script.OnSetEvent, OnSetValue). Persistent controls keep
    /// their value through the script engine.
    /// </summary>
    public class UserScreen : Card
    {
        private readonly MainForm mainForm;
        private readonly Panel screen = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        private ScriptEngine scriptEngine;
        private bool loading;

        public UserScreen(Logger.Logger logger, Trace trace, string instanceName, UserScreenOptions userScreenOptions, int index, MainForm mainForm)
            : base(logger, trace, instanceName, userScreenOptions)
        {
            this.mainForm = mainForm;
            UserScreenOptions = userScreenOptions;
            Text = userScreenOptions.CardName;
            TabText = Text;
            Controls.Add(screen);
            LoadControls();
        }

        public UserScreenOptions UserScreenOptions { get; }

        public bool ShowInToolsMenu
        {
            get { return UserScreenOptions.ShowInToolsMenu; }
        }

        /// <summary>
        /// The menu path of the screen's menu item: the main menu, then the submenus, from
        /// UserScreenOptions.MenuTree split at '/'. Empty means the Visualization menu.
        /// </summary>
        public string[] MenuTree
        {
            get { return (UserScreenOptions.MenuTree ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        /// <summary>
        /// Persistent controls get their saved values from the script engine.
        /// </summary>
        public void SetScriptEngine(ScriptEngine scriptEngine)
        {
            this.scriptEngine = scriptEngine;
            LoadPersistentValues();
        }

        public string GetContent()
        {
            return UserScreenOptions.Content;
        }

        /// <summary>
        /// Keeps the content in the options and builds the controls anew from it.
        /// </summary>
        public void SetContent(string content)
        {
            UserScreenOptions.Content = content;
            LoadControls();
            LoadPersistentValues();
        }

        /// <summary>
        /// The control of that name, searched on the whole screen.
        /// </summary>
        public Control GetControl(string name)
        {
            Control[] found = screen.Controls.Find(name, true);
            if (found.Length == 0)
            {
                throw new Exception("Control " + name + " not found on user screen " + Text);
            }
            return found[0];
        }

        /// <summary>
        /// The controls placed on the screen, frontmost first.
        /// </summary>
        public List<Control> GetControls()
        {
            return screen.Controls.Cast<Control>().ToList();
        }

        private void LoadControls()
        {
            loading = true;
            screen.SuspendLayout();
            foreach (Control control in GetControls())
            {
                control.Dispose();
            }
            foreach (Control control in CreateControls(UserScreenOptions.Content, Logger))
            {
                screen.Controls.Add(control);
                AddEventHandler(control);
            }
            screen.ResumeLayout();
            loading = false;
        }

        private void AddEventHandler(Control control)
        {
            var support = control as IMCDControlsVirtualInterfaceSupport;
            EventInfo eventInfo = support == null ? null : control.GetType().GetEvent(support.Event);
            if (eventInfo != null)
            {
                EventHandler handler = (sender, e) => OnControlEvent(control);
                eventInfo.AddEventHandler(control, Delegate.CreateDelegate(eventInfo.EventHandlerType, handler.Target, handler.Method));
            }
        }

        private void OnControlEvent(Control control)
        {
            if (loading)
            {
                return;
            }
            try
            {
                var persist = control as IMCDControlsPersistValueSupport;
                if (persist != null && persist.Persistent && scriptEngine != null)
                {
                    scriptEngine.SetPersistentValue(GetPersistentName(control), control.GetType().GetProperty(persist.PersistentProperty).GetValue(control, null));
                }
                var support = (IMCDControlsVirtualInterfaceSupport)control;
                if (!string.IsNullOrEmpty(support.SetEvent))
                {
                    mainForm?.SetEvent(support.SetEvent);
                }
                if (!string.IsNullOrEmpty(support.SetValue))
                {
                    mainForm?.SetValue(support.SetValue, support.DoubleValue);
                }
                if (!string.IsNullOrEmpty(support.SetString))
                {
                    mainForm?.SetValue(support.SetString, support.StringValue);
                }
            }
            catch (Exception ex)
            {
                Logger?.Log(GetType().ToString(), LogLevel.Error, ex);
            }
        }

        private void LoadPersistentValues()
        {
            if (scriptEngine == null)
            {
                return;
            }
            loading = true;
            foreach (Control control in GetControls())
            {
                var persist = control as IMCDControlsPersistValueSupport;
                if (persist != null && persist.Persistent)
                {
                    try
                    {
                        PropertyInfo property = control.GetType().GetProperty(persist.PersistentProperty);
                        object value = scriptEngine.GetPersistentValue(GetPersistentName(control), property.PropertyType);
                        if (value != null)
                        {
                            property.SetValue(control, value, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger?.Log(GetType().ToString(), LogLevel.Warning, ex);
                    }
                }
            }
            loading = false;
        }

        private string GetPersistentName(Control control)
        {
            return UserScreenOptions.DefaultName + "." + control.Name;
        }

        /// <summary>
        /// XML of the controls: type, name and each property the property grid shows that a type
        /// converter writes as text. Visible is left out: a control of a hidden form reads false.
        /// </summary>
        public static string ToContent(IEnumerable<Control> controls)
        {
            var root = new XElement("UserScreen");
            foreach (Control control in controls)
            {
                var element = new XElement("Control", new XAttribute("Type", control.GetType().FullName), new XAttribute("Name", control.Name));
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(control, new Attribute[] { BrowsableAttribute.Yes }))
                {
                    try
                    {
                        if (!property.IsReadOnly && property.Name != "Visible" && property.SerializationVisibility == DesignerSerializationVisibility.Visible &&
                            property.ShouldSerializeValue(control) && property.Converter.CanConvertFrom(typeof(string)) && property.GetValue(control) != null)
                        {
                            element.Add(new XElement("Property", new XAttribute("Name", property.Name), property.Converter.ConvertToInvariantString(property.GetValue(control))));
                        }
                    }
                    catch (Exception)
                    {
                        // A property that can't be read is not saved.
                    }
                }
                root.Add(element);
            }
            return root.ToString();
        }

        /// <summary>
        /// The controls of a content (see ToContent). A property that fails is set again after the
        /// others, as its value may depend on them (e.g. Value on Maximum); a control whose type is
        /// not loaded is left out. Both are logged.
        /// </summary>
        public static List<Control> CreateControls(string content, Logger.Logger logger)
        {
            var controls = new List<Control>();
            if (string.IsNullOrEmpty(content))
            {
                return controls;
            }
            foreach (XElement element in XElement.Parse(content).Elements("Control"))
            {
                try
                {
                    string typeName = (string)element.Attribute("Type");
                    Type type = AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(typeName)).FirstOrDefault(found => found != null);
                    if (type == null)
                    {
                        throw new Exception("Control type " + typeName + " not found");
                    }
                    Control control = CreateControl(type);
                    control.Name = (string)element.Attribute("Name");
                    List<XElement> failed = element.Elements("Property").Where(property => !SetProperty(control, property)).ToList();
                    foreach (XElement property in failed.Where(property => !SetProperty(control, property)))
                    {
                        logger?.Log(typeof(UserScreen).ToString(), LogLevel.Warning, "Can't set " + control.Name + "." + (string)property.Attribute("Name"));
                    }
                    controls.Add(control);
                }
                catch (Exception ex)
                {
                    logger?.Log(typeof(UserScreen).ToString(), LogLevel.Error, ex);
                }
            }
            return controls;
        }

        /// <summary>
        /// A new control of that type; a form (e.g. Clock) becomes a borderless child window.
        /// </summary>
        public static Control CreateControl(Type type)
        {
            var control = (Control)Activator.CreateInstance(type);
            var form = control as Form;
            if (form != null)
            {
                form.TopLevel = false;
                form.FormBorderStyle = FormBorderStyle.None;
                form.Visible = true;
            }
            return control;
        }

        private static bool SetProperty(Control control, XElement element)
        {
            try
            {
                PropertyDescriptor property = TypeDescriptor.GetProperties(control)[(string)element.Attribute("Name")];
                property.SetValue(control, property.Converter.ConvertFromInvariantString(element.Value));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
