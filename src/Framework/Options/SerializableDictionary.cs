/*
 * Makes a Dictionary readable and writable by XmlSerializer through IXmlSerializable. WriteXml
 * writes one item element per pair. ReadXml walks the same layout back. Each key and value is
 * handled by WriteEntry or ReadEntry, which use a nested XmlSerializer for the type named in the
 * entry's type attribute. A null entry is written as an empty element with no type and reads back
 * as default(TValue). The enclosing serializer writes the outer element, but ReadXml consumes that
 * element's start and end tags itself.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace LORREVEX.Framework.Options
{
    /// <summary>
    /// Dictionary that XmlSerializer can write. Each entry is stored as
    /// &lt;item&gt;&lt;key type=".."&gt;..&lt;/key&gt;&lt;value type=".."&gt;..&lt;/value&gt;&lt;/item&gt;; the
    /// runtime type is kept, so object values (int, string, Point, ...) load back as they were.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            // Checked before ReadStartElement because an empty wrapper element has no end tag to
            // read.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }
            reader.MoveToContent();
            // The loop stops at the wrapper's end tag, which is an EndElement node.
            while (reader.NodeType == XmlNodeType.Element)
            {
                reader.ReadStartElement("item");
                object key = ReadEntry(reader, "key");
                object value = ReadEntry(reader, "value");
                // Setting through the indexer means a duplicate key keeps its last value instead
                // of throwing.
                this[(TKey)key] = value == null ? default(TValue) : (TValue)value;
                reader.MoveToContent();
                reader.ReadEndElement();
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                writer.WriteStartElement("item");
                WriteEntry(writer, "key", pair.Key);
                WriteEntry(writer, "value", pair.Value);
                writer.WriteEndElement();
            }
        }

        private static void WriteEntry(XmlWriter writer, string name, object entry)
        {
            writer.WriteStartElement(name);
            if (entry != null)
            {
                Type type = entry.GetType();
                // Types of mscorlib are found by their full name; others need the assembly.
                writer.WriteAttributeString("type", type.Assembly == typeof(object).Assembly ? type.FullName : type.AssemblyQualifiedName);
                // The nested serializer writes its own root element inside the entry, for example
                // an int element inside value.
                new XmlSerializer(type).Serialize(writer, entry);
            }
            writer.WriteEndElement();
        }

        private static object ReadEntry(XmlReader reader, string name)
        {
            reader.MoveToContent();
            string typeName = reader.GetAttribute("type");
            // Skip moves past the whole element, so the reader is positioned at the next entry.
            if (reader.IsEmptyElement || typeName == null)
            {
                reader.Skip();
                return null;
            }
            reader.ReadStartElement(name);
            reader.MoveToContent();
            // With throwOnError true, an unknown type name throws instead of yielding null.
            object entry = new XmlSerializer(Type.GetType(typeName, true)).Deserialize(reader);
            reader.MoveToContent();
            reader.ReadEndElement();
            return entry;
        }
    }
}
