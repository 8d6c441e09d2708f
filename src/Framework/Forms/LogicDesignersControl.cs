/*
 * Builds a card with a scrolling top-down panel holding Start all and Stop all buttons, followed
 * by one check box per logic designer. A check box starts or stops its designer when toggled. It
 * also follows the designer's Running state whenever the designer raises Changed.
 */
using System;
using System.Windows.Forms;
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Starts and stops the logic designers: one check box each (checked while running) and
    /// buttons for all of them.
    /// </summary>
    public class LogicDesignersControl : Card
    {
        public LogicDesignersControl(Logger.Logger logger, Trace trace, CardParameter cardParameter, LogicDesigner[] designers)
            : base(logger, trace, cardParameter.CardName, cardParameter)
        {
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoScroll = true };
            var startButton = new Button { Text = "Start all" };
            startButton.Click += (sender, e) => Array.ForEach(designers, designer => designer.Start());
            var stopButton = new Button { Text = "Stop all" };
            stopButton.Click += (sender, e) => Array.ForEach(designers, designer => designer.Stop());
            panel.Controls.Add(startButton);
            panel.Controls.Add(stopButton);
            foreach (LogicDesigner designer in designers)
            {
                // Checked is set before the handler is attached, so building the box doesn't start
                // or stop anything.
                var checkBox = new CheckBox { Text = designer.Text, AutoSize = true, Checked = designer.Running };
                checkBox.CheckedChanged += (sender, e) =>
                {
                    if (checkBox.Checked)
                        designer.Start();
                    else
                        designer.Stop();
                };
                // Setting Checked raises CheckedChanged only when the value differs, which then
                // calls Start or Stop to match Running.
                designer.Changed += (sender, e) => checkBox.Checked = designer.Running;
                panel.Controls.Add(checkBox);
            }
            Controls.Add(panel);
        }
    }
}
