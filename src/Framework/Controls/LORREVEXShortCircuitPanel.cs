/*
 * Draws a background image and a list of markers inside a coordinate box of XRange by YRange
 * units, which OnPaint maps onto the client area according to BackgroundImageLayout and an
 * optional rotate/flip. Marker positions are shifted by XOffset/YOffset, given as percentages of
 * the ranges, and then turned by RotateAndFlipPoint. RetransformPointFromMouseLocation applies the
 * inverse, so a pointer read back through the paint transform lands in the same marker
 * coordinates. That position, stored in rx/ry during paint, is what a Shift+Ctrl+Alt left click
 * adds as a new marker. A timer toggles a blink phase for flashing markers, and Ctrl+wheel zooms
 * by resizing the panel inside an auto-scrolling parent.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

#pragma warning disable RCS1059 // Avoid locking on publicly accessible instance.

namespace LORREVEX.Framework.Controls
{
    [ToolboxBitmap(typeof(PictureBox))]
    public class LORREVEXShortCircuitPanel : LORREVEXPanel
    {
        /// <summary>
        /// Offsets are percentages of the matching range: with XRange 100 and XOffset 10, every
        /// marker moves 10 units along X before it is turned.
        /// </summary>
        private double xOffset;
        private double yOffset;
        /// <summary>
        /// Size of the coordinate box in world units; OnPaint maps 0..XRange and 0..YRange onto the
        /// layout area, dividing by both.
        /// </summary>
        private double xRange;
        private double yRange;
        private int flashInterval;
        private Image backgroundImage;
        private ShortCircuitMarkerList shortCircuitMarkers;
        private readonly Timer timer;
        /// <summary>
        /// Blink phase: true hides Normal-mode flashing markers, false hides Inverse-mode ones.
        /// </summary>
        private bool timerFlag;
        private ShortCircuitRotateFlipType rotateFlipBackgroundImage;
        private ShortCircuitRotateFlipType rotateFlip;
        /// <summary>
        /// Last pointer position in client pixels; OnPaint reads it only while mouseInControl is
        /// true.
        /// </summary>
        private Point mouseLocation;
        private bool showMouseLocation;
        private bool mouseInControl;
        /// <summary>
        /// Latched to true the first time the parent layout allows zooming; after that the layout
        /// checks in OnMouseWheel are skipped.
        /// </summary>
        private bool mouseWheelEnabled;
        /// <summary>
        /// Pointer position in marker coordinates, written only by a paint in which the pointer was
        /// inside the coordinate box, so a click outside that box reuses the previous value.
        /// </summary>
        private double rx;
        private double ry;
        private bool addMarkerViaMouseClick;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public LORREVEXShortCircuitPanel()
        {
            // ResizeRedraw matters because every paint transform depends on the client size.
            SetStyle(
                ControlStyles.OptimizedDoubleBuffer |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.UserPaint |
                ControlStyles.SupportsTransparentBackColor |
                ControlStyles.Selectable,
                true);

            this.yRange = 100;
            this.xRange = 100;
            this.xOffset = 0;
            this.yOffset = 0;
            // The timer must exist before FlashInterval is set, since that setter enables it; 1000
            // ms starts blinking at once.
            this.timer = new Timer();
            this.timer.Tick += this.TimerTick;
            this.FlashInterval = 1000;
            this.showMouseLocation = false;
            this.rotateFlip = ShortCircuitRotateFlipType.RotateNoneFlipNone;
            this.rotateFlipBackgroundImage = ShortCircuitRotateFlipType.RotateNoneFlipNone;
            // Going through the property attaches the list to this panel via SetParent and leaves
            // a non-null list for TimerTick and OnPaint to enumerate.
            this.ShortCircuitMarkers = new ShortCircuitMarkerList();
            this.Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button == MouseButtons.Left)
            {
                this.Focus();

                // A marker is added only on a left click while Shift, Control and Alt are all
                // held, and rx/ry come from the last paint with the mouse over the image.
                if (this.addMarkerViaMouseClick && ModifierKeys == (Keys.Shift | Keys.Control | Keys.Alt))
                {
                    if (this.showMouseLocation || this.addMarkerViaMouseClick)
                    {
                        var newMarker = new ShortCircuitMarker();

                        // rx/ry already have the offset and turn undone, so the new marker is
                        // drawn right under the pointer.
                        newMarker.X = this.rx;
                        newMarker.Y = this.ry;

                        // A new marker copies the size, colors, border, shape, caption layout and
                        // font of the last marker in the list. Caption text, flash mode and
                        // Enabled are not copied, and the first marker keeps the
                        // ShortCircuitMarker defaults.
                        if (this.ShortCircuitMarkers.Count > 0)
                        {
                            var lastCount = this.ShortCircuitMarkers.Count - 1;

                            newMarker.Height = this.ShortCircuitMarkers[lastCount].Height;
                            newMarker.Width = this.ShortCircuitMarkers[lastCount].Width;
                            newMarker.BorderColor = this.ShortCircuitMarkers[lastCount].BorderColor;
                            newMarker.BorderSize = this.ShortCircuitMarkers[lastCount].BorderSize;
                            newMarker.FillColor = this.ShortCircuitMarkers[lastCount].FillColor;
                            newMarker.CornerRadius = this.ShortCircuitMarkers[lastCount].CornerRadius;
                            newMarker.MarkerType = this.ShortCircuitMarkers[lastCount].MarkerType;
                            newMarker.CaptionAlignment = this.ShortCircuitMarkers[lastCount].CaptionAlignment;
                            newMarker.CaptionColor = this.ShortCircuitMarkers[lastCount].CaptionColor;
                            newMarker.CaptionDistanceX = this.ShortCircuitMarkers[lastCount].CaptionDistanceX;
                            newMarker.CaptionDistanceY = this.ShortCircuitMarkers[lastCount].CaptionDistanceY;
                            newMarker.CaptionLineAlignment = this.ShortCircuitMarkers[lastCount].CaptionLineAlignment;
                            newMarker.Font = this.ShortCircuitMarkers[lastCount].Font;
                        }

                        this.ShortCircuitMarkers.Add(newMarker);
                    }
                }
            }
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            this.mouseInControl = true;
            this.mouseLocation = e.Location;

            // Only the readout and the marker-adding mode use the pointer position in paint, so
            // other moves cause no repaint.
            if (this.showMouseLocation || this.addMarkerViaMouseClick)
            {
                this.Invalidate();
            }
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this.mouseInControl = false;

            // Repaints so the readout disappears, since paint draws it only while the pointer is
            // inside.
            if (this.showMouseLocation || this.addMarkerViaMouseClick)
            {
                this.Invalidate();
            }
        }
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            // Zoom reacts to Ctrl alone; any other modifier combination leaves the event
            // untouched.
            if (ModifierKeys == Keys.Control)
            {
                // Zoom is allowed only when the panel is docked Fill as the sole child of a Panel
                // or Form with AutoScroll on, so a grown panel can be scrolled. Each failed check
                // returns without marking the event handled.
                if (!this.mouseWheelEnabled)
                {
                    if (this.Dock != DockStyle.Fill)
                    {
                        return;
                    }

                    if (this.Parent.Controls.Count != 1)
                    {
                        return;
                    }

                    if (this.Parent is Panel panel)
                    {
                        if (!panel.AutoScroll)
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (this.Parent is Form form)
                        {
                            if (!form.AutoScroll)
                            {
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }

                    this.mouseWheelEnabled = true;
                }

                // While docked Fill the panel already fits the parent, so a downward notch does
                // nothing; otherwise each notch scales the size by 1.25.
                if (this.Dock != DockStyle.Fill || e.Delta >= 0)
                {
                    var oldSize = this.Size;

                    // Undocking pins the panel at the parent's origin so it can grow past the
                    // client area and be scrolled.
                    if (this.Dock != DockStyle.None)
                    {
                        this.Dock = DockStyle.None;
                        this.Location = new Point(0, 0);
                    }

                    if (e.Delta > 0)
                    {
                        // Growth stops once either side exceeds 10000 px; sizes truncate, e.g. 801
                        // x 600 becomes 1001 x 750.
                        if (oldSize.Width <= 10000 && oldSize.Height <= 10000)
                        {
                            this.Size = new Size((int)(oldSize.Width * 1.25), (int)(oldSize.Height * 1.25));
                        }
                    }
                    else
                    {
                        this.Size = new Size((int)(oldSize.Width / 1.25), (int)(oldSize.Height / 1.25));
                    }

                    // Once the panel fits the parent's client area it is docked Fill again, e.g.
                    // 1000 x 750 shrunk to 800 x 600 in an 800 x 600 client, which also ends
                    // further shrinking.
                    if (this.Size.Width <= this.Parent.ClientSize.Width && this.Size.Height <= this.Parent.ClientSize.Height)
                    {
                        this.Dock = DockStyle.Fill;
                    }
                }

                ((System.Windows.Forms.HandledMouseEventArgs)e).Handled = true;
            }
        }
        private void TimerTick(Object sender, EventArgs e)
        {
            try
            {
                // Each tick flips the blink phase; a repaint is requested only if some marker
                // flashes, and one request is enough, hence the break.
                this.timerFlag = !this.timerFlag;

                foreach (ShortCircuitMarker shortCircuitMarker in this.shortCircuitMarkers)
                {
                    if (shortCircuitMarker.FlashMode != ShortCircuitMarkerFlashingMode.None)
                    {
                        this.Invalidate();
                        break;
                    }
                }
            }
            catch
            {
            }
        }
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // The timer is created and owned by this control, so it is disposed here with it.
                this.timer.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Gibt die Liste mit den Markern zurück
        /// </summary>
        public ShortCircuitMarkerList ShortCircuitMarkers
        {
            get
            {
                return this.shortCircuitMarkers;
            }
            set
            {
                // The new list is attached at once via SetParent, so assigning null throws a
                // NullReferenceException here.
                this.shortCircuitMarkers = value;
                this.shortCircuitMarkers.SetParent(this);
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gibt das Offset auf der X-Achse der Hintergrundgrafik an
        /// </summary>
        public Double XOffset
        {
            get
            {
                return this.xOffset;
            }
            set
            {
                this.xOffset = value;
                this.Invalidate();
            }
        }
        /// <summary>
        /// Gibt das Offset auf der Y-Achse der Hintergrundgrafik an 
        /// </summary>
        public Double YOffset
        {
            get
            {
                return this.yOffset;
            }
            set
            {
                this.yOffset = value;
                this.Invalidate();
            }
        }
        /// <summary>
        /// Gibt die X-Range der gezeichneten Marker bezogen auf die Hintergrundgrafik an 
        /// </summary>
        public Double XRange
        {
            get
            {
                return this.xRange;
            }
            set
            {
                // Marker X/Y values are not rescaled, so changing a range moves markers relative
                // to the image.
                this.xRange = value;
                this.Invalidate();
            }
        }
        /// <summary>
        /// Gibt den Y-Range der gezeichneten Marker bezogen auf die Hintergrundgrafik an 
        /// </summary>
        public Double YRange
        {
            get
            {
                return this.yRange;
            }
            set
            {
                this.yRange = value;
                this.Invalidate();
            }
        }
        /// <summary>
        /// Gibt die Blinkgeschwindigkeit der Marker an, die Ein/Aus Blinken eingestellt haben
        /// </summary>
        public Int32 FlashInterval
        {
            get
            {
                return this.flashInterval;
            }
            set
            {
                this.flashInterval = value;

                // A value of zero or less stops the timer and leaves timerFlag as it was, so
                // flashing markers stay in their current phase.
                if (this.flashInterval > 0)
                {
                    this.timer.Enabled = true;
                    this.timer.Interval = this.flashInterval;
                }
                else
                {
                    this.timer.Enabled = false;
                }
            }
        }
        /// <summary>
        /// Gibt die Hintergrundgrafik an
        /// </summary>
        public Image BackgroundImage
        {
            get
            {
                return this.backgroundImage;
            }
            set
            {
                // OnPaint draws this image itself into the coordinate box, taking only the layout
                // from the inherited BackgroundImageLayout.
                this.backgroundImage = value;
                this.Invalidate();
            }
        }
        /// <summary>
        /// Gibt die Dreh-/Spiegeltransformation der Hintergrundgrafik an
        /// </summary>
        public ShortCircuitRotateFlipType RotateFlipBackgroundImage
        {
            get
            {
                return this.rotateFlipBackgroundImage;
            }
            set
            {
                this.rotateFlipBackgroundImage = value;
                this.Invalidate();
            }
        }
        /// <summary>
        /// Gibt die Dreh-/Spiegeltransformation der Marker an
        /// </summary>
        public ShortCircuitRotateFlipType RotateFlip
        {
            get
            {
                return this.rotateFlip;
            }
            set
            {
                this.rotateFlip = value;
                this.Invalidate();
            }
        }
        /// <summary>
        /// Gibt an ob der Marker des Mauscursors angezeigt wird
        /// </summary>
        public Boolean ShowMouseLocation
        {
            get
            {
                return this.showMouseLocation;
            }
            set
            {
                // Repaints at once so turning the readout off removes text already drawn.
                this.showMouseLocation = value;
                this.Invalidate();
            }
        }
        /// <summary>
        /// Gibt an ob ein Marker bei Mausklick erstellt werden soll
        /// </summary>
        public Boolean AddMarkerViaMouseClick
        {
            get
            {
                return this.addMarkerViaMouseClick;
            }
            set
            {
                // Unlike the other setters this does not repaint; rx/ry start updating after the
                // next repaint, which a mouse move triggers.
                this.addMarkerViaMouseClick = value;
            }
        }
                
        /// <summary>
        /// Spiegelt und dreht die im Hintergrund gezeichnete grafik.
        /// </summary>
        /// <returns></returns>
        private Image RotateFlipImage()
        {
            Image myImage;

            if (this.backgroundImage != null)
            {
                if (this.rotateFlipBackgroundImage == ShortCircuitRotateFlipType.RotateNoneFlipNone)
                {
                    myImage = this.backgroundImage;
                }
                else
                {
                    // The stored image stays untouched; the caller owns the rotated clone, and
                    // OnPaint disposes it by comparing references.
                    myImage = (Image)this.backgroundImage.Clone();

                    var value = (Int32)this.rotateFlipBackgroundImage;

                    // Values of 10 or more are reduced by 10 before the cast to RotateFlipType, so
                    // each such member turns the image like the member 10 below it.
                    if (value >= 10)
                    {
                        value -= 10;
                    }

                    myImage.RotateFlip((RotateFlipType)value);
                }
            }
            else
            {
                myImage = null;
            }

            return myImage;
        }
        /// <summary>
        /// Hauptzeichenroutine
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            try
            {
                e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

                var myRangeX = this.xRange;
                var myRangeY = this.yRange;

                // The box size is swapped for 90 and 270 degree turns, e.g. XRange 100 and YRange
                // 50 give a box 50 wide and 100 high under Rotate90FlipNone.
                RotateAndFlipRange(ref myRangeX, ref myRangeY, this.rotateFlip);

                // Defaults to 1 x 1 without an image, so the layout scales below reduce to the
                // range mapping and client size alone.
                var imageWith = 1; 
                var imageHeight = 1;
                                
                var myImage = RotateFlipImage();

                if (myImage != null)
                {
                    imageWith = myImage.Width;
                    imageHeight = myImage.Height;
                }

                // Graphics transform calls prepend by default, so a translation issued first is in
                // pixels while later scales act on world coordinates and multiply together, e.g.
                // imageWidth / range pixels per unit.
                switch (this.BackgroundImageLayout)
                {
                    case ImageLayout.None:
                    // Tile is handled like None, so the image is drawn once rather than repeated.
                    case ImageLayout.Tile:
                        {
                            // For None and Tile the range box maps onto the image at its own size;
                            // without an image one range unit stays one pixel.
                            e.Graphics.ScaleTransform(imageWith, imageHeight);
                            if (myImage != null)
                            {
                                e.Graphics.ScaleTransform((float)(1d / myRangeX), (float)(1d / myRangeY));
                            }
                            break;
                        }
                    case ImageLayout.Zoom:
                        {
                            // Example: client 400 x 300, image 200 x 100 and ranges 100 x 100 give
                            // a ratio of 2 and offsets 0 and 50, so 4 px per unit in X and 2 in Y.
                            // Without an image the box becomes a centered square with the smaller
                            // client side.
                            float zoomRatioX = (float)this.ClientRectangle.Width / imageWith;
                            float zoomRatioY = (float)this.ClientRectangle.Height / imageHeight;

                            float zoomRatio = Math.Min(zoomRatioX, zoomRatioY);

                            float zoomImageWidth = zoomRatio * imageWith;
                            float zoomImageHeight = zoomRatio * imageHeight;

                            float widthOffset = (this.ClientRectangle.Width - zoomImageWidth) / 2;
                            float heightOffset = (this.ClientRectangle.Height - zoomImageHeight) / 2;

                            e.Graphics.TranslateTransform(widthOffset, heightOffset);

                            e.Graphics.ScaleTransform(imageWith, imageHeight);

                            e.Graphics.ScaleTransform(zoomRatio, zoomRatio);

                            e.Graphics.ScaleTransform(
                                (float)(1d / myRangeX),
                                (float)(1d / myRangeY));
                            break;
                        }
                    case ImageLayout.Center:
                        {
                            // The shift is clamped at zero, so an image larger than the client
                            // starts at the top-left corner; the scaling then matches None.
                            e.Graphics.TranslateTransform(
                                Math.Max(0f, (this.ClientRectangle.Width - imageWith) / 2f),
                                Math.Max(0f, (this.ClientRectangle.Height - imageHeight) / 2f));

                            e.Graphics.ScaleTransform(imageWith, imageHeight);
                            
                            e.Graphics.ScaleTransform(
                                (float)(1d / myRangeX),
                                (float)(1d / myRangeY));
                            break;
                        }
                    case ImageLayout.Stretch:
                        {
                            // Stretch fills the whole client area with the box, ignoring the
                            // image's aspect ratio.
                            e.Graphics.ScaleTransform(this.ClientRectangle.Width, this.ClientRectangle.Height);
                            e.Graphics.ScaleTransform(
                                (float)(1d / myRangeX),
                                (float)(1d / myRangeY));
                            break;
                        }
                }

                if (myImage != null)
                {
                    // The image fills the coordinate box exactly, because the transform maps
                    // 0..range onto the layout area.
                    e.Graphics.DrawImage(myImage, new RectangleF(0, 0, (float)myRangeX, (float)myRangeY));
                    if (myImage != this.backgroundImage)
                    {
                        myImage.Dispose();
                    }
                }

                // Markers receive the unswapped ranges; RotateAndFlipPoint and RotateAndFlipRange
                // do the turning per marker.
                DrawMarkers(e.Graphics, this.ShortCircuitMarkers, this.timerFlag, this.xOffset, this.yOffset, this.yRange, this.xRange, this.rotateFlip);

                if (this.mouseInControl)
                {
                    if (this.showMouseLocation || this.addMarkerViaMouseClick)
                    {
                        double x = this.mouseLocation.X;
                        double y = this.mouseLocation.Y;

                        var myP1 = new PointF((float)x, (float)y);
                        var myMP = new PointF[] { myP1 };

                        // Mapping device to world turns the mouse pixel into range units using the
                        // transform just built: its inverse, as libgdiplus has no TransformPoints
                        // from device to world space.
                        using (Matrix deviceToWorld = e.Graphics.Transform)
                        {
                            deviceToWorld.Invert();
                            deviceToWorld.TransformPoints(myMP);
                        }

                        x = myMP[0].X;
                        y = myMP[0].Y;

                        // World coordinates outside 0..range mean the pointer is beyond the image
                        // area, e.g. in the margins left by Zoom.
                        if (y >= 0 && x >= 0)
                        {
                            if (y <= myRangeY && x <= myRangeX)
                            {
                                // Example with no turn, XRange 100 and XOffset 10: a box x of 50
                                // gives rx 40.
                                RetransformPointFromMouseLocation(x, y, out this.rx, out this.ry);

                                //Retransformiert
                                e.Graphics.ResetTransform();

                                // The transform has been reset, so the readout is drawn in pixels,
                                // aligned by Far to the bottom-right corner.
                                if (this.showMouseLocation)
                                {
                                    using (var myBrush = new SolidBrush(this.ForeColor))
                                    {
                                        e.Graphics.DrawString($"X: {rx:0.00}; Y: {ry:0.00}", this.Font, myBrush, (float)this.ClientRectangle.Width, (float)this.ClientRectangle.Height, new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Far });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while painting shows as red text at the top-left in pixels; the
                // reset discards the partly built transform first.
                e.Graphics.ResetTransform();
                e.Graphics.DrawString(ex.Message, this.Font, Brushes.Red, 10, 10);
            }
        }       
        private void RetransformPointFromMouseLocation(double tx, double ty, out double rx, out double ry)
        {
            // Each case applies the inverse of the marker transform, e.g. a 90 degree turn is
            // undone with 270; the turned frame has the ranges swapped, so those cases pass them
            // swapped.
            switch (this.rotateFlip)
            {
                case ShortCircuitRotateFlipType.Rotate90FlipNone:
                case ShortCircuitRotateFlipType.Rotate270FlipXY:
                    RotateAndFlipPoint(ref tx, ref ty, ShortCircuitRotateFlipType.Rotate270FlipNone, this.xRange, this.yRange);
                    break;
                case ShortCircuitRotateFlipType.Rotate180FlipNone:
                case ShortCircuitRotateFlipType.RotateNoneFlipXY:
                    RotateAndFlipPoint(ref tx, ref ty, ShortCircuitRotateFlipType.Rotate180FlipNone, this.yRange, this.xRange);
                    break;
                case ShortCircuitRotateFlipType.Rotate270FlipNone:
                case ShortCircuitRotateFlipType.Rotate90FlipXY:
                    RotateAndFlipPoint(ref tx, ref ty, ShortCircuitRotateFlipType.Rotate90FlipNone, this.xRange, this.yRange);
                    break;
                case ShortCircuitRotateFlipType.RotateNoneFlipX:
                case ShortCircuitRotateFlipType.Rotate180FlipY:
                    RotateAndFlipPoint(ref tx, ref ty, ShortCircuitRotateFlipType.RotateNoneFlipX, this.yRange, this.xRange);
                    break;
                case ShortCircuitRotateFlipType.Rotate180FlipX:
                case ShortCircuitRotateFlipType.RotateNoneFlipY:
                    RotateAndFlipPoint(ref tx, ref ty, ShortCircuitRotateFlipType.RotateNoneFlipY, this.yRange, this.xRange);
                    break;
                case ShortCircuitRotateFlipType.Rotate90FlipX:
                case ShortCircuitRotateFlipType.Rotate270FlipY:
                    RotateAndFlipPoint(ref tx, ref ty, ShortCircuitRotateFlipType.Rotate270FlipY, this.yRange, this.xRange);
                    break;
                case ShortCircuitRotateFlipType.Rotate270FlipX:
                case ShortCircuitRotateFlipType.Rotate90FlipY:
                    RotateAndFlipPoint(ref tx, ref ty, ShortCircuitRotateFlipType.Rotate270FlipX, this.xRange, this.yRange);
                    break;
                case ShortCircuitRotateFlipType.RotateNoneFlipNone:
                case ShortCircuitRotateFlipType.Rotate180FlipXY:
                    RotateAndFlipPoint(ref tx, ref ty, ShortCircuitRotateFlipType.RotateNoneFlipNone, this.yRange, this.xRange);
                    break;
            }

            // The offsets are subtracted after the turn is undone, mirroring DrawMarkers, which
            // adds them before turning.
            rx = tx - (this.xRange * this.xOffset) / 100d;
            ry = ty - (this.yRange * this.yOffset) / 100d;
        }
        private static void DrawMarkers(
            Graphics graphics, 
            ShortCircuitMarkerList shortCircuitMarkerList, 
            Boolean timerFlag, 
            Double xOffset, 
            Double yOffset, 
            Double yRange, 
            Double xRange,
            ShortCircuitRotateFlipType rotateFlipMarkers)
        {
            foreach (ShortCircuitMarker shortCircuitMarker in shortCircuitMarkerList)
            {
                if (shortCircuitMarker.Enabled)
                {
                    // Normal and Inverse markers are hidden in opposite blink phases, so they
                    // alternate; any other flash mode is drawn in both phases.
                    if (
                        timerFlag && shortCircuitMarker.FlashMode == ShortCircuitMarkerFlashingMode.Normal ||
                        !timerFlag && shortCircuitMarker.FlashMode == ShortCircuitMarkerFlashingMode.Inverse)
                    {
                        continue;
                    }

                    // Marker X/Y is the centre, so the shape below is placed half its size up and
                    // left of the turned point.
                    var mx = shortCircuitMarker.X;
                    var my = shortCircuitMarker.Y;

                    mx = mx + (xOffset * xRange) / 100d;
                    my = my + (yOffset * yRange) / 100d;

                    // The turn uses the unswapped ranges, so the point lands inside the swapped
                    // box that OnPaint set up.
                    RotateAndFlipPoint(ref mx, ref my, rotateFlipMarkers, yRange, xRange);

                    var mwidth = shortCircuitMarker.Width;
                    var mheight = shortCircuitMarker.Height;

                    // Width and height swap with 90 and 270 degree turns so the marker keeps its
                    // orientation relative to the image.
                    RotateAndFlipRange(ref mwidth, ref mheight, rotateFlipMarkers);                    

                    // Pen width, caption font and caption distances are in coordinate-box units
                    // too, since the world transform scales all drawing.
                    using (var myBrush = new SolidBrush(shortCircuitMarker.FillColor))
                    {
                        using (var myPen = new Pen(shortCircuitMarker.BorderColor, (Single)shortCircuitMarker.BorderSize))
                        {
                            // Any other marker type draws no shape, but its caption is still
                            // drawn.
                            switch (shortCircuitMarker.MarkerType)
                            {
                                case ShortCircuitMarkerType.Circle:
                                    DrawElipse(graphics, myPen, (float)(mx - mwidth / 2), (float)(my - mheight / 2), (float)mwidth, (float)mheight, myBrush);
                                    break;
                                case ShortCircuitMarkerType.Rectangle:
                                    DrawRectangle(graphics, myPen, (float)(mx - mwidth / 2), (float)(my - mheight / 2), (float)mwidth, (float)mheight, myBrush);
                                    break;
                                case ShortCircuitMarkerType.RoundRectangle:
                                    DrawRoundRect(graphics, myPen, (float)(mx - mwidth / 2), (float)(my - mheight / 2), (float)mwidth, (float)mheight, (float)shortCircuitMarker.CornerRadius, myBrush);
                                    break;
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(shortCircuitMarker.Caption))
                    {
                        using (var myCaptionBrush = new SolidBrush(shortCircuitMarker.CaptionColor))
                        {
                            // Caption distances are added after the turn, so they shift along the
                            // screen axes whatever the rotation.
                            graphics.DrawString(
                                shortCircuitMarker.Caption, 
                                shortCircuitMarker.Font, 
                                myCaptionBrush,
                                (float)(shortCircuitMarker.CaptionDistanceX + mx),
                                (float)(shortCircuitMarker.CaptionDistanceY + my),
                                new StringFormat
                                {
                                    Alignment = shortCircuitMarker.CaptionAlignment,
                                    LineAlignment = shortCircuitMarker.CaptionLineAlignment
                                });
                        }
                    }
                }
            }
        }
        private static void RotateAndFlipPoint(ref double mx, ref double my, ShortCircuitRotateFlipType rotateFlipMarkers, Double yRange, Double xRange)
        {
            var rtmx = mx;
            var rtmy = my;

            // Each case pairs two members with the same geometric result. For 90 and 270 degree
            // turns the result lies in a box yRange wide; e.g. Rotate90FlipNone with XRange 100
            // and YRange 50 sends (10, 20) to (30, 10). RotateNoneFlipNone and Rotate180FlipXY
            // match no case and leave the point as it is.
            switch (rotateFlipMarkers)
            {
                case ShortCircuitRotateFlipType.Rotate90FlipNone:
                case ShortCircuitRotateFlipType.Rotate270FlipXY:
                    mx = yRange - rtmy;
                    my = rtmx;
                    break;
                case ShortCircuitRotateFlipType.Rotate180FlipNone:
                case ShortCircuitRotateFlipType.RotateNoneFlipXY:
                    mx = xRange - rtmx;
                    my = yRange - rtmy;
                    break;
                case ShortCircuitRotateFlipType.Rotate270FlipNone:
                case ShortCircuitRotateFlipType.Rotate90FlipXY:
                    mx = rtmy;
                    my = xRange - rtmx;
                    break;
                case ShortCircuitRotateFlipType.RotateNoneFlipX:
                case ShortCircuitRotateFlipType.Rotate180FlipY:
                    mx = xRange - rtmx;
                    my = rtmy;
                    break;
                case ShortCircuitRotateFlipType.Rotate90FlipX:
                case ShortCircuitRotateFlipType.Rotate270FlipY:
                    // A 90 degree turn plus a flip is a plain transpose, so no range is involved.
                    mx = rtmy;
                    my = rtmx;
                    break;
                case ShortCircuitRotateFlipType.Rotate180FlipX:
                case ShortCircuitRotateFlipType.RotateNoneFlipY:
                    mx = rtmx;
                    my = yRange - rtmy;
                    break;
                case ShortCircuitRotateFlipType.Rotate270FlipX:
                case ShortCircuitRotateFlipType.Rotate90FlipY:
                    mx = yRange - rtmy;
                    my = xRange - rtmx;
                    break;
            }
        }
        private static void RotateAndFlipRange(ref double mx, ref double my, ShortCircuitRotateFlipType rotateFlipMarkers)
        {
            var rtmx = mx;
            var rtmy = my;

            switch (rotateFlipMarkers)
            {
                // The eight members with a 90 or 270 degree turn swap the sizes; every other
                // member, listed or not, leaves them unchanged.
                case ShortCircuitRotateFlipType.Rotate90FlipNone:
                case ShortCircuitRotateFlipType.Rotate270FlipNone:
                case ShortCircuitRotateFlipType.Rotate90FlipX:
                case ShortCircuitRotateFlipType.Rotate270FlipX:
                case ShortCircuitRotateFlipType.Rotate270FlipXY:
                case ShortCircuitRotateFlipType.Rotate90FlipXY:
                case ShortCircuitRotateFlipType.Rotate270FlipY:
                case ShortCircuitRotateFlipType.Rotate90FlipY:
                    mx = rtmy;
                    my = rtmx;
                    break;
                case ShortCircuitRotateFlipType.Rotate180FlipNone:
                    break;
                case ShortCircuitRotateFlipType.RotateNoneFlipX:
                    break;
                case ShortCircuitRotateFlipType.Rotate180FlipX:
                    break;
                case ShortCircuitRotateFlipType.RotateNoneFlipXY:
                    break;
                case ShortCircuitRotateFlipType.Rotate180FlipY:
                    break;
                case ShortCircuitRotateFlipType.RotateNoneFlipY:
                    break;
            }
        }
        private static void DrawRectangle(Graphics graphics, Pen pen, Single x, Single y, Single width, Single height, SolidBrush brush)
        {
            // Filling first draws the outline on top, so the border stays fully visible.
            graphics.FillRectangle(brush, x, y, width, height);
            graphics.DrawRectangle(pen, x, y, width, height);
        }
        private static void DrawElipse(Graphics graphics, Pen pen, Single x, Single y, Single width, Single height, SolidBrush brush)
        {
            graphics.FillEllipse(brush, x, y, width, height);
            graphics.DrawEllipse(pen, x, y, width, height);
        }
        private static void DrawRoundRect(Graphics graphics, Pen pen, Single x, Single y, Single width, Single height, Single radius, SolidBrush brush)
        {
            if (brush != null || pen != null)
            {
                // The radius is clamped to half the width and height, then raised to at least 0.1
                // so AddArc never gets an empty box; e.g. a 10 x 4 marker with radius 5 uses 2.
                radius = (Single)Math.Min(width / 2d, radius);
                radius = (Single)Math.Min(height / 2d, radius);

                radius = Math.Max(0.1f, radius);

                var roundedRect = new GraphicsPath();
                // Each arc's bounding box is radius wide, so the corners curve with half that
                // radius; the arcs run clockwise from the top-right corner and the path joins them
                // with straight edges.
                roundedRect.AddArc(x + width - radius, y, radius, radius, 270, 90);
                roundedRect.AddArc(x + width - radius, y + height - radius, radius, radius, 0, 90);
                roundedRect.AddArc(x, y + height - radius, radius, radius, 90, 90);
                roundedRect.AddArc(x, y, radius, radius, 180, 90);
                roundedRect.CloseFigure();

                // A null pen or brush skips only that part; with both null nothing is drawn.
                if (brush != null)
                {
                    graphics.FillPath(brush, roundedRect);
                }

                if (pen != null)
                {
                    graphics.DrawPath(pen, roundedRect);
                }

                roundedRect.Dispose();
            }
        }
    }
}
