/*
 * Draws a custom progress bar in blocks, continuous or marquee style, with optional gradient
 * blocks and a sliding highlight overlay. Property setters clamp min, val and max, repaint, and
 * raise the updateblocks flag. OnPaint draws the bar through DrawProgerssBar, which picks a
 * drawing path from Style, and then draws a two-tone border on top. The animation state is held in
 * pos and vispos: timer1_Tick moves both 20 pixels per call, and the marquee and overlay drawers
 * wrap them back to the left once they pass the right edge. In Blocks style, timer1_Tick repaints
 * only while updateblocks is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AllaVia.UI.Components
{
    public class DownloadProgress : UserControl
    {
        public DownloadProgress()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The filled width, and so the number of blocks, depends on the control's width, so a
        /// resize repaints everything and flags the blocks for an update.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            base.Invalidate();
            this.updateblocks = true;
        }

        /// <summary>
        /// The brush is built from BarColor on each paint and disposed afterwards; the Graphics
        /// belongs to the caller. The bar is drawn before the border so the border lines sit on
        /// top of the bar's edges.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            SolidBrush brush = new SolidBrush(this.BarColor);
            this.DrawProgerssBar(graphics, brush);
            this.Draw3DBorder(graphics);
            brush.Dispose();
        }

        public int Minimum
        {
            get
            {
                return this.min;
            }
            // Negative values become 0. A minimum above max pulls max up to it, and val is raised
            // to stay in range. Example: with max 100 and val 10, setting 150 leaves min, max and
            // val all at 150.
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                if (value > this.max)
                {
                    this.max = value;
                }
                this.min = value;
                if (this.val < this.min)
                {
                    this.val = this.min;
                }
                base.Invalidate();
                this.updateblocks = true;
            }
        }

        public int Maximum
        {
            get
            {
                return this.max;
            }
            // Unlike Minimum, this setter does not reject negatives. A value below min drags min
            // down with it, so Maximum = -5 with min 0 leaves both at -5.
            set
            {
                if (value < this.min)
                {
                    this.min = value;
                }
                this.max = value;
                if (this.val > this.max)
                {
                    this.val = this.max;
                }
                base.Invalidate();
                this.updateblocks = true;
            }
        }

        public int Value
        {
            get
            {
                return this.val;
            }
            // The value is clamped into [min, max]. Only the strip between the old and the new
            // filled widths is invalidated, not the whole control.
            set
            {
                int oldValue = this.val;
                if (value < this.min)
                {
                    this.val = this.min;
                }
                else
                {
                    if (value > this.max)
                    {
                        this.val = this.max;
                    }
                    else
                    {
                        this.val = value;
                    }
                }
                Rectangle newFill = base.ClientRectangle;
                Rectangle oldFill = base.ClientRectangle;
                // These are the new and old fill fractions. Example: width 300 with min 0 and max
                // 100, when val moves from 40 to 70, the widths become 210 and 120.
                float fraction = this.max == this.min ? 1f : (float)(this.val - this.min) / (this.max - this.min);
                float oldFraction = this.max == this.min ? 1f : (float)(oldValue - this.min) / (this.max - this.min);
                newFill.Width = (int)(newFill.Width * fraction);
                oldFill.Width = (int)(oldFill.Width * oldFraction);
                Rectangle strip = default(Rectangle);
                // The strip always starts at the narrower of the two widths, whether the value
                // grew or shrank. In the example above, X = 120 and Width = 90, and the strip
                // spans the full height from Y 0.
                if (newFill.Width > oldFill.Width)
                {
                    strip.X = oldFill.Size.Width;
                    strip.Width = newFill.Width - oldFill.Width;
                }
                else
                {
                    strip.X = newFill.Size.Width;
                    strip.Width = oldFill.Width - newFill.Width;
                }
                strip.Height = base.Height;
                base.Invalidate(strip);
            }
        }

        public Color ProgressBarColor
        {
            get
            {
                return this.BarColor;
            }
            set
            {
                this.BarColor = value;
                base.Invalidate();
                this.updateblocks = true;
            }
        }

        public Color ProgressBarColorXPBlockHighlight
        {
            get
            {
                return this.XPBlockHighlight;
            }
            // This colour is used only by DrawBar_Blocks, as the light end of the two gradients
            // drawn when XPStyleBlocks is on.
            set
            {
                this.XPBlockHighlight = value;
                base.Invalidate();
                this.updateblocks = true;
            }
        }

        public Color ProgressBarColorVistaHighlight
        {
            get
            {
                return this.BarVistaHighlight;
            }
            // This colour is the opaque end of the sliding overlay in DrawVistaLikeOverlay. The
            // other end is always transparent.
            set
            {
                this.BarVistaHighlight = value;
                base.Invalidate();
                this.updateblocks = true;
            }
        }

        public int BlockWidth
        {
            get
            {
                return this.blockwidth;
            }
            // The block pitch is this width plus a 4-pixel gap. The default 15 gives one block
            // every 19 pixels.
            set
            {
                this.blockwidth = value;
                base.Invalidate();
                this.updateblocks = true;
            }
        }

        public bool VistaStyle
        {
            get
            {
                return this.vistabarstyle;
            }
            set
            {
                this.vistabarstyle = value;
                base.Invalidate();
                this.updateblocks = true;
            }
        }

        public bool XPStyleBlocks
        {
            get
            {
                return this.xpblocks;
            }
            set
            {
                this.xpblocks = value;
                base.Invalidate();
                this.updateblocks = true;
            }
        }

        public ProgressBarStyle Style
        {
            get
            {
                return this.BarStyle;
            }
            // The animation offsets are reset to 0, so a newly chosen style starts its sweep from
            // the left edge.
            set
            {
                this.BarStyle = value;
                this.pos = 0;
                this.vispos = 0;
                base.Invalidate();
                this.updateblocks = true;
            }
        }

        /// <summary>
        /// Blocks are laid out from block.X along the filled width passed in as progressbar_wide. A
        /// block is drawn only if the block after it would also start within that width. Example:
        /// with a fill of 150 and width 15, blocks start at 4, 23, …, 118; at 137 the next start
        /// would be 156, so the loop stops after 7 blocks. The loop also allows at most one block
        /// per 13 pixels of fill.
        /// </summary>
        private void DrawBar_Blocks(Graphics g, SolidBrush brush, Rectangle block, int progressbar_wide)
        {
            int step = 0;
            int blocks = 0;
            for (int i = 0; i < progressbar_wide; i++)
            {
                // Only every 13th iteration places a block. The counter starts at 0 and is tested
                // before it is incremented, so the first block is placed on iteration 13.
                if (step == 13)
                {
                    int nextX = block.X + 4 + this.blockwidth;
                    if (nextX > progressbar_wide)
                    {
                        break;
                    }
                    if (this.xpblocks)
                    {
                        Rectangle rectangle = block;
                        // The block is drawn as two half-height gradients, highlight to bar colour
                        // and then back, which makes the middle the darkest part. With a 33-row
                        // block, each half is 16 rows tall and the last row is left unpainted.
                        rectangle.Height = (int)(block.Height * 0.5);
                        using (Brush brush2 = new System.Drawing.Drawing2D.LinearGradientBrush(rectangle, this.XPBlockHighlight, this.BarColor, 90f))
                        {
                            g.FillRectangle(brush2, rectangle);
                        }
                        rectangle.Y += rectangle.Height;
                        using (Brush brush3 = new System.Drawing.Drawing2D.LinearGradientBrush(rectangle, this.BarColor, this.XPBlockHighlight, 90f))
                        {
                            g.FillRectangle(brush3, rectangle);
                        }
                    }
                    else
                    {
                        g.FillRectangle(brush, block);
                    }
                    block.X = nextX;
                    step = 0;
                    blocks++;
                }
                step++;
            }
            // If the number of drawn blocks changes, updateblocks is set again so that timer1_Tick
            // repaints once more. Repainting stops once the count is stable.
            if (blocks != this._blocks)
            {
                this.updateblocks = true;
            }
            this._blocks = blocks;
        }

        /// <summary>
        /// The full-width band is always filled, whatever val is, and only the overlay moves. The
        /// whole client width is passed as the clipping width.
        /// </summary>
        private void DrawBar_MarqueeVista(Graphics g, SolidBrush brush, Rectangle rect)
        {
            Rectangle clientRectangle = base.ClientRectangle;
            clientRectangle.Y = 2;
            clientRectangle.Height = (int)(clientRectangle.Height * 0.8);
            g.FillRectangle(brush, clientRectangle);
            this.DrawVistaLikeOverlay(g, rect);
        }

        /// <summary>
        /// A chunk half as wide as rect slides along at pos. Once it has left on the right, pos
        /// jumps to -(width + half). Example: with width 300, pos becomes -450, and at 20 pixels
        /// per tick the chunk's right edge reaches 0 again after 15 ticks.
        /// </summary>
        private void DrawBar_Marquee(Graphics g, SolidBrush brush, Rectangle rect)
        {
            int width = rect.Width;
            int half = (int)(rect.Width * 0.5);
            if (this.pos > width)
            {
                this.pos = -(rect.Width + half);
            }
            Rectangle clientRectangle = base.ClientRectangle;
            clientRectangle.Width = half;
            clientRectangle.X = this.pos;
            clientRectangle.Y = 2;
            clientRectangle.Height = (int)(clientRectangle.Height * 0.8);
            g.FillRectangle(brush, clientRectangle);
        }

        /// <summary>
        /// The highlight is two halves, each half the client width wide. The first fades from
        /// transparent to BarVistaHighlight going right (0°); the second fades back (180°), so the
        /// peak sits where they meet. Both halves are clipped to rect.Width, which in Continuous
        /// style is the filled width, so the shine never passes the fill. The wrap puts vispos at
        /// -(rect.Width + 2·half), so both halves re-enter from off the left edge.
        /// </summary>
        private void DrawVistaLikeOverlay(Graphics g, Rectangle rect)
        {
            int width = rect.Width;
            Rectangle clientRectangle = base.ClientRectangle;
            int half = (int)(clientRectangle.Width * 0.5);
            if (this.vispos > width)
            {
                this.vispos = -(rect.Width + half * 2);
            }
            clientRectangle.Width = half;
            clientRectangle.X = this.vispos;
            clientRectangle.Y = 2;
            clientRectangle.Height = (int)(clientRectangle.Height * 0.8);
            if (clientRectangle.X <= width)
            {
                int right = clientRectangle.X + clientRectangle.Width;
                // Trimming to width - X never makes the width negative, because X is already known
                // to be at most width here.
                if (right > width)
                {
                    clientRectangle.Width -= right - width;
                }
                if (clientRectangle.Width > 0)
                {
                    using (Brush brush = new System.Drawing.Drawing2D.LinearGradientBrush(clientRectangle, Color.Transparent, this.BarVistaHighlight, 0f))
                    {
                        g.FillRectangle(brush, clientRectangle);
                    }
                }
                // The second half starts where the first half ended, after any trimming. If the
                // first half was trimmed to reach width, the second ends up with width 0 and is
                // skipped.
                clientRectangle.X += clientRectangle.Width;
                if (clientRectangle.X <= width)
                {
                    right = clientRectangle.X + clientRectangle.Width;
                    if (right > width)
                    {
                        clientRectangle.Width -= right - width;
                    }
                    if (clientRectangle.Width != 0)
                    {
                        using (Brush brush2 = new System.Drawing.Drawing2D.LinearGradientBrush(clientRectangle, Color.Transparent, this.BarVistaHighlight, 180f))
                        {
                            g.FillRectangle(brush2, clientRectangle);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every band starts at Y 2 and is 80% of the height, truncated: a 42-pixel control gives
        /// 33 rows. Blocks and Continuous are limited by the fill fraction of val. Marquee ignores
        /// val and uses the whole client area. With min equal to max the bar is full.
        /// </summary>
        private void DrawProgerssBar(Graphics g, SolidBrush brush)
        {
            float fraction = this.max == this.min ? 1f : (float)(this.val - this.min) / (this.max - this.min);
            Rectangle clientRectangle = base.ClientRectangle;
            clientRectangle.Y = 2;
            clientRectangle.Width = (int)(clientRectangle.Width * fraction);
            clientRectangle.Height = (int)(clientRectangle.Height * 0.8);
            ProgressBarStyle barStyle = this.BarStyle;
            if (barStyle != ProgressBarStyle.Blocks)
            {
                if (barStyle != ProgressBarStyle.Continuous)
                {
                    if (barStyle == ProgressBarStyle.Marquee)
                    {
                        if (this.vistabarstyle)
                        {
                            this.DrawBar_MarqueeVista(g, brush, base.ClientRectangle);
                        }
                        else
                        {
                            this.DrawBar_Marquee(g, brush, base.ClientRectangle);
                        }
                    }
                }
                else
                {
                    g.FillRectangle(brush, clientRectangle);
                    if (this.vistabarstyle)
                    {
                        this.DrawVistaLikeOverlay(g, clientRectangle);
                    }
                }
            }
            else
            {
                Rectangle block = base.ClientRectangle;
                block.Width = this.blockwidth;
                // Blocks start 4 pixels in from the left. The filled width, not the full width, is
                // passed as the limit.
                block.X = 4;
                block.Y = 2;
                block.Height = (int)(block.Height * 0.8);
                this.DrawBar_Blocks(g, brush, block, clientRectangle.Width);
            }
        }

        /// <summary>
        /// The pen width is 1, so the right and bottom lines land on the last column and row inside
        /// the client area. Dark gray top and left lines with white bottom and right lines
        /// give a sunken edge.
        /// </summary>
        private void Draw3DBorder(Graphics g)
        {
            int penWidth = (int)Pens.White.Width;
            g.DrawLine(Pens.DarkGray, new Point(base.ClientRectangle.Left, base.ClientRectangle.Top), new Point(base.ClientRectangle.Width - penWidth, base.ClientRectangle.Top));
            g.DrawLine(Pens.DarkGray, new Point(base.ClientRectangle.Left, base.ClientRectangle.Top), new Point(base.ClientRectangle.Left, base.ClientRectangle.Height - penWidth));
            g.DrawLine(Pens.White, new Point(base.ClientRectangle.Left, base.ClientRectangle.Height - penWidth), new Point(base.ClientRectangle.Width - penWidth, base.ClientRectangle.Height - penWidth));
            g.DrawLine(Pens.White, new Point(base.ClientRectangle.Width - penWidth, base.ClientRectangle.Top), new Point(base.ClientRectangle.Width - penWidth, base.ClientRectangle.Height - penWidth));
        }

        /// <summary>
        /// Invalidates from X 1 and Y 2, so the top border row and the left border column are left
        /// out of the repaint.
        /// </summary>
        private void InvalidateProgressBar()
        {
            Rectangle clientRectangle = base.ClientRectangle;
            clientRectangle.Width -= 1;
            clientRectangle.X = 1;
            clientRectangle.Y = 2;
            base.Invalidate(clientRectangle);
        }

        /// <summary>
        /// Both animation offsets advance 20 pixels per call, whatever the style. Continuous and
        /// Marquee repaint on every call because their overlay or chunk moves. Blocks repaints only
        /// when flagged, and clears the flag first, so DrawBar_Blocks can set it again.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            this.pos += 20;
            this.vispos += 20;
            switch (this.BarStyle)
            {
                case ProgressBarStyle.Blocks:
                    if (this.updateblocks)
                    {
                        this.updateblocks = false;
                        this.InvalidateProgressBar();
                    }
                    break;
                case ProgressBarStyle.Continuous:
                    this.InvalidateProgressBar();
                    // The block count is zeroed in the other styles, so the first Blocks paint
                    // after switching back sees a changed count and asks for one more repaint.
                    this._blocks = 0;
                    break;
                case ProgressBarStyle.Marquee:
                    this.InvalidateProgressBar();
                    this._blocks = 0;
                    break;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on explicit disposal, and only when it is non-null.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The default size of 307 by 42 gives a bar band 33 pixels tall starting at Y 2.
        /// </summary>
        private void InitializeComponent()
        {
            base.SuspendLayout();
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            base.Name = "DownloadProgress";
            base.Size = new Size(307, 42);
            base.ResumeLayout(false);
        }

        private int min;

        private int val;

        private int max = 100;

        /// <summary>
        /// This is the left edge of the marquee chunk in pixels. It can be negative while the chunk
        /// enters from the left.
        /// </summary>
        private int pos;

        private int blockwidth = 15;

        /// <summary>
        /// This is the left edge of the overlay highlight, moved and wrapped independently of pos.
        /// </summary>
        private int vispos;

        private Color XPBlockHighlight = Color.FromArgb(148, 236, 151);

        private bool vistabarstyle;

        private bool xpblocks;

        /// <summary>
        /// Set by setters, resizes and block-count changes. It is read and cleared only in Blocks
        /// style by timer1_Tick.
        /// </summary>
        private bool updateblocks;

        /// <summary>
        /// This is the block count from the last Blocks paint, used only to detect a change.
        /// </summary>
        private int _blocks;

        private Color BarColor = Color.FromArgb(60, 215, 65);

        private ProgressBarStyle BarStyle;

        private Color BarVistaHighlight = Color.FromArgb(148, 236, 151);

        private IContainer components;
    }
}
