/*
 * Draws a container with a rounded border, an optional vertical gradient fill and a caption placed
 * on the top border, optionally preceded by a check box. RecalculateBounds rebuilds the cached
 * border path when the size, font, text or corner radius change, and ResetGradients drops cached
 * brushes so OnPaint rebuilds them for the new layout. The check box position is worked out while
 * painting. Hovering redraws only the check box rectangle, and OnPaint detects that case and skips
 * the background and label. Toggling Checked enables or disables each child control and raises
 * CheckedChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Nornenia.UI {
    [DefaultEvent("CheckedChanged")]
    public class NorneniaGroupBox : ContainerControl {
        /// <summary>
        /// Side of the square check box in pixels; the label reserves 18 pixels in front of the
        /// text for it.
        /// </summary>
        private const int CheckBoxSize = 12;

        #region Events
        /// <summary>
        /// The second argument carries the new Checked state.
        /// </summary>
        public delegate void CheckedChangedEventHandler(object sender, bool check);
        public event CheckedChangedEventHandler CheckedChanged;
        #endregion

        #region Fields
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Corners are arcs with twice this value as diameter; the label also keeps Math.Max(10,
        /// this) pixels from the side edges.
        /// </summary>
        private int _cornerRadius = 1;
        /// <summary>
        /// One pen serves the border and the check box frame; BorderColor reads and writes its
        /// color.
        /// </summary>
        private Pen _pen = null;
        private SolidBrush _brush = null;
        /// <summary>
        /// Empty by default. The gradient fill is painted only when both colors are set, and these
        /// colors also seed the check box gradient.
        /// </summary>
        private Color _bgColor1 = Color.Empty;
        private Color _bgColor2 = Color.Empty;
        private HorizontalAlignment _textAlign;
        private StringFormat _stringFormat;
        /// <summary>
        /// Hit area of the check box: the box plus the caption text, 12 pixels tall. The mouse
        /// handlers test against it, and Checked invalidates it.
        /// </summary>
        private Rectangle _labelRect = Rectangle.Empty;
        private Font _labelFont;
        private Color _labelColor;
        /// <summary>
        /// Border outline, rebuilt in place by RecalculateBounds, then filled and stroked by
        /// OnPaint.
        /// </summary>
        private GraphicsPath _boundsPath = new GraphicsPath();
        private LinearGradientBrush _gradient = null;
        private bool _checked = true;
        private bool _showCheckBox;
        private bool _highlightCheckBox;
        /// <summary>
        /// Empty means it is recomputed from _labelRect the next time the check box is painted;
        /// RecalculateBounds and ResetGradients(true) clear it.
        /// </summary>
        private Rectangle _checkBoxRect = Rectangle.Empty;
        private LinearGradientBrush _checkBoxGradient;
        #endregion

        #region Constructors
        public NorneniaGroupBox() {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Opaque stops the system from painting the background, which is why OnPaint clears
            // with BackColor itself before drawing.
            this.SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.Opaque |
                ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.DoubleBuffer,
                true);
            _pen = new Pen(Color.Black);
            // The label font is a private copy that is disposed with the control; later changes to
            // Font do not replace it.
            _labelFont = (Font)Font.Clone();
            _labelColor = ForeColor;
        }
        #endregion

        #region Dispose
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null)
                    components.Dispose();
                if (_boundsPath != null)
                    _boundsPath.Dispose();
                if (_pen != null)
                    _pen.Dispose();
                if (_brush != null)
                    _brush.Dispose();
                if (_stringFormat != null)
                    _stringFormat.Dispose();
                if (_labelFont != null)
                    _labelFont.Dispose();
                if (_gradient != null)
                    _gradient.Dispose();
                if (_checkBoxGradient != null)
                    _checkBoxGradient.Dispose();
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
        }
        #endregion

        #region Properties
        private StringFormat StringFormat {
            get {
                if (_stringFormat == null) {
                    // Built once from the typographic format, centered both ways, with ellipsis
                    // trimming; used for the label and disposed with the control.
                    _stringFormat = new StringFormat(StringFormat.GenericTypographic);
                    _stringFormat.LineAlignment = StringAlignment.Center;
                    _stringFormat.Alignment = StringAlignment.Center;
                    _stringFormat.Trimming |= StringTrimming.EllipsisCharacter;
                }
                return _stringFormat;
            }
        }
        #endregion

        #region Methods and Event Handlers
        /// <summary>
        /// The check box gradient is always dropped. checkBoxOnly keeps the background gradient but
        /// clears _checkBoxRect, so the box follows a changed label. false also drops the
        /// background brush, which was built for the old rectangle or colors.
        /// </summary>
        private void ResetGradients(bool checkBoxOnly) {
            if (_gradient != null && !checkBoxOnly) {
                _gradient.Dispose();
                _gradient = null;
            }
            if (_checkBoxGradient != null) {
                _checkBoxGradient.Dispose();
                _checkBoxGradient = null;
            }
            if (checkBoxOnly)
                _checkBoxRect = Rectangle.Empty;
        }
        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);

            Graphics g = e.Graphics;
            Rectangle r = ClientRectangle;

            g.SmoothingMode = SmoothingMode.HighQuality;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

            // Invalidate(_checkBoxRect) from the mouse handlers yields a clip rectangle equal to
            // it; then the background and label are skipped and only the box, which fills that
            // rectangle, is redrawn.
            bool checkBoxOnlyInvalidate = e.ClipRectangle.Equals(_checkBoxRect);
            if (!checkBoxOnlyInvalidate) {
                g.Clear(BackColor);
                if (!_bgColor1.IsEmpty && !_bgColor2.IsEmpty) {
                    if (_gradient == null) {
                        // Built for the client rectangle on first use and kept until
                        // ResetGradients. The blend starts at 90% BgColor2, dips to pure BgColor1
                        // at 30% of the height and reaches BgColor2 at the bottom.
                        _gradient = new LinearGradientBrush(r, _bgColor1, _bgColor2, LinearGradientMode.Vertical);
                        // create a blend object to put custom weighting on the gradient distribution
                        Blend blend = new Blend();
                        blend.Positions = new float[] { 0.0f, 0.3f, 1.0f };
                        blend.Factors = new float[] { 0.9f, 0.0f, 1f };
                        _gradient.Blend = blend;
                    }
                    g.FillPath(_gradient, _boundsPath);
                }
                g.DrawPath(_pen, _boundsPath);
            }

            bool showText = this.Text != null && this.Text.Length > 0;
            if (_showCheckBox || showText) {
                if (!checkBoxOnlyInvalidate) {
                    // Example, left aligned, corner radius 1, text 50x14 with a check box: x = 10,
                    // the text goes in (28, 0, 50, 14), the patch over the border is (10, 4, 68,
                    // 6) and the check box hit area becomes (14, 1, 68, 12).
                    int margin = _showCheckBox ? 18 : 0;
                    // Width left for the text inside the corners; it limits the measured text and
                    // is the base for centering.
                    int w = r.Width - (_cornerRadius << 1) - margin;
                    Size textSize = _showCheckBox ? new Size(margin, CheckBoxSize) : Size.Empty;
                    if (showText) {
                        Size s = Utils.MeasureText(g, LabelFont, Text, w);
                        textSize.Width += s.Width;
                        if (s.Height > textSize.Height) {
                            textSize.Height = s.Height;
                        }
                    }

                    int x = 0;
                    int edgeMargin = Math.Max(10, _cornerRadius);
                    switch (_textAlign) {
                        case HorizontalAlignment.Left:
                            x = r.X + edgeMargin;
                            break;
                        case HorizontalAlignment.Right:
                            x = r.Right - edgeMargin - textSize.Width;
                            break;
                        case HorizontalAlignment.Center:
                            // Centered: half the leftover width, past edgeMargin; w 200 and a
                            // label 68 wide give x = 10 + 66 = 76.
                            x = edgeMargin + r.X + ((w - textSize.Width) >> 1);
                            break;
                    }
                    Rectangle labelRect = new Rectangle(x + margin, r.Y, textSize.Width - margin, textSize.Height);

                    // paint over borders
                    if (_brush == null) _brush = new SolidBrush(BackColor);
                    else _brush.Color = BackColor;
                    // Erases the border behind the label, trimmed by 4 pixels top and bottom, so
                    // the top line appears broken by the caption.
                    g.FillRectangle(_brush, new Rectangle(labelRect.X - margin,
                            labelRect.Y + 4,
                            labelRect.Width + margin,
                            labelRect.Height - 8));

                    _brush.Color = LabelColor;
                    g.DrawString(Text, LabelFont, _brush, labelRect, StringFormat);
                    if (_showCheckBox) {
                        _labelRect.X = labelRect.X - margin + 4;
                        _labelRect.Y = labelRect.Y + ((labelRect.Height - CheckBoxSize) >> 1);
                        _labelRect.Width = labelRect.Width + margin;
                        _labelRect.Height = CheckBoxSize;
                    }
                }

                if (_showCheckBox) {
                    if (_checkBoxRect.IsEmpty) {
                        // The box takes the top-left corner of the hit area, so hovering the
                        // caption text also highlights the box.
                        _checkBoxRect = new Rectangle(_labelRect.Location, new Size(CheckBoxSize, CheckBoxSize));
                    }
                    if (_checkBoxGradient == null) {
                        // Colors come from lightened background colors, or from system control
                        // colors when those are unset.
                        _checkBoxGradient = new LinearGradientBrush(_checkBoxRect,
                            _bgColor2.IsEmpty ? SystemColors.Control : ControlPaint.Light(_bgColor2),
                            _bgColor1.IsEmpty ? SystemColors.ControlLightLight : ControlPaint.LightLight(_bgColor1),
                            LinearGradientMode.ForwardDiagonal);
                    }
                    g.FillRectangle(_checkBoxGradient, _checkBoxRect);
                    g.DrawRectangle(_pen, _checkBoxRect);
                    if (_checked) {
                        // For a 12-pixel box at (14, 1) the tick runs through (17, 6), (20, 9) and
                        // (24, 3): a short stroke down, then a long one up.
                        int centerX = _checkBoxRect.X + (_checkBoxRect.Width >> 1);
                        int centerY = _checkBoxRect.Y + (_checkBoxRect.Height >> 1) - 1;
                        int marginX = (_checkBoxRect.Width - 3) >> 1, marginY = (_checkBoxRect.Height - 4) >> 1;
                        var pts = new[] {
                            new Point(centerX - marginX + 1, centerY),
                            new Point(centerX, centerY + marginY -1),
                            new Point(centerX + marginX, centerY - marginY +1)};
                        using (Pen p = new Pen(Brushes.Green, 2.0f)) {
                            g.DrawLines(p, pts);
                        }
                    }
                    if (_highlightCheckBox) {
                        // A gold inner frame marks the hover state.
                        g.DrawRectangle(Pens.Gold, _checkBoxRect.X + 1, _checkBoxRect.Y + 1, _checkBoxRect.Width - 2, _checkBoxRect.Height - 2);
                    }
                }
            }
        }
        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            if (_showCheckBox) {
                // Hovering the caption counts as hovering the box; only a change of state redraws
                // the box.
                bool contains = _labelRect.Contains(e.X, e.Y);
                if (_highlightCheckBox != contains) {
                    _highlightCheckBox = contains;
                    Invalidate(_checkBoxRect);
                }
            }
        }
        protected override void OnMouseLeave(EventArgs e) {
            base.OnMouseLeave(e);
            if (_highlightCheckBox) {
                _highlightCheckBox = false;
                Invalidate(_checkBoxRect);
            }
        }
        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            // Toggles on release, not on press, and only while the pointer is over the hit area.
            if (_highlightCheckBox && e.Button == MouseButtons.Left) {
                Checked = !_checked;
                Invalidate(_checkBoxRect);
            }
        }
        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);
            // A new size moves the border corners and leaves the gradient built for the old
            // rectangle stale; ResizeRedraw handles the repaint.
            RecalculateBounds();
            ResetGradients(false);
        }
        protected override void OnFontChanged(EventArgs e) {
            base.OnFontChanged(e);
            RecalculateBounds();
            ResetGradients(false);
            Invalidate();
        }
        protected override void OnTextChanged(EventArgs e) {
            base.OnTextChanged(e);
            RecalculateBounds();
            // Text changes the border's top offset and the label layout, but not the rectangle the
            // background gradient was built for.
            ResetGradients(true);
            Invalidate();
        }
        private void RecalculateBounds() {
            int diameter = _cornerRadius << 1;
            // With a caption, the border's top edge drops by half the label font's height so the
            // text straddles that edge.
            int labelHeight = (Text != null && Text.Length > 0) ? LabelFont.Height >> 1 : 0;

            Rectangle bounds = ClientRectangle;
            _boundsPath.Reset();
            _boundsPath.AddArc(bounds.X, bounds.Y + labelHeight, diameter, diameter, 180, 90);
            // Right and bottom arcs are inset by one pixel so the 1-pixel pen stays inside the
            // client area.
            _boundsPath.AddArc(bounds.Right - diameter - 1, bounds.Y + labelHeight, diameter, diameter, 270, 90);
            _boundsPath.AddArc(bounds.Right - diameter - 1, bounds.Bottom - diameter - 1, diameter, diameter, 0, 90);
            _boundsPath.AddArc(bounds.X, bounds.Bottom - diameter - 1, diameter, diameter, 90, 90);
            _boundsPath.CloseFigure();

            // The label may have moved, so the check box position is recomputed on the next paint.
            _checkBoxRect = Rectangle.Empty;
        }
        #endregion

        #region Public Properties
        [DefaultValue(1)]
        public int CornerRadius {
            get { return _cornerRadius; }
            set {
                if (_cornerRadius != value) {
                    _cornerRadius = value;
                    RecalculateBounds();
                    Invalidate();
                }
            }
        }
        [DefaultValue(typeof(Color), "Black")]
        public Color BorderColor {
            get { return _pen.Color; }
            set {
                if (_pen.Color != value) {
                    _pen.Color = value;
                    Invalidate();
                }
            }
        }
        [DefaultValue(typeof(Color), "")]
        public Color BgColor1 {
            get { return _bgColor1; }
            set {
                if (_bgColor1 != value) {
                    _bgColor1 = value;
                    ResetGradients(false);
                    Invalidate();
                }
            }
        }
        [DefaultValue(typeof(Color), "")]
        public Color BgColor2 {
            get { return _bgColor2; }
            set {
                if (_bgColor2 != value) {
                    _bgColor2 = value;
                    ResetGradients(false);
                    Invalidate();
                }
            }
        }
        [DefaultValue(HorizontalAlignment.Left)]
        public HorizontalAlignment TextAlign {
            get { return _textAlign; }
            set {
                if (_textAlign != value) {
                    _textAlign = value;
                    // Alignment moves the label, so the check box and its gradient are rebuilt at
                    // the new place.
                    ResetGradients(true);
                    Invalidate();
                }
            }
        }

        public Font LabelFont {
            get { return _labelFont; }
            set {
                // Compared by reference, so assigning an equal but distinct Font object still
                // counts as a change. A copy of the caller's font is kept, as in the constructor,
                // and the copy it replaces is released.
                if (_labelFont != value) {
                    _labelFont.Dispose();
                    _labelFont = (Font)value.Clone();
                    RecalculateBounds();
                    ResetGradients(true);
                    Invalidate();
                }
            }
        }

        public Color LabelColor {
            get { return _labelColor; }
            set {
                if (_labelColor != value) {
                    _labelColor = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// The setter only repaints; the check box hit area is worked out during that paint.
        /// </summary>
        public bool ShowCheckBox {
            get { return _showCheckBox; }
            set {
                if (_showCheckBox != value) {
                    _showCheckBox = value;
                    Invalidate();
                }
            }
        }
        [DefaultValue(true)]
        public bool Checked {
            get { return _checked; }
            set {
                // Each direct child is enabled when checked and disabled when unchecked, with
                // layout suspended around the loop. Only the hit area is repainted, then
                // CheckedChanged fires with the new state.
                if (_checked != value) {
                    _checked = value;
                    SuspendLayout();
                    for (int i = 0; i < this.Controls.Count; ++i) {
                        this.Controls[i].Enabled = value;
                    }
                    ResumeLayout();
                    Invalidate(_labelRect);
                    if (CheckedChanged != null) {
                        CheckedChanged(this, _checked);
                    }
                }
            }
        }
        #endregion
    }
}
