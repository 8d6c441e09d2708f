/*
 * Builds the tile from child controls on an inner panel and lays them out in OnLayout. Properties
 * that change only a child's text, color, font or enabled state pass straight to that child.
 * Properties that change geometry store a field through Relayout, which runs the layout again at
 * once. OnLayout works from the inner panel's client size: button columns at the sides, the
 * position area above the middle, the visible rows below it with the lamp to their right, then the
 * optional font fitting. A click stores the button's index, which DoubleValue and StringValue read
 * and write.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LORREVEX.Framework.Visualization;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// A tile for one device under test: on top the position area (position text in the middle,
    /// four infos in its corners), below it up to three main texts, a text box and a progress bar
    /// with a lamp at the right, and two buttons on each side. A button click raises ButtonClick
    /// with the button as sender; DoubleValue is then the button's number (0 left top, 1 left
    /// bottom, 2 right top, 3 right bottom), StringValue its caption.
    /// </summary>
    public class DutDisplay : UserControl, IDutDisplay, IMCDControlsVirtualInterfaceSupport
    {
        /// <summary>
        /// Panel that holds every other part, with InnerSpace as its margin inside the control.
        /// </summary>
        private readonly Panel inner = new Panel();
        private readonly Label position = NewLabel(ContentAlignment.MiddleCenter);
        private readonly Label[] positionInfos = { NewLabel(ContentAlignment.TopLeft), NewLabel(ContentAlignment.TopRight), NewLabel(ContentAlignment.BottomLeft), NewLabel(ContentAlignment.BottomRight) };
        private readonly Label[] mainTexts = { NewLabel(ContentAlignment.MiddleLeft), NewLabel(ContentAlignment.MiddleLeft), NewLabel(ContentAlignment.MiddleLeft) };
        private readonly TextBox mainTextBox = new TextBox();
        private readonly ProgressBar progressBar = new ProgressBar();
        private readonly AutoSizeLed led = new AutoSizeLed();
        /// <summary>
        /// The first button is a check box drawn as a button; with AutoCheck off it acts like the
        /// other three until ButtonLeftTopIsCheckBox turns AutoCheck on.
        /// </summary>
        private readonly ButtonBase[] buttons = { new CheckBox { Appearance = Appearance.Button, AutoCheck = false, TextAlign = ContentAlignment.MiddleCenter }, new Button(), new Button(), new Button() };
        /// <summary>
        /// The visibility flags are kept apart from the controls' Visible property, which OnLayout
        /// sets from them on each pass.
        /// </summary>
        private readonly bool[] positionInfoVisible = { true, true, true, true };
        private readonly bool[] mainTextVisible = { true, true, true };
        private readonly bool[] buttonVisible = { true, true, true, true };
        private bool mainTextBoxVisible = true, progressBarVisible = true, ledVisible = true;
        private bool positionOuterPartIsAbsolut, autoPositionFont, autoMainFont, autoButtonFont;
        /// <summary>
        /// Defaults: the position area takes 40 % of the inner height and each corner info row 25 %
        /// of that area; each button column and the lamp take 20 % of their widths.
        /// </summary>
        private double positionOuterPartRelative = 0.25, positionPartRelative = 0.4, buttonPartRelative = 0.2, ledPart = 0.2;
        /// <summary>
        /// positionOuterPartAbsolute is the pixel height of each info row when
        /// PositionOuterPartIsAbsolut is set, and progressBarMaxHeight caps the progress bar row in
        /// pixels.
        /// </summary>
        private int positionOuterPartAbsolute = 16, innerSpace = 2, progressBarMaxHeight = 12;
        /// <summary>
        /// Index of the last clicked button, -1 until a button is clicked.
        /// </summary>
        private int clickedButton = -1;

        public DutDisplay()
        {
            Controls.Add(inner);
            inner.Controls.Add(position);
            inner.Controls.AddRange(positionInfos);
            inner.Controls.AddRange(mainTexts);
            inner.Controls.AddRange(new Control[] { mainTextBox, progressBar, led });
            inner.Controls.AddRange(buttons);
            for (int i = 0; i < buttons.Length; i++)
            {
                // Copies the loop variable: a lambda would otherwise capture the single i, which
                // is 4 after the loop, and every click would report 4.
                int index = i;
                buttons[i].Click += (sender, e) =>
                {
                    // Set before the event so that handlers reading DoubleValue or StringValue see
                    // the button just clicked.
                    clickedButton = index;
                    ButtonClick?.Invoke(sender, e);
                };
            }
            Size = new Size(240, 160);
        }

        public event System.EventHandler ButtonClick;

        private static Label NewLabel(ContentAlignment alignment)
        {
            // AutoSize is off so the bounds from OnLayout hold whatever the text is.
            return new Label { TextAlign = alignment, AutoSize = false };
        }

        /// <summary>
        /// Takes the field by ref so the same helper can write array elements such as
        /// mainTextVisible[0]. PerformLayout makes the change show at once.
        /// </summary>
        private void Relayout<T>(ref T field, T value)
        {
            field = value;
            PerformLayout();
        }

        public BorderStyle InnerBorderStyle { get => inner.BorderStyle; set => inner.BorderStyle = value; }
        public BorderStyle OuterBorderStyle { get => BorderStyle; set => BorderStyle = value; }
        /// <summary>
        /// A negative margin becomes 0.
        /// </summary>
        public int InnerSpace { get => innerSpace; set => Relayout(ref innerSpace, Math.Max(0, value)); }

        public bool MainInfo1Visible { get => mainTextVisible[0]; set => Relayout(ref mainTextVisible[0], value); }
        public bool MainInfo2Visible { get => mainTextVisible[1]; set => Relayout(ref mainTextVisible[1], value); }
        public bool MainInfo3Visible { get => mainTextVisible[2]; set => Relayout(ref mainTextVisible[2], value); }
        public bool MainTextBoxVisible { get => mainTextBoxVisible; set => Relayout(ref mainTextBoxVisible, value); }
        public bool MainProgressbarBoxVisible { get => progressBarVisible; set => Relayout(ref progressBarVisible, value); }
        public int MainProgressbarBoxMaxHeight { get => progressBarMaxHeight; set => Relayout(ref progressBarMaxHeight, value); }

        public string MainText1 { get => mainTexts[0].Text; set => mainTexts[0].Text = value; }
        public string MainText2 { get => mainTexts[1].Text; set => mainTexts[1].Text = value; }
        public string MainText3 { get => mainTexts[2].Text; set => mainTexts[2].Text = value; }
        public string MainTextBoxText { get => mainTextBox.Text; set => mainTextBox.Text = value; }
        public bool MainTextBoxTextReadOnly { get => mainTextBox.ReadOnly; set => mainTextBox.ReadOnly = value; }

        /// <summary>
        /// 0 .. 100; other values are clamped.
        /// </summary>
        public int MainProgressBarValue { get => progressBar.Value; set => progressBar.Value = Math.Max(0, Math.Min(100, value)); }

        public bool PositionInfoTopLeftVisible { get => positionInfoVisible[0]; set => Relayout(ref positionInfoVisible[0], value); }
        public bool PositionInfoTopRightVisible { get => positionInfoVisible[1]; set => Relayout(ref positionInfoVisible[1], value); }
        public bool PositionInfoBottomLeftVisible { get => positionInfoVisible[2]; set => Relayout(ref positionInfoVisible[2], value); }
        public bool PositionInfoBottomRightVisible { get => positionInfoVisible[3]; set => Relayout(ref positionInfoVisible[3], value); }

        public Color PositionTextColor { get => position.ForeColor; set => position.ForeColor = value; }
        public Color PositionInfoTopLeftTextColor { get => positionInfos[0].ForeColor; set => positionInfos[0].ForeColor = value; }
        public Color PositionInfoTopRightTextColor { get => positionInfos[1].ForeColor; set => positionInfos[1].ForeColor = value; }
        public Color PositionInfoBottomLeftTextColor { get => positionInfos[2].ForeColor; set => positionInfos[2].ForeColor = value; }
        public Color PositionInfoBottomRightTextColor { get => positionInfos[3].ForeColor; set => positionInfos[3].ForeColor = value; }
        public Color PositionColor { get => position.BackColor; set => position.BackColor = value; }
        public Color PositionInfoTopLeftColor { get => positionInfos[0].BackColor; set => positionInfos[0].BackColor = value; }
        public Color PositionInfoTopRightColor { get => positionInfos[1].BackColor; set => positionInfos[1].BackColor = value; }
        public Color PositionInfoBottomLeftColor { get => positionInfos[2].BackColor; set => positionInfos[2].BackColor = value; }
        public Color PositionInfoBottomRightColor { get => positionInfos[3].BackColor; set => positionInfos[3].BackColor = value; }

        public string PositionText { get => position.Text; set => position.Text = value; }
        public string PositionInfoTopLeftText { get => positionInfos[0].Text; set => positionInfos[0].Text = value; }
        public string PositionInfoTopRightText { get => positionInfos[1].Text; set => positionInfos[1].Text = value; }
        public string PositionInfoBottomLeftText { get => positionInfos[2].Text; set => positionInfos[2].Text = value; }
        public string PositionInfoBottomRightText { get => positionInfos[3].Text; set => positionInfos[3].Text = value; }

        public Font PositionInnerFont { get => position.Font; set => position.Font = value; }

        /// <summary>
        /// Reading returns the top left info's font, and setting gives all four infos the same
        /// font.
        /// </summary>
        public Font PositionOuterFont
        {
            get => positionInfos[0].Font;
            set => Array.ForEach(positionInfos, info => info.Font = value);
        }

        /// <summary>
        /// Fits the position fonts to their heights (so for the other Auto*Font properties).
        /// </summary>
        public bool AutoPositionFont { get => autoPositionFont; set => Relayout(ref autoPositionFont, value); }

        public double PositionOuterPartRelative { get => positionOuterPartRelative; set => Relayout(ref positionOuterPartRelative, value); }
        public double PositionPartRelative { get => positionPartRelative; set => Relayout(ref positionPartRelative, value); }
        public int PositionOuterPartAbsolute { get => positionOuterPartAbsolute; set => Relayout(ref positionOuterPartAbsolute, value); }
        public bool PositionOuterPartIsAbsolut { get => positionOuterPartIsAbsolut; set => Relayout(ref positionOuterPartIsAbsolut, value); }

        public bool PositionOuterTextCentered
        {
            // Reports only the first info's alignment. When set to false, each info goes back to
            // its own corner.
            get => positionInfos[0].TextAlign == ContentAlignment.MiddleCenter;
            set
            {
                ContentAlignment[] corners = { ContentAlignment.TopLeft, ContentAlignment.TopRight, ContentAlignment.BottomLeft, ContentAlignment.BottomRight };
                for (int i = 0; i < positionInfos.Length; i++)
                {
                    positionInfos[i].TextAlign = value ? ContentAlignment.MiddleCenter : corners[i];
                }
            }
        }

        public Font MainTextFont
        {
            get => mainTexts[0].Font;
            set => Array.ForEach(mainTexts, text => text.Font = value);
        }

        public Font MainTextBoxFont { get => mainTextBox.Font; set => mainTextBox.Font = value; }
        public bool AutoMainFont { get => autoMainFont; set => Relayout(ref autoMainFont, value); }

        public Color MainText1Color { get => mainTexts[0].BackColor; set => mainTexts[0].BackColor = value; }
        public Color MainText2Color { get => mainTexts[1].BackColor; set => mainTexts[1].BackColor = value; }
        public Color MainText3Color { get => mainTexts[2].BackColor; set => mainTexts[2].BackColor = value; }
        public Color MainTextBoxColor { get => mainTextBox.BackColor; set => mainTextBox.BackColor = value; }
        public Color MainProgressBarColor { get => progressBar.ForeColor; set => progressBar.ForeColor = value; }
        public Color MainText1TextColor { get => mainTexts[0].ForeColor; set => mainTexts[0].ForeColor = value; }
        public Color MainText2TextColor { get => mainTexts[1].ForeColor; set => mainTexts[1].ForeColor = value; }
        public Color MainText3TextColor { get => mainTexts[2].ForeColor; set => mainTexts[2].ForeColor = value; }
        public Color MainTextBoxTextColor { get => mainTextBox.ForeColor; set => mainTextBox.ForeColor = value; }

        public bool MainTextCentered
        {
            get => mainTexts[0].TextAlign == ContentAlignment.MiddleCenter;
            // Reading checks only the first text, and setting aligns all three texts alike.
            set => Array.ForEach(mainTexts, text => text.TextAlign = value ? ContentAlignment.MiddleCenter : ContentAlignment.MiddleLeft);
        }

        public bool ButtonLeftTopVisible { get => buttonVisible[0]; set => Relayout(ref buttonVisible[0], value); }
        public bool ButtonLeftBottomVisible { get => buttonVisible[1]; set => Relayout(ref buttonVisible[1], value); }
        public bool ButtonRightTopVisible { get => buttonVisible[2]; set => Relayout(ref buttonVisible[2], value); }
        public bool ButtonRightBottomVisible { get => buttonVisible[3]; set => Relayout(ref buttonVisible[3], value); }

        /// <summary>
        /// The left top button stays pressed after a click (a check box shown as button).
        /// </summary>
        public bool ButtonLeftTopIsCheckBox { get => ((CheckBox)buttons[0]).AutoCheck; set => ((CheckBox)buttons[0]).AutoCheck = value; }

        public string ButtonLeftTopText { get => buttons[0].Text; set => buttons[0].Text = value; }
        public string ButtonLeftBottomText { get => buttons[1].Text; set => buttons[1].Text = value; }
        public string ButtonRightTopText { get => buttons[2].Text; set => buttons[2].Text = value; }
        public string ButtonRightBottomText { get => buttons[3].Text; set => buttons[3].Text = value; }

        public bool AutoButtonFont { get => autoButtonFont; set => Relayout(ref autoButtonFont, value); }

        public Font ButtonFont
        {
            get => buttons[0].Font;
            set => Array.ForEach(buttons, button => button.Font = value);
        }

        public Color ButtonLeftTopTextColor { get => buttons[0].ForeColor; set => buttons[0].ForeColor = value; }
        public Color ButtonLeftBottomTextColor { get => buttons[1].ForeColor; set => buttons[1].ForeColor = value; }
        public Color ButtonRightTopTextColor { get => buttons[2].ForeColor; set => buttons[2].ForeColor = value; }
        public Color ButtonRightBottomTextColor { get => buttons[3].ForeColor; set => buttons[3].ForeColor = value; }
        public Color ButtonLeftTopColor { get => buttons[0].BackColor; set => buttons[0].BackColor = value; }
        public Color ButtonLeftBottomColor { get => buttons[1].BackColor; set => buttons[1].BackColor = value; }
        public Color ButtonRightTopColor { get => buttons[2].BackColor; set => buttons[2].BackColor = value; }
        public Color ButtonRightBottomColor { get => buttons[3].BackColor; set => buttons[3].BackColor = value; }
        public bool ButtonLeftTopTextEnabled { get => buttons[0].Enabled; set => buttons[0].Enabled = value; }
        public bool ButtonLeftBottomTextEnabled { get => buttons[1].Enabled; set => buttons[1].Enabled = value; }
        public bool ButtonRightTopTextEnabled { get => buttons[2].Enabled; set => buttons[2].Enabled = value; }
        public bool ButtonRightBottomTextEnabled { get => buttons[3].Enabled; set => buttons[3].Enabled = value; }

        /// <summary>
        /// Width of each button column as part of the display's width.
        /// </summary>
        public double ButtonPartRelative { get => buttonPartRelative; set => Relayout(ref buttonPartRelative, value); }

        public bool LedVisible { get => ledVisible; set => Relayout(ref ledVisible, value); }
        public double LedPart { get => ledPart; set => Relayout(ref ledPart, value); }
        /// <summary>
        /// Background of the lamp; its own color comes with LedType.
        /// </summary>
        public Color LedColor { get => led.BackColor; set => led.BackColor = value; }
        public AutoSizeLedType LedType { get => led.LedType; set => led.LedType = value; }
        public bool LedStretch { get => led.Stretch; set => led.Stretch = value; }

        /// <summary>
        /// The control event that triggers the virtual interface.
        /// </summary>
        public string Event => "ButtonClick";
        public string SetEvent { get; set; }
        public string SetValue { get; set; }
        public string SetString { get; set; }

        public double DoubleValue
        {
            get { return clickedButton; }
            // The value is truncated to an index, and the setter raises no click.
            set { clickedButton = (int)value; }
        }

        public string StringValue
        {
            // Empty for -1 or any index out of range, for example after DoubleValue is set to 7.
            get { return clickedButton >= 0 && clickedButton < buttons.Length ? buttons[clickedButton].Text : string.Empty; }
            // Selects the first button with that caption, so duplicate captions resolve to the
            // lowest index, and no match gives -1.
            set { clickedButton = Array.FindIndex(buttons, button => button.Text == value); }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            // Width and height are floored at 0 for a control smaller than twice the margin.
            // Example: 240 x 160 with InnerSpace 2 and no inner border leaves 236 x 156.
            inner.Bounds = new System.Drawing.Rectangle(innerSpace, innerSpace, Math.Max(0, ClientSize.Width - 2 * innerSpace), Math.Max(0, ClientSize.Height - 2 * innerSpace));
            Size size = inner.ClientSize;
            int buttonWidth = (int)(size.Width * buttonPartRelative);
            // A side keeps its full column when either of its buttons is visible, so a hidden
            // button leaves an empty space and gives no room to the middle. In the example each
            // column is 236 * 0.2 = 47 px.
            int left = buttonVisible[0] || buttonVisible[1] ? buttonWidth : 0;
            int right = buttonVisible[2] || buttonVisible[3] ? buttonWidth : 0;
            for (int i = 0; i < buttons.Length; i++)
            {
                // Buttons 0 and 1 go in the left column and 2 and 3 in the right. Odd indexes take
                // the lower half: with 156 px, y is 0 or 78 and each button is 78 px high.
                buttons[i].Bounds = new System.Drawing.Rectangle(i < 2 ? 0 : size.Width - right, i % 2 * size.Height / 2, i < 2 ? left : right, size.Height / 2);
                buttons[i].Visible = buttonVisible[i];
            }
            // The middle part between the columns is 236 - 47 - 47 = 142 px in the example.
            int width = Math.Max(0, size.Width - left - right);
            // The position area is 156 * 0.4 = 62 px high in the example.
            int positionHeight = (int)(size.Height * positionPartRelative);
            // Capped at half the position height so the top and bottom infos never overlap and the
            // center label never gets a negative height. In the example 62 * 0.25 gives 15.
            int outer = Math.Min(positionHeight / 2, positionOuterPartIsAbsolut ? positionOuterPartAbsolute : (int)(positionHeight * positionOuterPartRelative));
            for (int i = 0; i < positionInfos.Length; i++)
            {
                // Even indexes take the left half and odd indexes the right; 0 and 1 sit at the
                // top and 2 and 3 at the bottom. In the example x is 47 or 118 and y is 0 or 47,
                // each info 71 x 15.
                positionInfos[i].Bounds = new System.Drawing.Rectangle(left + i % 2 * width / 2, i < 2 ? 0 : positionHeight - outer, width / 2, outer);
                positionInfos[i].Visible = positionInfoVisible[i];
            }
            // The center label fills the space between the info rows: 142 x 32 at y 15 in the
            // example.
            position.Bounds = new System.Drawing.Rectangle(left, outer, width, positionHeight - 2 * outer);
            // The lamp takes a part of the middle width at the right, from below the position area
            // to the bottom: 142 * 0.2 = 28 px at x 161, 94 px high. A hidden lamp takes no width.
            int ledWidth = ledVisible ? (int)(width * ledPart) : 0;
            led.Bounds = new System.Drawing.Rectangle(left + width - ledWidth, positionHeight, ledWidth, size.Height - positionHeight);
            led.Visible = ledVisible;
            // Only visible rows share the height, always in the order texts, text box, progress
            // bar.
            Control[] rows = mainTexts.Where((text, i) => mainTextVisible[i]).Cast<Control>()
                .Concat(new Control[] { mainTextBox }.Where(row => mainTextBoxVisible))
                .Concat(new Control[] { progressBar }.Where(row => progressBarVisible)).ToArray();
            foreach (Control control in mainTexts.Cast<Control>().Concat(new Control[] { mainTextBox, progressBar }))
            {
                control.Visible = rows.Contains(control);
            }
            // 0 when there are no rows, to avoid dividing by zero. Five rows in 94 px get 18 px
            // each, and the progress bar is then capped at 12.
            int rowHeight = rows.Length == 0 ? 0 : (size.Height - positionHeight) / rows.Length;
            for (int i = 0; i < rows.Length; i++)
            {
                // The rows stop at the lamp's left edge: 142 - 28 = 114 px wide in the example.
                rows[i].Bounds = new System.Drawing.Rectangle(left, positionHeight + i * rowHeight, width - ledWidth, rows[i] == progressBar ? Math.Min(rowHeight, progressBarMaxHeight) : rowHeight);
            }
            if (autoPositionFont)
            {
                // Runs after the bounds are set, so the fonts fit the new heights: the 32 px
                // center label gets a 16 px font and the 15 px infos get 7.5 px.
                position.Font = FitFont(position.Font, position.Height);
                PositionOuterFont = FitFont(positionInfos[0].Font, outer);
            }
            if (autoMainFont)
            {
                // Fitted to the row height, so 18 px rows get a 9 px font.
                MainTextFont = FitFont(mainTexts[0].Font, rowHeight);
            }
            if (autoButtonFont)
            {
                // Uses a quarter of the inner height, which is half a button: 156 / 4 = 39 gives
                // 19.5 px.
                ButtonFont = FitFont(buttons[0].Font, size.Height / 4);
            }
        }

        /// <summary>
        /// The font at half the given height in pixels; the same font when that is its size already.
        /// </summary>
        private static Font FitFont(Font font, int height)
        {
            // The font is at least 4 px, so a collapsed part still gets a usable font size.
            float size = Math.Max(4, height / 2f);
            // Reusing a font whose size is within half a pixel avoids a new Font object on every
            // layout pass.
            return font.Unit == GraphicsUnit.Pixel && Math.Abs(font.Size - size) < 0.5f ? font : new Font(font.FontFamily, size, font.Style, GraphicsUnit.Pixel);
        }
    }
}
