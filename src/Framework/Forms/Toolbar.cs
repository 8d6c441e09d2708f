using System;
using System.Windows.Forms;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// A dock window with buttons that scripts reach by name. A click sends the button's virtual
    /// interface settings (SetEvent, SetValue with DoubleValue, SetString with StringValue).
    /// </summary>
    public class Toolbar : DockForm
    {
        private readonly MainForm mainForm;
        private readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };

        public Toolbar(MainForm mainForm)
        {
            this.mainForm = mainForm;
            Text = "Toolbar";
            TabText = Text;
            Controls.Add(panel);
        }

        /// <summary>
        /// The button with this name; it is added to the toolbar on first use.
        /// </summary>
        public LORREVEXButton GetToolbarButton(string name)
        {
            if (InvokeRequired)
            {
                return (LORREVEXButton)Invoke(new Func<LORREVEXButton>(() => GetToolbarButton(name)));
            }
            if (panel.Controls[name] is LORREVEXButton button)
            {
                return button;
            }
            button = new LORREVEXButton { Name = name, Text = name, AutoSize = true };
            button.Click += ButtonClick;
            panel.Controls.Add(button);
            return button;
        }

        private void ButtonClick(object sender, EventArgs e)
        {
            var button = (LORREVEXButton)sender;
            try
            {
                if (!string.IsNullOrEmpty(button.SetEvent))
                {
                    mainForm.SetEvent(button.SetEvent);
                }
                if (!string.IsNullOrEmpty(button.SetValue))
                {
                    mainForm.SetValue(button.SetValue, button.DoubleValue);
                }
                if (!string.IsNullOrEmpty(button.SetString))
                {
                    mainForm.SetValue(button.SetString, button.StringValue);
                }
            }
            catch (Exception ex)
            {
                mainForm.Logger.Log(GetType().ToString(), LogLevel.Error, ex);
            }
        }
    }
}
