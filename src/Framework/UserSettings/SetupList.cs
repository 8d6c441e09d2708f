using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LORREVEX.Framework.UserSettings
{
    /// <summary>
    /// The user settings of a setup: named groups of values, reachable through the virtual
    /// interface as "UserSettings.&lt;setup&gt;.&lt;value&gt;".
    /// </summary>
    [Serializable]
    public class SetupList
    {
        public List<NamedSetup> Items { get; set; } = new List<NamedSetup>();

        /// <summary>
        /// Returns null when no setup has that name.
        /// </summary>
        public NamedSetup GetNamedSetupByName(string name)
        {
            return Items.Find(setup => setup.Name == name);
        }
    }

    [Serializable]
    public class NamedSetup
    {
        [XmlAttribute]
        public string Name { get; set; } = string.Empty;

        public List<SetupValue> Items { get; set; } = new List<SetupValue>();

        /// <summary>
        /// Returns null when the setup holds no value of that name.
        /// </summary>
        public SetupValue GetSetupValueByName(string name)
        {
            return Items.Find(value => value.Name == name);
        }
    }

    /// <summary>
    /// One value. It is stored as its type name and invariant text, so any type with a type
    /// converter (numbers, bool, string, TimeSpan, DateTime, Color, ...) survives the XML setup.
    /// </summary>
    [Serializable]
    public class SetupValue
    {
        [XmlAttribute]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Type of RawValue; empty means string.
        /// </summary>
        [XmlAttribute]
        public string TypeName { get; set; } = string.Empty;

        public string StringValue { get; set; } = string.Empty;

        [XmlIgnore]
        public object RawValue
        {
            get
            {
                if (string.IsNullOrEmpty(TypeName))
                {
                    return StringValue;
                }
                return TypeDescriptor.GetConverter(Type.GetType(TypeName, true)).ConvertFromInvariantString(StringValue);
            }
            set
            {
                if (value == null)
                {
                    TypeName = string.Empty;
                    StringValue = string.Empty;
                    return;
                }
                Type type = value.GetType();
                TypeName = type.Assembly == typeof(object).Assembly ? type.FullName : type.AssemblyQualifiedName;
                StringValue = TypeDescriptor.GetConverter(type).ConvertToInvariantString(value);
            }
        }
    }
}
