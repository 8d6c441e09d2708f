using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

// The designer's toolbox (Designer/ToolboxXmlManager.cs) lists TraceView among the controls.
namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// A trace line of several columns (e.g. time, direction, data) in one color.
    /// </summary>
    public class TraceViewMessage
    {
        public TraceViewMessage(List<string> texts, Color color)
        {
            Texts = texts;
            Color = color;
        }

        public List<string> Texts { get; }

        public Color Color { get; }
    }

    /// <summary>
    /// A trace line of one text in one color.
    /// </summary>
    public class TraceBoxMessage
    {
        public TraceBoxMessage(string text, Color color)
        {
            Text = text;
            Color = color;
        }

        public string Text { get; }

        public Color Color { get; }
    }

    public class TraceViewDoubleClickEventArgs : EventArgs
    {
        public TraceViewDoubleClickEventArgs(int index, string[] texts)
        {
            Index = index;
            Texts = texts;
        }

        /// <summary>
        /// Index of the line in the view.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// The column texts of the line.
        /// </summary>
        public string[] Texts { get; }
    }

    /// <summary>
    /// A list of trace lines, newest at the bottom. Lines may be added from any thread (they are
    /// posted to the thread that created the view, also before its handle exists); the view keeps
    /// the last MaxLines lines. Columns missing for a line are added on the fly.
    /// </summary>
    public class TraceView : ListView
    {
        public const int MaxLines = 1000;

        private readonly Thread thread = Thread.CurrentThread;
        private readonly SynchronizationContext context;

        public TraceView()
        {
            context = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            View = View.Details;
            FullRowSelect = true;
            HideSelection = false;
            DoubleBuffered = true;
        }

        public event EventHandler<TraceViewDoubleClickEventArgs> TraceViewDoubleClick;

        /// <summary>
        /// Removes all lines and keeps the columns.
        /// </summary>
        public new void Clear()
        {
            if (Thread.CurrentThread != thread)
            {
                context.Post(state => Clear(), null);
                return;
            }
            Items.Clear();
        }

        /// <summary>
        /// Adds a TraceViewMessage, a TraceBoxMessage or any other object (as its text, black).
        /// </summary>
        public void AddLogLine(object message)
        {
            if (Thread.CurrentThread != thread)
            {
                context.Post(AddLogLine, message);
                return;
            }
            if (IsDisposed)
            {
                return;
            }
            string[] texts;
            Color color = Color.Black;
            if (message is TraceViewMessage viewMessage)
            {
                texts = viewMessage.Texts.ToArray();
                color = viewMessage.Color;
            }
            else if (message is TraceBoxMessage boxMessage)
            {
                texts = new[] { boxMessage.Text };
                color = boxMessage.Color;
            }
            else
            {
                texts = new[] { Convert.ToString(message) };
            }
            while (Columns.Count < texts.Length)
            {
                Columns.Add(string.Empty, Columns.Count == texts.Length - 1 ? 600 : 100);
            }
            BeginUpdate();
            Items.Add(new ListViewItem(texts) { ForeColor = color });
            while (Items.Count > MaxLines)
            {
                Items.RemoveAt(0);
            }
            Items[Items.Count - 1].EnsureVisible();
            EndUpdate();
        }

        /// <summary>
        /// All lines, the columns of each separated by tabs.
        /// </summary>
        public string[] GetAllLogLines()
        {
            var lines = new string[Items.Count];
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = string.Join("\t", GetTexts(Items[i]));
            }
            return lines;
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            if (SelectedItems.Count > 0)
            {
                TraceViewDoubleClick?.Invoke(this, new TraceViewDoubleClickEventArgs(SelectedIndices[0], GetTexts(SelectedItems[0])));
            }
        }

        private static string[] GetTexts(ListViewItem item)
        {
            var texts = new string[item.SubItems.Count];
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i] = item.SubItems[i].Text;
            }
            return texts;
        }
    }
}
