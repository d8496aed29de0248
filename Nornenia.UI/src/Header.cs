/*
 * Draws a banner control: a two-color horizontal gradient fills an outline whose left block runs
 * the full height, while the part right of LeftWidth stops ArcRadius pixels short of the bottom
 * and meets the block through a concave arc. OnPaint then draws the Text caption over a blurred
 * half-scale shadow, an optional image near the right edge, and the item texts as tabs laid out
 * right to left along the bottom. Painting records each item's text rectangle in its Bounds. The
 * mouse handlers hit-test those rectangles to track a highlighted index and, on a left click, set
 * SelectedIndex. The appearance setters invalidate the control when given a new value.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing.Text;

namespace Nornenia.UI {
    [DefaultEvent("SelectedItemChanged")]
    public class Header : Control {
        #region Events

        /// <summary>
        /// Raised by the SelectedIndex setter after the repaint is requested, and only when the
        /// index really changes; a left click on a highlighted item is the mouse path that raises
        /// it.
        /// </summary>
        public event EventHandler SelectedItemChanged;
        #endregion
        #region Fields

        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Pixel x where the caption block ends and the tab strip begins; used for the outline
        /// notch, the gradient's turning point and the left end of the tab outline lines.
        /// </summary>
        private int _leftWidth = 140;
        private const int _margin = 8;
        /// <summary>
        /// Depth of the notch under the tab strip and radius of the arc joining it to the caption
        /// block; tabs and the image are placed above it.
        /// </summary>
        private int _arcRadius = 1;
        /// <summary>
        /// -1 means none. The mouse never sets the highlight to the selected index. SelectedItem
        /// indexes the collection with _selectedIndex, so it must stay below Items.Count.
        /// </summary>
        private int _highlightedIndex = -1, _selectedIndex = -1;
        /// <summary>
        /// Index 0 is BgColor1, which fills the caption block; index 1 is BgColor2, reached at the
        /// right end of the gradient.
        /// </summary>
        private Color[] _bgColors;
        private Color _captionColor = Color.White;
        /// <summary>
        /// Kept with alpha 0x80 so the shadow is drawn half transparent; CaptionShadowColor exposes
        /// and compares only the RGB part.
        /// </summary>
        private Color _captionShadowColor = Color.FromArgb(0x80, Color.Black);
        // Caption
        private Image _image;
        /// <summary>
        /// Created by the Items getter on first use; while null, OnPaint and OnMouseMove treat the
        /// header as having no items.
        /// </summary>
        private HeaderItemCollection _items;
        private Font _captionFont;
        private bool _waterMark = true;
        private bool _tabHeaderOutline;
        private Color _tabHeaderOutlineColor = Color.Black;
        #endregion
        #region Constructors

        public Header() {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Owner-drawn and double-buffered; ResizeRedraw repaints on every resize because the
            // outline, caption and item positions all depend on Width and Height.
            SetStyle(ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.Selectable |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.DoubleBuffer,
                true);

            _bgColors = new Color[] { Color.SlateGray, Color.Gainsboro };
        }
        #endregion
        #region Dispose

        /// <summary>
        /// The current Image and CaptionFont are disposed with the control, so objects handed to
        /// those properties must not be used after it is disposed.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
                if (_image != null) {
                    _image.Dispose();
                    _image = null;
                }
                if (_captionFont != null) {
                    _captionFont.Dispose();
                    _captionFont = null;
                }
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();

            this.Size = new Size(100, 100);
        }
        #endregion

        #region Properties
        /// <summary>
        /// When on, OnPaint draws a line along the top of the tab strip and a frame around the
        /// selected tab in TabHeaderOutlineColor.
        /// </summary>
        [DefaultValue(false)]
        public bool TabHeaderOutline {
            get { return _tabHeaderOutline; }
            set {
                if (_tabHeaderOutline != value) {
                    _tabHeaderOutline = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(typeof(Color), "Black")]
        public Color TabHeaderOutlineColor {
            get { return _tabHeaderOutlineColor; }
            set {
                if (_tabHeaderOutlineColor != value) {
                    _tabHeaderOutlineColor = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(typeof(Color), "Black")]
        public Color CaptionShadowColor {
            // Returns the stored color at full alpha: setting FromArgb(200, 10, 20, 30) stores
            // (128, 10, 20, 30) and reads back as (255, 10, 20, 30).
            get { return Color.FromArgb(_captionShadowColor.R, _captionShadowColor.G, _captionShadowColor.B); }
            set {
                // Alpha of the incoming value is ignored, so a change in alpha alone causes no
                // repaint.
                if (value.R != _captionShadowColor.R || value.G != _captionShadowColor.G || value.B != _captionShadowColor.B) {
                    _captionShadowColor = Color.FromArgb(0x80, value);
                    Invalidate();
                }
            }
        }

        [DefaultValue(typeof(Color), "White")]
        public Color CaptionColor {
            get { return _captionColor; }
            set {
                if (value != _captionColor) {
                    _captionColor = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(typeof(Font), "Tahoma,16pt")]
        public Font CaptionFont {
            get {
                if (_captionFont == null) {
                    // The first read converts the DefaultValue string into a Font through the
                    // attribute, so an unset CaptionFont yields 16pt Tahoma.
                    DefaultValueAttribute dva = (DefaultValueAttribute)typeof(Header).GetProperty("CaptionFont").GetCustomAttributes(typeof(DefaultValueAttribute), false)[0];
                    _captionFont = (Font)dva.Value;
                }
                return _captionFont;
            }
            set {
                // The font being replaced is disposed here, so a Font passed in earlier must not
                // be used elsewhere once a new one is assigned.
                if (value != _captionFont) {
                    if (_captionFont != null) {
                        _captionFont.Dispose();
                        _captionFont = null;
                    }
                    _captionFont = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The image that is displayed within the Caption.
        /// </summary>
        public Image Image {
            get { return _image; }
            set {
                // No equality check, and the previous image is left alone; Dispose releases
                // whichever image is current at that time.
                _image = value;
                Invalidate();
            }
        }

        /// <summary>
        /// When true, OnPaint draws the image at a quarter of its alpha through a color matrix.
        /// </summary>
        public bool WaterMark {
            get { return _waterMark; }
            set {
                if (value != _waterMark) {
                    _waterMark = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the primary background color of this header.
        /// </summary>
        [DefaultValue(typeof(Color), "SlateGray")]
        public Color BgColor1 {
            get { return _bgColors[0]; }
            set {
                if (value != _bgColors[0]) {
                    _bgColors[0] = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the secondary background color of this header.
        /// </summary>
        [DefaultValue(typeof(Color), "Gainsboro")]
        public Color BgColor2 {
            get { return _bgColors[1]; }
            set {
                if (value != _bgColors[1]) {
                    _bgColors[1] = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Indicates how large (diameter) the corners of this header are.
        /// </summary>
        [DefaultValue(1)]
        public int ArcRadius {
            get { return _arcRadius; }
            set {
                if (value != _arcRadius) {
                    _arcRadius = value;
                    CreateOutlinePath().Dispose();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Content serialization makes the designer write out the items themselves; the getter
        /// creates the collection on first use and passes this control to it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Nornenia.UI.HeaderItemCollection Items {
            get {
                if (_items == null) {
                    _items = new HeaderItemCollection(this);
                }
                return _items;
            }
        }

        [Browsable(false)]
        public int SelectedIndex {
            get { return _selectedIndex; }
            set {
                // Assigning the current index does nothing; only a real change repaints and raises
                // SelectedItemChanged.
                if (value != _selectedIndex) {
                    _selectedIndex = value;
                    Invalidate();
                    if (SelectedItemChanged != null) {
                        SelectedItemChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        [Browsable(false)]
        public HeaderItem SelectedItem {
            // -1 maps to null; any other value indexes the collection directly, so it must be in
            // range.
            get { return (_selectedIndex < 0) ? null : _items[_selectedIndex]; }
            // Null clears the selection; otherwise the index comes from the collection's IndexOf
            // and goes through the SelectedIndex setter, so the event fires.
            set { SelectedIndex = (value == null) ? -1 : _items.IndexOf(value); }
        }

        /// <summary>
        /// Indicates how much width is available for displaying a caption to the
        /// user, from the left edge of the Header to the right edge of the caption.
        /// </summary>
        public int LeftWidth {
            get { return _leftWidth; }
            set {
                if (value != _leftWidth) {
                    _leftWidth = value;
                    CreateOutlinePath().Dispose();
                    Invalidate();
                }
            }
        }
        #endregion
        #region Methods and Event Handlers

        /// <summary>
        /// Builds the background shape clockwise from the top-left. With Width 400, Height 60,
        /// LeftWidth 140 and ArcRadius 10: the top edge runs to x 400, the right side goes down to
        /// y 40 and on to y 50, the strip bottom runs at y 50 back to x 150, an arc curves down to
        /// (140, 60), and the bottom edge runs at y 60 to x 0. The caller owns and disposes the
        /// path.
        /// </summary>
        private GraphicsPath CreateOutlinePath() {
            var gp = new GraphicsPath();
            gp.AddLine(0, 0, Width, 0);
            gp.AddLine(Width, 0, Width, Height - _arcRadius - _arcRadius);
            gp.AddLine(Width, Height - _arcRadius, _leftWidth + _arcRadius, Height - _arcRadius);
            // The arc box spans x LeftWidth to LeftWidth+2r and y Height-r to Height+r; it starts
            // at -90 degrees (its top) and sweeps -90 to 180 degrees (its left), so the notch
            // turns down into the caption block.
            gp.AddArc(_leftWidth, Height - _arcRadius, _arcRadius << 1, _arcRadius << 1, -90, -90);
            gp.AddLine(_leftWidth, Height, 0, Height);
            gp.CloseFigure();
            return gp;
        }

        private Bitmap CreateCaptionShadow() {
            // Layout rectangle in full-size coordinates; (Width / 2 - 8) << 1 equals the caption
            // width Width - 16 for even widths, e.g. 400 gives 384.
            Rectangle r = new Rectangle(16, -1, (Width / 2 - 8) << 1, Height - 1);
            Bitmap shadow = null;
            if (r.Width > 0 && r.Height > 0) {
                // The bitmap is half the control size. Text drawn at 0.5 scale and stretched back
                // over the client area in OnPaint comes out as a soft shadow. Returns null when
                // the control is under 18 pixels wide or too small for the half-size bitmap.
                int w = Width >> 1, h = Height >> 1;
                if (w > 0 && h > 0) {
                    shadow = new Bitmap(w, h);
                    using (Graphics g = Graphics.FromImage(shadow)) {
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        g.ScaleTransform(0.5f, 0.5f);
                        // The translation is prepended to the scale, so 2 units become 1 bitmap
                        // pixel; the later 2x stretch turns that back into a 2-pixel offset down
                        // and right of the caption.
                        g.TranslateTransform(2.0f, 2.0f);
                        using (SolidBrush sb = new SolidBrush(_captionShadowColor)) {
                            using (StringFormat stringFmt = CreateCaptionFormat()) {
                                g.DrawString(this.Text, CaptionFont, sb, r, stringFmt);
                            }
                        }
                    }
                }
            }
            return shadow;
        }
        /// <summary>
        /// Shared by the caption and its shadow so both lay out alike: one line, vertically
        /// centered, left aligned, cut with an ellipsis when too long.
        /// </summary>
        private StringFormat CreateCaptionFormat() {
            return new StringFormat() {
                LineAlignment = StringAlignment.Center,
                Alignment = StringAlignment.Near,
                FormatFlags = StringFormatFlags.NoWrap,
                Trimming = StringTrimming.EllipsisCharacter
            };
        }
        /// <summary>
        /// Caption and shadow both depend on Text, so every change repaints.
        /// </summary>
        protected override void OnTextChanged(EventArgs e) {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e) {
            try {
                base.OnPaint(e);
                Graphics g = e.Graphics;
                // Paint the background.

                using (LinearGradientBrush lgb = new LinearGradientBrush(ClientRectangle,
                        _bgColors[0], _bgColors[1], LinearGradientMode.Horizontal)) {

                    // This blend will be used as a look up 
                    // table by the gradient:
                    Blend gradientBlend = new Blend();

                    // Positions 0, LeftWidth/Width and 1 with factors 0, 0 and 1 keep pure
                    // BgColor1 across the caption block and blend to BgColor2 only over the tab
                    // strip; LeftWidth 140 and Width 400 put the turn at 0.35.
                    gradientBlend.Positions = new float[] { 0f, (float)_leftWidth / Width, 1f };
                    // The factor is what controls the second color
                    // in the gradient - it allow it to blend in.
                    gradientBlend.Factors = new float[] { 0f, 0f, 1f };
                    lgb.Blend = gradientBlend;

                    using (GraphicsPath path = CreateOutlinePath()) {
                        g.FillPath(lgb, path);
                    }
                }

                // Paint the caption bitmap.
                const int widthFromLeft = 16;
                // The caption area starts 16 pixels in and one pixel above the top; the same
                // rectangle is reused later as the running layout box for the items.
                Rectangle r = new Rectangle(widthFromLeft, -1, Width - widthFromLeft, Height - 1);
                // High-quality interpolation is for the stretched shadow bitmap; both settings are
                // restored after the caption, so the image and tabs are drawn with the defaults.
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                using (Bitmap bmp = CreateCaptionShadow()) {
                    if (bmp != null) {
                        // Stretches the half-size shadow over the whole client area, which doubles
                        // its offset and softens its edges.
                        g.DrawImage(bmp, ClientRectangle, 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel);
                    }
                }
                using (SolidBrush sb = new SolidBrush(_captionColor)) {
                    using (StringFormat stringFmt = CreateCaptionFormat()) {
                        // The caption is drawn after the shadow so it lies on top.
                        g.DrawString(this.Text, CaptionFont, sb, r, stringFmt);
                    }
                }
                g.InterpolationMode = InterpolationMode.Default;
                g.TextRenderingHint = TextRenderingHint.SystemDefault;

                // Paint the image associated with this Header.
                if (_image != null) {
                    ImageAttributes ia = null;
                    try {
                        if (_waterMark) {
                            ia = new ImageAttributes();
                            // Identity except the alpha factor 0.25 in the fourth row, so each
                            // pixel keeps its color at one quarter of its opacity.
                            float[][] matrixItems = {
                                new float[] {1, 0, 0, 0, 0},
                                new float[] {0, 1, 0, 0, 0},
                                new float[] {0, 0, 1, 0, 0},
                                new float[] {0, 0, 0, 0.25f, 0},
                                new float[] {0, 0, 0, 0, 1}};
                            ColorMatrix colorMatrix = new ColorMatrix(matrixItems);
                            ia.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                        }

                        // An image shorter than the band above the notch is centered in that band
                        // and right aligned with an 8-pixel margin: Height 60, ArcRadius 10 and a
                        // 30-pixel image give y = (60-30-10)/2 = 10.
                        if (_image.Height < Height - _arcRadius) {
                            Rectangle imageRect = new Rectangle(Width - _image.Width - _margin,
                                (Height - _image.Height - _arcRadius) >> 1,
                                _image.Width,
                                _image.Height);
                            g.DrawImage(_image, imageRect, 0, 0, _image.Width, _image.Height, GraphicsUnit.Pixel, ia);
                        } else {
                            // A taller image is cropped to its middle slice: an 80-pixel image in
                            // a 50-pixel band starts at source row (80-50)/2 = 15.
                            int startingY = (_image.Height - (Height - _arcRadius)) >> 1;
                            Rectangle imageRect = new Rectangle(Width - _image.Width - _margin, 0,
                                _image.Width,
                                Height - _arcRadius);
                            g.DrawImage(_image, imageRect, 0, startingY, imageRect.Width, imageRect.Height, GraphicsUnit.Pixel, ia);
                        }
                    } finally {
                        // ia stays null when WaterMark is off, and the image is then drawn
                        // unchanged.
                        if (ia != null) ia.Dispose();
                    }
                }
                // Draw the clickable nav links.
                if (_items != null) {
                    // Items are laid out right to left, starting 16 pixels from the right edge and
                    // going in reverse index order, so the last item is rightmost.
                    r.X = Width - widthFromLeft;
                    r.Y = 0;
                    for (int i = _items.Count - 1; i >= 0; i--) {
                        string text = _items[i].Text;
                        // The text is measured in the control's Font, and the rectangle then moves
                        // left by its own width.
                        r.Size = Utils.MeasureText(g, Font, text);
                        r.Offset(-r.Width, 0);
                        // Y is set once, from the first measured (rightmost) item, so that text
                        // sits just above the notch; every later item reuses this Y.
                        if (r.Y == 0) {
                            r.Y = Height - _arcRadius - r.Height;
                        }

                        // Highlight takes precedence over selection. The highlight fill is
                        // BackColor passed through Utils.AdjustColor with -20, and the selected
                        // fill is BackColor itself. Each fill covers the text rectangle grown by 8
                        // pixels sideways and 4 up and down.
                        if (i == _highlightedIndex || i == _selectedIndex) {
                            SmoothingMode oldMode = g.SmoothingMode;
                            g.SmoothingMode = SmoothingMode.AntiAlias;
                            try {
                                Color c;
                                int selectionDelta;
                                if (i == _highlightedIndex) {
                                    c = Utils.AdjustColor(BackColor, -20);
                                    selectionDelta = 1;
                                } else {
                                    selectionDelta = 0;
                                    c = BackColor;
                                }
                                using (GraphicsPath path = new GraphicsPath()) {
                                    Rectangle tabRect = r;
                                    tabRect.Inflate(8, 4);
                                    path.AddRectangle(tabRect);
                                    using (SolidBrush sb = new SolidBrush(c)) {
                                        g.FillPath(sb, path);
                                    }

                                    if (_tabHeaderOutline && i == _selectedIndex) {
                                        //
                                        // 6/18/2007
                                        // If the selectedindex (the active tab), then we also want
                                        // to display a line around its border so it appears as if it
                                        // pops out nice and visibly.  We display all four borders, one by
                                        // one, separately and explicitly.
                                        //
                                        using (Pen pen = new Pen(_tabHeaderOutlineColor)) {
                                            // selectionDelta lifts the line one pixel only when
                                            // the selected tab is also highlighted; otherwise the
                                            // line lies at Height - ArcRadius.
                                            int topBorder = Height - _arcRadius - selectionDelta;
                                            g.DrawLine(pen, _leftWidth, topBorder, tabRect.Left, topBorder);  // left border
                                            g.DrawPath(pen, path);                                            // bottom left, right borders
                                            g.DrawLine(pen, tabRect.Right, topBorder, Right - 1, topBorder);  // top border
                                        }

                                    }
                                }
                            } finally { g.SmoothingMode = oldMode; }
                        }

                        //
                        // 6/18/2007
                        // Just in the case of no tab selected, we still need to draw
                        // a line across the non-selected tabs, as otherwise we get a
                        // gap in the middle.  Draw a line at the same point as we do
                        // when we have a selected tab.
                        if (_tabHeaderOutline && _selectedIndex < 0) {
                            using (Pen pen = new Pen(_tabHeaderOutlineColor)) {
                                int topBorder = Height - _arcRadius;
                                // This sits inside the item loop, so the same line is drawn once
                                // for each item.
                                g.DrawLine(pen, _leftWidth, topBorder, Right - 1, topBorder);
                            }
                        }


                        // Text
                        using (SolidBrush sb = new SolidBrush(this.ForeColor)) {
                            // Text is drawn after any tab fill and outline so it stays on top.
                            g.DrawString(text, this.Font, sb, r, StringFormat.GenericDefault);
                        }
                        // Only the text area is stored, not the inflated tab; OnMouseMove
                        // hit-tests against it, so items respond to the mouse only after a paint
                        // has set it.
                        _items[i].Bounds = r;
                        // Leaves a 16-pixel gap before the next item to the left.
                        r.Offset(-widthFromLeft, 0);
                    }
                }
            } catch (Exception ex) {
                // Any failure during painting surfaces as a new Exception that carries the
                // original one as its inner exception.
                throw new Exception("malac", ex);
            }
        }
        /// <summary>
        /// Finds the lowest-index item, other than the selected one, whose last painted bounds
        /// contain the pointer; if none does, the highlight is cleared.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            int oldHighlightIndex = _highlightedIndex;
            try {
                if (_items != null) {
                    for (int i = 0; i < _items.Count; i++) {
                        if (i != _selectedIndex && _items[i].Bounds.Contains(e.X, e.Y)) {
                            _highlightedIndex = i;
                            // Returning inside try still runs finally, so the repaint check
                            // applies on this path as well.
                            return;
                        }
                    }
                    _highlightedIndex = -1;
                }
            } finally {
                // Repaints while the pointer is over an item or has just left one; moving over
                // empty space with nothing highlighted costs no repaint.
                if (oldHighlightIndex >= 0 || _highlightedIndex >= 0) {
                    Invalidate();
                }
            }
        }
        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);
            if (_highlightedIndex >= 0) {
                _highlightedIndex = -1;
                Invalidate();
            }
        }
        /// <summary>
        /// A left click acts only on the highlighted item, so a click on the selected item, which
        /// is never highlighted, does nothing. The highlight is cleared before SelectedIndex
        /// changes, so the new tab is painted as selected and not as highlighted.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && _highlightedIndex >= 0) {
                int i = _highlightedIndex;
                _highlightedIndex = -1;
                SelectedIndex = i;
            }
        }
        #endregion
    }
}
