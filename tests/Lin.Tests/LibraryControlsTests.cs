/*
 * Tests library controls and helpers: lock-rule preconditions compiled and evaluated against
 * values set on a LinBench, a context menu's visible items, the short-circuit panel's drawing,
 * mouse mapping and wheel zoom, the numeric up-down's decimal separators, two drawn shapes and an
 * XML round trip of display data. Drawing tests render a control with Draw and compare pixel
 * colours. MousePanel and InvariantUpDown subclass the controls only to reach their protected
 * handlers and private state. HoldControlKey writes into the Mono X11 keyboard state, so the zoom
 * test sets the key and always clears it again in a finally block.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LORREVEX;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.LockRules;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Visualization;
using Xunit;
using Rectangle = System.Drawing.Rectangle;

namespace Lin.Tests
{
    /// <summary>
    /// Lock rules, controls and shapes that nothing in the LIN program uses.
    /// </summary>
    public class LibraryControlsTests
    {
        /// <summary>
        /// Renders the control at its own size, so pixel (x, y) of the bitmap is client point (x,
        /// y); the caller owns the returned bitmap.
        /// </summary>
        private static Bitmap Draw(Control control)
        {
            var bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        [Fact]
        public void ConditionChecker_CompilesALockRulePreconditionOverLinNamesAndEvaluatesIt()
        {
            // The precondition names bench values in three delimiter styles (percent signs,
            // section signs and dollar signs), and all three must compile together.
            const string precondition = "%LIN 1.ID% == 17 && §LIN 1.IsMaster§ && !§LIN 2.IsMaster§ && $LIN 1.SendType$ == \"Send\"";
            var rule = new LockRuleData("Out 1", precondition, StateTransitions.LowToHigh, true, 0, false);
            Assert.True(rule.IsInitialized);
            // A rule counts as initialized only with a valid transition and a precondition that is
            // not blank; an Invalid transition or a whitespace precondition each make it false.
            Assert.False(new LockRuleData("Out 1", precondition, StateTransitions.Invalid, true, 0, false).IsInitialized);
            Assert.False(new LockRuleData("Out 1", " ", StateTransitions.Both, true, 0, false).IsInitialized);

            using (var bench = new LinBench())
            {
                ConditionChecker checker = bench.Run(() => ConditionChecker.CreateConditionChecker(bench.MainForm, rule.PreconditionCode));
                // The checker reads the value at evaluation time, so changing LIN 1.ID from 17 to
                // 18 flips the result without recompiling.
                bench.Interface.SetValue("LIN 1.ID", 17);
                Assert.True(bench.Run(() => checker.ConditionFulfilled()));
                bench.Interface.SetValue("LIN 1.ID", 18);
                Assert.False(bench.Run(() => checker.ConditionFulfilled()));
                // LastConditionCheckResult keeps the outcome of the last evaluation, here the
                // false one.
                Assert.False(checker.LastConditionCheckResult);
                Assert.True(bench.Run(() => ConditionChecker.TryToCompilePrecondition(bench.MainForm, "check", "§LIN 1.IsMaster§", out _)));

                // Two unknown names, a property that does not exist and channel 9, yield exactly
                // two errors, and the error text quotes the unknown name.
                var error = bench.Run(() => Assert.Throws<ConditionChecker.ConditionCheckerCreationException>(() => ConditionChecker.CreateConditionChecker(bench.MainForm, "%LIN 1.Nothing% > 1 && %LIN 9.ID% > 1")));
                Assert.Equal(2, error.ErrorsCount);
                Assert.Contains("\"LIN 9.ID\"", error.ErrorsText);
            }
        }

        [Fact]
        public void LockableDigitalOutputContextMenu_ShowsTheChannelPartAndTheCardPartAsAsked()
        {
            using (var menu = new LockableDigitalOutputContextMenu {ChannelName = "Channel 1", RuleHighToLowAvailable = false})
            {
                // Lists the texts of the items that are Available and not separators, in menu
                // order.
                Func<string[]> shown = () => menu.Items.Cast<ToolStripItem>().Where(i => i.Available && !(i is ToolStripSeparator)).Select(i => i.Text).ToArray();
                // With RuleHighToLowAvailable false, only the Low to High rule appears between the
                // channel name and the enable toggle.
                Assert.Equal(new[] {"Channel 1", "Lock rule Low to High", "Lock rules enabled"}, shown());
                // Hiding the channel part leaves only the card part, the enable toggle.
                menu.ChannelContextVisible = false;
                Assert.Equal(new[] {"Lock rules enabled"}, shown());
                // The last item is the enable toggle; clicking it sets LockRulesEnabledChecked.
                menu.Items.Cast<ToolStripItem>().Last().PerformClick();
                Assert.True(menu.LockRulesEnabledChecked);
                menu.ChannelContextVisible = true;
                // Hiding the card part instead removes only the enable toggle.
                menu.IOCardContextVisible = false;
                Assert.Equal(new[] {"Channel 1", "Lock rule Low to High"}, shown());
            }
        }

        /// <summary>
        /// Exposes the protected mouse handlers and reads the private rx and ry fields, which the
        /// panel updates while painting.
        /// </summary>
        private class MousePanel : LORREVEXShortCircuitPanel
        {
            public void MoveMouse(int x, int y) => OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
            public void TurnWheel(int delta) => OnMouseWheel(new HandledMouseEventArgs(MouseButtons.None, 0, 0, 0, delta));

            /// <summary>
            /// The mouse position in marker coordinates as the last paint found it.
            /// </summary>
            public PointF Mouse => new PointF(Convert.ToSingle(Field("rx")), Convert.ToSingle(Field("ry")));
            /// <summary>
            /// The field names must match the panel's private fields; if GetField finds none, it
            /// returns null and GetValue then throws a NullReferenceException.
            /// </summary>
            private object Field(string name) => typeof(LORREVEXShortCircuitPanel).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        }

        /// <summary>
        /// Holds the Control key down as Mono's X11 keyboard records it (Control.ModifierKeys).
        /// </summary>
        private static void HoldControlKey(bool down)
        {
            // This only works on Mono's WinForms with the X11 driver; the key state table is
            // static, so a key left down affects later tests.
            Type driver = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            object keyboard = driver.GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var keys = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(keyboard);
            // The high bit 0x80 marks the key as pressed in the table that Control.ModifierKeys
            // reads.
            keys[(int)Keys.ControlKey] = (byte)(down ? 0x80 : 0);
        }

        [Fact]
        public void ShortCircuitPanel_DrawsTurnedMarkersOnTheZoomedImageMapsTheMouseBackAndZoomsWithTheWheel()
        {
            // The image (portrait, like the turned ranges) is zoomed by 2 and centred: x 100..300.
            var panel = new MousePanel
            {
                Size = new Size(400, 400), BackgroundImage = new Bitmap(100, 200), BackgroundImageLayout = ImageLayout.Zoom,
                XRange = 200, YRange = 100, RotateFlip = ShortCircuitRotateFlipType.Rotate90FlipNone, ShowMouseLocation = true, FlashInterval = 0
            };
            panel.ShortCircuitMarkers.Add(new ShortCircuitMarker {X = 150, Y = 25, Width = 10, Height = 10, MarkerType = ShortCircuitMarkerType.Rectangle, FillColor = Color.Red, BorderColor = Color.Red});
            // Turned by 90°, (150, 25) lies at (100 - 25, 150) of 100 x 200 range units.
            Assert.Equal(Color.Red.ToArgb(), Draw(panel).GetPixel(250, 300).ToArgb());
            // Mouse is only updated by a paint, so every move is followed by Draw before it is
            // read.
            panel.MoveMouse(250, 300);
            Draw(panel);
            Assert.Equal(new PointF(150, 25), panel.Mouse);
            // Under every turn and flip the mouse on the marker's centre maps back to the marker.
            foreach (ShortCircuitRotateFlipType turn in Enum.GetValues(typeof(ShortCircuitRotateFlipType)))
            {
                panel.RotateFlip = turn;
                Bitmap drawn = Draw(panel);
                // Samples every fourth pixel of the 400 x 400 drawing (100 x 100 samples) and
                // averages the red ones to estimate the marker's drawn centre; with no red pixel,
                // Average would throw.
                Point[] red = Enumerable.Range(0, 100).SelectMany(x => Enumerable.Range(0, 100).Select(y => new Point(x * 4, y * 4)))
                    .Where(p => drawn.GetPixel(p.X, p.Y).ToArgb() == Color.Red.ToArgb()).ToArray();
                panel.MoveMouse((int)red.Average(p => p.X), (int)red.Average(p => p.Y));
                Draw(panel);
                // The two-unit tolerance absorbs the four-pixel sampling step, which is two range
                // units at zoom 2.
                Assert.InRange(panel.Mouse.X, 148, 152);
                Assert.InRange(panel.Mouse.Y, 23, 27);
            }

            var form = new Form {ClientSize = new Size(400, 400), AutoScroll = true};
            panel.Dock = DockStyle.Fill;
            form.Controls.Add(panel);
            // The wheel zooms only while Control is held; the form with AutoScroll gives the
            // undocked, enlarged panel a scrolling parent.
            HoldControlKey(true);
            try
            {
                // One notch of 120 grows the panel from 400 to 500 pixels each way and undocks it;
                // the opposite notch docks it to Fill again.
                panel.TurnWheel(120);
                Assert.Equal(new Size(500, 500), panel.Size);
                Assert.Equal(DockStyle.None, panel.Dock);
                panel.TurnWheel(-120);
                Assert.Equal(DockStyle.Fill, panel.Dock);
            }
            finally
            {
                HoldControlKey(false);
                form.Dispose();
            }

            // Layout None: the 100 x 100 range covers the image at its own size; a click-added
            // marker takes the mouse position while the position is not shown.
            var image = new Bitmap(100, 100);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.Blue);
            }
            // The white BackColor shows outside the 100 x 100 image, and range units equal pixels,
            // so the marker at (75, 75) is drawn at pixel (75, 75).
            var plain = new MousePanel {Size = new Size(400, 400), BackColor = Color.White, BackgroundImage = image, BackgroundImageLayout = ImageLayout.None, AddMarkerViaMouseClick = true, FlashInterval = 0};
            plain.ShortCircuitMarkers.Add(new ShortCircuitMarker {X = 75, Y = 75, Width = 10, Height = 10, MarkerType = ShortCircuitMarkerType.Rectangle, FillColor = Color.Red, BorderColor = Color.Red});
            Bitmap none = Draw(plain);
            Assert.Equal(Color.Blue.ToArgb(), none.GetPixel(25, 25).ToArgb());
            Assert.Equal(Color.White.ToArgb(), none.GetPixel(200, 200).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), none.GetPixel(75, 75).ToArgb());
            plain.MoveMouse(40, 60);
            Draw(plain);
            Assert.Equal(new PointF(40, 60), plain.Mouse);
        }

        private class InvariantUpDown : LORREVEXNumericUpDownInvariant
        {
            /// <summary>
            /// The inner TextBox is found as the single TextBox child of the control.
            /// </summary>
            public TextBox TextBox => Controls.OfType<TextBox>().Single();

            /// <summary>
            /// Mimics a typed key: the control's key handler goes first, and only a key it leaves
            /// unhandled is inserted at the selection.
            /// </summary>
            public void Type(char key)
            {
                var e = new KeyPressEventArgs(key);
                OnTextBoxKeyPress(TextBox, e);
                if (!e.Handled) TextBox.SelectedText = key.ToString();
            }

            /// <summary>
            /// What leaving the field does: the text becomes the value.
            /// </summary>
            public decimal Leave()
            {
                // ValidateEditText parses the text into Value, as leaving the field would.
                ValidateEditText();
                return Value;
            }
        }

        [Fact]
        public void NumericUpDownInvariant_AcceptsCommaAndPointAsTheDecimalSeparator()
        {
            // The culture belongs to the thread, so it is saved here and restored in finally;
            // otherwise later tests on this thread would run under de-DE.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            using (var upDown = new InvariantUpDown {DecimalPlaces = 2, Maximum = 100})
            {
                try
                {
                    Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                    // Under the invariant culture a comma set as text is replaced by a point, and
                    // the value parses as 1.5.
                    upDown.TextBox.Text = "1,5";
                    Assert.Equal("1.5", upDown.TextBox.Text);
                    Assert.Equal(1.5m, upDown.Leave());
                    upDown.TextBox.Text = "12.3";
                    upDown.TextBox.Select(1, 0);
                    // Typing a comma after the 1 in 12.3 yields 1.23: the separator is placed at
                    // the caret as a point, the old point is gone, and the caret sits just after
                    // the new separator, at index 2.
                    upDown.Type(',');
                    Assert.Equal("1.23", upDown.TextBox.Text);
                    Assert.Equal(2, upDown.TextBox.SelectionStart);

                    // In de-DE the separator is the comma, so a point becomes a comma and the
                    // value is still 2.5.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                    upDown.TextBox.Text = "2.5";
                    Assert.Equal("2,5", upDown.TextBox.Text);
                    Assert.Equal(2.5m, upDown.Leave());
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }
            }
        }

        [Fact]
        public void RoundedRectangle_DrawsItsFillWithTransparencyItsBorderAndRoundCorners()
        {
            using (var shape = new RoundedRectangle {Size = new Size(60, 40), FillColor = Color.Blue, FillTransparency = 40, BorderColor = Color.Red, BorderWidth = 3, CornerSize = 20})
            using (var background = new Panel {BackColor = Color.White, Controls = {shape}})
            {
                // The shape sits in a white panel, so the fill blends with white: each channel is
                // 0.6 times blue plus 0.4 times 255, giving 102 for red and green and 255 for
                // blue.
                Bitmap bitmap = Draw(shape);
                // 40 % transparent blue on the white background.
                Assert.Equal(Color.FromArgb(102, 102, 255).ToArgb(), bitmap.GetPixel(30, 20).ToArgb());
                // The three-pixel border covers pixel 1 on the left and top edges at mid-height
                // and mid-width, but pixel (1, 1) lies outside the rounded corner of size 20.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(1, 20).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(30, 1).ToArgb());
                Assert.NotEqual(Color.Red.ToArgb(), bitmap.GetPixel(1, 1).ToArgb());
                // Without the fill, the centre no longer shows the blended blue.
                shape.Fill = false;
                Assert.NotEqual(Color.FromArgb(102, 102, 255).ToArgb(), Draw(shape).GetPixel(30, 20).ToArgb());
            }
        }

        [Fact]
        public void DisplayLine_IsDrawnByThePolygonDisplayBetweenItsAxisValues()
        {
            // At 101 x 51 pixels, x from -1 to 1 gives 50 pixels per unit and y from 0 to 10 gives
            // 5 per unit, so the line from (-1, 5) to (0, 5) covers x 0 to 50 on row 25.
            using (var display = new PolygonDisplay {Size = new Size(101, 51), XMin = -1, XMax = 1, YMin = 0, YMax = 10})
            {
                display.Lines.Add(new DisplayLine {Start = new PointF(-1, 5), End = new PointF(0, 5), LineColor = Color.Red});
                Bitmap bitmap = Draw(display);
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(25, 25).ToArgb());
                // Pixel 75 lies beyond the line's end at x = 0, so it shows black instead.
                Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(75, 25).ToArgb());
            }
        }

        [Fact]
        public void PolygonDisplayExportData_XmlRoundTripKeepsPolygonsMarkersLinesLabelsAndAxes()
        {
            var data = new PolygonDisplayExportData
            {
                Polygons = new[] {new Polygon {Points = new[] {new PointF(0, 0), new PointF(1, 0.5f)}, LineColor = Color.Red, DrawMarkers = true, Text = "zone"}},
                Markers = new[] {new Marker {X = 0.25f, Y = 0.75f, MarkerStyle = MarkerStyle.Circle, FillColor = Color.Green, Text = "M1"}},
                Lines = new[] {new DisplayLine {Start = new PointF(0, 1), End = new PointF(2, 3), LineColor = Color.Blue, LineWidth = 2}},
                Labels = new[] {new Marker {Text = "label", TextFont = new Font("DejaVu Sans", 12, FontStyle.Bold)}},
                XMin = -1, XMax = 2, YMin = -3, YMax = 4
            };
            string xml = data.SaveToString();
            var loaded = (PolygonDisplayExportData)OptionsBase.LoadFromString(xml, typeof(PolygonDisplayExportData));
            // Saving the loaded copy gives the same XML, so every serialized member survives the
            // round trip; the checks after this one test single values.
            Assert.Equal(xml, loaded.SaveToString());
            Assert.Equal(new[] {-1f, 2, -3, 4}, new[] {loaded.XMin, loaded.XMax, loaded.YMin, loaded.YMax});
            Assert.Equal(data.Polygons[0].Points, loaded.Polygons[0].Points);
            // LineColor is not a Color itself and is converted with an explicit cast before
            // comparing.
            Assert.Equal(Color.Red.ToArgb(), ((Color)loaded.Polygons[0].LineColor).ToArgb());
            Assert.Equal(MarkerStyle.Circle, loaded.Markers[0].MarkerStyle);
            Assert.Equal(new PointF(2, 3), loaded.Lines[0].End);
            Assert.Equal(Color.Blue.ToArgb(), ((Color)loaded.Lines[0].LineColor).ToArgb());
            // The font is kept in a wrapper whose FontValue rebuilds a Font with the saved size.
            Assert.Equal(12, loaded.Labels[0].TextFont.FontValue.Size);
        }
    }
}
