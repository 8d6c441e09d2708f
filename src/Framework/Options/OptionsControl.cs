using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace LORREVEX.Framework.Options
{
    /// <summary>
    /// A page of the options dialog. A child control whose Tag reads "Property:Path" shows the
    /// option at Path in its Property, for example "Text:LinesOptions.LineOptions%.CardName" or
    /// "Value:LinesOptions.LineOptions%.STMin". Path names properties from the OptionsData root,
    /// separated by '.', and '%' is replaced by InstanceNumber. Only values the user changed are
    /// written back when the dialog is accepted.
    /// </summary>
    public class OptionsControl : UserControl
    {
        private class OptionBinding
        {
            public Control Control;
            public PropertyInfo ControlProperty;
            public object Owner;
            public PropertyInfo OptionProperty;
            public object Shown;
        }

        private readonly List<OptionBinding> bindings = new List<OptionBinding>();

        /// <summary>
        /// Text of the page's tree node; pages with an InstanceName are grouped below a node of
        /// this title.
        /// </summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// Tree path of parent nodes the page is placed under (empty: top level).
        /// </summary>
        public string[] Nodes { get; set; } = new string[0];

        public string InstanceName { get; set; } = string.Empty;

        public int InstanceNumber { get; set; }

        /// <summary>
        /// Option path whose text names the page's node; when it is empty InstanceName is used.
        /// </summary>
        public string InstanceNameDataSource { get; set; } = string.Empty;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TreeNode TreeNode { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public OptionsData OptionsData { get; private set; }

        internal void Attach(OptionsData optionsData)
        {
            OptionsData = optionsData;
        }

        internal string GetNodeText()
        {
            if (InstanceNameDataSource != string.Empty)
            {
                object owner;
                PropertyInfo property = Resolve(InstanceNameDataSource, out owner);
                string text = property.GetValue(owner, null) as string;
                if (!string.IsNullOrEmpty(text))
                {
                    return text;
                }
            }
            return InstanceName != string.Empty ? InstanceName : Title;
        }

        /// <summary>
        /// Shows the bound options in the tagged child controls.
        /// </summary>
        internal void LoadOptions()
        {
            bindings.Clear();
            Bind(this);
        }

        /// <summary>
        /// Writes every value changed since it was shown or last written back into OptionsData.
        /// </summary>
        internal void SaveOptions()
        {
            foreach (OptionBinding binding in bindings)
            {
                object value = binding.ControlProperty.GetValue(binding.Control, null);
                if (!Equals(value, binding.Shown))
                {
                    binding.OptionProperty.SetValue(binding.Owner, ConvertTo(value, binding.OptionProperty.PropertyType), null);
                    binding.Shown = value;
                }
            }
        }

        private void Bind(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                string tag = control.Tag as string;
                int colon = tag == null ? -1 : tag.IndexOf(':');
                if (colon > 0)
                {
                    var binding = new OptionBinding { Control = control };
                    binding.ControlProperty = control.GetType().GetProperty(tag.Substring(0, colon));
                    if (binding.ControlProperty == null)
                    {
                        throw new ArgumentException("Unknown property in options tag: " + tag);
                    }
                    binding.OptionProperty = Resolve(tag.Substring(colon + 1), out binding.Owner);
                    object value = binding.OptionProperty.GetValue(binding.Owner, null);
                    NumericUpDown numericUpDown = control as NumericUpDown;
                    if (numericUpDown != null)
                    {
                        // Keeps an out-of-range setup value from making the page unusable.
                        value = Math.Min(numericUpDown.Maximum, Math.Max(numericUpDown.Minimum, Convert.ToDecimal(value, CultureInfo.InvariantCulture)));
                    }
                    binding.ControlProperty.SetValue(control, ConvertTo(value, binding.ControlProperty.PropertyType), null);
                    binding.Shown = binding.ControlProperty.GetValue(control, null);
                    bindings.Add(binding);
                }
                Bind(control);
            }
        }

        private PropertyInfo Resolve(string path, out object owner)
        {
            string[] names = path.Replace("%", InstanceNumber.ToString(CultureInfo.InvariantCulture)).Split('.');
            owner = OptionsData;
            for (int i = 0; ; i++)
            {
                PropertyInfo property = owner == null ? null : owner.GetType().GetProperty(names[i]);
                if (property == null)
                {
                    throw new ArgumentException("Unknown option: " + path);
                }
                if (i == names.Length - 1)
                {
                    return property;
                }
                owner = property.GetValue(owner, null);
            }
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (type.IsEnum)
            {
                return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, value);
            }
            if (value is string)
            {
                return TypeDescriptor.GetConverter(type).ConvertFromInvariantString((string)value);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
