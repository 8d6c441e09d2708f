// Plain stand-in for the outside docking library's DockPanel: a container that shows docked
// contents as tabs (a document area in the middle, resizable side areas) and floating ones in
// FloatWindows, and writes and reads its layout as XML.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace LORREVEX.Framework.WinFormsUI.Docking
{
    public class DockPanel : Panel
    {
        private readonly List<DockContentHandler> handlers = new List<DockContentHandler>();
        private readonly Dictionary<DockState, DockPane> panes = new Dictionary<DockState, DockPane>();
        private bool showDocumentIcon;

        public DockPanel()
        {
            GetPane(DockState.Document);
        }

        public bool AllowEndUserDocking { get; set; } = true;

        public bool AllowEndUserNestedDocking { get; set; } = true;

        public bool ShowDocumentIcon
        {
            get { return showDocumentIcon; }
            set
            {
                showDocumentIcon = value;
                foreach (DockContentHandler handler in handlers)
                {
                    handler.Pane?.UpdateTab(handler);
                }
            }
        }

        public IList<IDockContent> Contents => handlers.Select(h => h.Content).ToList().AsReadOnly();

        /// <summary>
        /// The docked panes and the panes of the float windows.
        /// </summary>
        public IList<DockPane> Panes => panes.Values.Concat(handlers.Select(h => h.Pane).Where(p => p != null && p.IsFloat)).Distinct().ToList().AsReadOnly();

        public IList<FloatWindow> FloatWindows => handlers.Select(h => h.Pane?.FloatWindow).Where(w => w != null).Distinct().ToList().AsReadOnly();

        /// <summary>
        /// Writes one Content element per content: persist string, dock state (the state before
        /// hiding for a hidden one), visibility and float window bounds. With upstream the stream is
        /// left open.
        /// </summary>
        public void SaveAsXml(Stream stream, Encoding encoding, bool upstream)
        {
            var settings = new XmlWriterSettings { Encoding = encoding, Indent = true, CloseOutput = !upstream };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("DockPanel");
                foreach (DockContentHandler handler in handlers)
                {
                    Rectangle bounds = handler.Pane?.FloatWindow?.Bounds ?? handler.FloatBounds;
                    writer.WriteStartElement("Content");
                    writer.WriteAttributeString("PersistString", handler.PersistString);
                    writer.WriteAttributeString("DockState", handler.VisibleState.ToString());
                    writer.WriteAttributeString("Visible", (!handler.IsHidden).ToString());
                    writer.WriteAttributeString("FloatBounds", string.Join(",", bounds.X, bounds.Y, bounds.Width, bounds.Height));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Reads what SaveAsXml wrote, asks the callback for the content of each persist string
        /// (null skips it) and shows the content in its saved state, or keeps it hidden.
        /// </summary>
        public void LoadFromXml(Stream stream, DeserializeDockContent deserializeContent)
        {
            var document = new XmlDocument();
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
            {
                document.LoadXml(reader.ReadToEnd());
            }
            foreach (XmlElement element in document.DocumentElement.SelectNodes("Content"))
            {
                IDockContent content = deserializeContent(element.GetAttribute("PersistString"));
                if (content == null)
                {
                    continue;
                }
                DockContentHandler handler = content.DockHandler;
                int[] bounds = element.GetAttribute("FloatBounds").Split(',').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                var state = (DockState)Enum.Parse(typeof(DockState), element.GetAttribute("DockState"));
                handler.Show(this, DockState.Hidden);
                handler.FloatBounds = new Rectangle(bounds[0], bounds[1], bounds[2], bounds[3]);
                handler.VisibleState = state;
                if (bool.Parse(element.GetAttribute("Visible")))
                {
                    handler.Show(this, state);
                }
            }
        }

        internal void Add(DockContentHandler handler)
        {
            handlers.Add(handler);
        }

        internal void Remove(DockContentHandler handler)
        {
            handlers.Remove(handler);
        }

        /// <summary>
        /// The docked pane of a state, made on first use; auto-hide states use their side's pane.
        /// </summary>
        internal DockPane GetPane(DockState state)
        {
            switch (state)
            {
                case DockState.DockTopAutoHide: state = DockState.DockTop; break;
                case DockState.DockLeftAutoHide: state = DockState.DockLeft; break;
                case DockState.DockBottomAutoHide: state = DockState.DockBottom; break;
                case DockState.DockRightAutoHide: state = DockState.DockRight; break;
            }
            if (panes.TryGetValue(state, out DockPane pane))
            {
                return pane;
            }
            pane = new DockPane(this, state, null);
            panes.Add(state, pane);
            if (state == DockState.Document)
            {
                pane.Dock = DockStyle.Fill;
                Controls.Add(pane);
                return pane;
            }
            DockStyle side = state == DockState.DockLeft ? DockStyle.Left : state == DockState.DockRight ? DockStyle.Right :
                state == DockState.DockTop ? DockStyle.Top : DockStyle.Bottom;
            pane.Dock = side;
            if (side == DockStyle.Left || side == DockStyle.Right)
            {
                pane.Width = Math.Max(200, Width / 4);
            }
            else
            {
                pane.Height = Math.Max(150, Height / 4);
            }
            // Controls are docked from the back of the z-order: the new pane first (outermost),
            // then its splitter, the document pane last (fill).
            pane.Splitter = new Splitter { Dock = side };
            Controls.Add(pane.Splitter);
            Controls.Add(pane);
            panes[DockState.Document].BringToFront();
            return pane;
        }
    }
}
