/*
 * A text entry shown as a clickable tab in a Header, with a free Tag for caller data.
 */
using System.ComponentModel;
using System.Drawing;

namespace Nornenia.UI {
    [TypeConverter(typeof(HeaderItemConverter))]
    public class HeaderItem {
        #region Fields
        private string _text;
        internal Header Owner;
        /// <summary>
        /// Written by Header.OnPaint with the item's text rectangle and read by Header.OnMouseMove
        /// for hit-testing; empty until painted.
        /// </summary>
        internal Rectangle Bounds;
        private object _tag;

        #endregion
        #region Constructors
        public HeaderItem() : this(null) { }
        public HeaderItem(string text) {
            _text = text;
        }
        #endregion

        #region Properties
        public string Text {
            get { return _text; }
            set {
                // Only a real change repaints, and only when Owner is set.
                if (value != _text) {
                    _text = value;
                    if (Owner != null)
                        Owner.Invalidate();
                }
            }
        }

        [Browsable(false)]
        public Header Header {
            get { return Owner; }
        }
        [Browsable(false)]
        public object Tag {
            get { return _tag; }
            set { _tag = value; }
        }
        #endregion
    }
}
