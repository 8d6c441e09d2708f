/*
 * Stores arbitrary per-form values under a dotted key built from the form's name, the name of each
 * ancestor reached through ParentForm, and the value name. SaveNamedValue inserts or overwrites
 * the entry for that key. GetNamedValue returns the stored entry or, when the key is missing, the
 * value the caller passes in. For a form named Child whose parent is Main, the value Zoom is kept
 * under Main.Child.Zoom.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace LORREVEX.Framework.Options
{
    [Serializable]
    public class FreeUsableOptions
    {
        /// <summary>
        /// Two forms with equal names under equally named ancestors produce the same key and so
        /// share entries.
        /// </summary>
        public SerializableDictionary<string, object> NamedValues { get; set; } = new SerializableDictionary<string, object>();

        public void SaveNamedValue(Form form, string valueName, object value)
        {
            string path = getPath(form, valueName);
            if (!NamedValues.ContainsKey(path))
            {
                NamedValues.Add(path, value);
            }
            else
            {
                NamedValues[path] = value;
            }
        }

        public object GetNamedValue(Form form, string valueName, object currentValue)
        {
            if (form == null)
            {
                return System.Drawing.Point.Empty;
            }
            string path = getPath(form, valueName);

            if (!NamedValues.ContainsKey(path))
            {
                return currentValue;
            }

            return NamedValues[path];
        }

        /// <summary>
        /// Builds the same path as the two-argument overload but without a value name;
        /// ModalWindowOptions keys its location and size dictionaries with it.
        /// </summary>
        protected string getPath(Form form)
        {
            string path = form.Name;
            for(Form frm = form.ParentForm; frm != null; frm = frm.ParentForm)
                path = frm.Name + "." + path;
            return path;
        }

        protected string getPath(Form form, string valueName)
        {
            string path = form.Name;
            for (Form frm = form.ParentForm; frm != null; frm = frm.ParentForm)
                path = frm.Name + "." + path;

            return path + "." + valueName;
        }
    }
}
