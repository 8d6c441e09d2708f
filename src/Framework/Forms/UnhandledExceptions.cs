using System;
using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Shows an exception that nothing else handled: its message, and below it the exception with
    /// its inner exceptions and stack trace.
    /// </summary>
    public class UnhandledExceptions : Form
    {
        public UnhandledExceptions(Exception exception)
        {
            Text = "Unhandled exception";
            Size = new Size(640, 400);
            StartPosition = FormStartPosition.CenterScreen;
            var messageLabel = new Label { Text = exception.Message, Dock = DockStyle.Top, AutoSize = false, Height = 40 };
            var traceTextBox = new TextBox { Text = exception.ToString(), Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
            var okButton = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            AcceptButton = okButton;
            ActiveControl = okButton;
            Controls.Add(traceTextBox);
            Controls.Add(messageLabel);
            Controls.Add(okButton);
        }
    }
}
