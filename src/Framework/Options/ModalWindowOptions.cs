/*
 * Remembers where and how large each form should open, keyed by the form's dotted name path from
 * getPath without a value name. SetStartLocation and SetStartSize record the form's normal-state
 * bounds; GetStartLocation and GetStartSize return them, falling back to the form's own Location
 * or Size when nothing is stored and to an empty point or size for a null form.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace LORREVEX.Framework.Options
{
    [System.Serializable]
    public class ModalWindowOptions : FreeUsableOptions
    {
        public SerializableDictionary<string, Point> StartLocation { get; set; } = new SerializableDictionary<string, Point>();
        public SerializableDictionary<string, Size> StartSize { get; set; } = new SerializableDictionary<string, Size>();

        /// <summary>
        /// Get the location that shoould be used when oppening the form with with StartPosition = Manual
        /// </summary>
        public Point GetStartLocation(Form form)
        {
            if (form == null)
            {
                return System.Drawing.Point.Empty;
            }

            string path = getPath(form);
            if (!StartLocation.ContainsKey(path))
            {
                return form.Location;
            }

            return StartLocation[path];
        }

        public void SetStartLocation(Form form)
        {
            if (form == null)
            {
                return;
            }
            string path = getPath(form);
            // A minimized or maximized form reports its Location for that state, so RestoreBounds
            // supplies the normal-window position that the next opening should use.
            Point loc = form.WindowState == FormWindowState.Normal ? form.Location : form.RestoreBounds.Location;
            if (!StartLocation.ContainsKey(path))
            {
                StartLocation.Add(path, loc);
            }
            else
            {
                StartLocation[path] = loc;
            }
        }
        public Size GetStartSize(Form form)
        {
            if (form == null)
            {
                return System.Drawing.Size.Empty;
            }

            string path = getPath(form);
            if (!StartSize.ContainsKey(path))
            {
                return form.Size;
            }

            return StartSize[path];
        }

        public void SetStartSize(Form form)
        {
            if (form == null)
            {
                return;
            }
            string path = getPath(form);
            // Same choice as for the location: RestoreBounds gives the normal size while the form
            // is maximized or minimized.
            Size siz = form.WindowState == FormWindowState.Normal ? form.Size : form.RestoreBounds.Size;
            if (!StartSize.ContainsKey(path))
            {
                StartSize.Add(path, siz);
            }
            else
            {
                StartSize[path] = siz;
            }
        }
    }
}
