using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Nornenia.UI
{
    /// <summary>
    /// A tool strip with no border regardless of the enabled/disabled state
    /// and regardless of the RenderMode chosen.
    /// </summary>
    public class BorderlessToolStrip : ToolStrip
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public BorderlessToolStrip() 
            : base()
        {
        }

        /// <summary>
        /// Constructor.
        /// 
        /// </summary>
        /// <param name="items">A list of ToolStripItems</param>
        public BorderlessToolStrip(params ToolStripItem[] items) 
            : base(items)
        {
        }
        #endregion

        #region Event handlers.
        /// <summary>
        /// Override of the base wnd proc. Route wnd proc routing
        /// requests to either OnNcPaint or OnNcCalcSize for
        /// non client painting when necessary.
        /// </summary>
        /// <param name="m">Messages.</param>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int)WindowMessages.WM_NCCALCSIZE)
            {
                // OnNcCalcSize always sets Result to zero, so the base handler never sees
                // WM_NCCALCSIZE.
                OnNcCalcSize(ref m);

                if (m.Result == IntPtr.Zero)
                    return;
            }

            if (m.Msg == (int)WindowMessages.WM_NCPAINT)
            {
                // OnNcPaint sets Result to zero in a finally block, so WM_NCPAINT returns here on
                // every path and the base never paints its own border.
                OnNcPaint(ref m);

                if (m.Result == IntPtr.Zero)
                    return;
            }

            // All other messages, and any non-zero result a derived override leaves, go to the
            // base handler.
            base.WndProc(ref m);
        }

        /// <summary>
        /// Calculate client size for painting. This is overriden
        /// so we can leave room for the border painting.
        /// </summary>
        /// <param name="m">Message parameter passed by the wnd proc.</param>
        protected virtual void OnNcCalcSize(ref Message m)
        {
            // NOTE: we delibrately do not call the base here.

            // When wParam is FALSE the lParam points to a RECT.
            // The RECt. represents the proposed new client area.
            if (m.WParam == User32.FALSE)
            {
                // Both branches shrink the proposed client area by one pixel on each side. That
                // leaves a one-pixel non-client frame, which OnNcPaint fills with BackColor.
                User32.RECT rect = 
                    (User32.RECT)m.GetLParam(typeof(User32.RECT));

                // For example, a 100 x 25 window gets a 98 x 23 client area starting at (1, 1).
                rect.left++;
                rect.top++;
                rect.right--;
                rect.bottom--;

                // The changed copy must be written back to the native buffer, or Windows keeps the
                // original rectangle.
                Marshal.StructureToPtr(rect, m.LParam, true);
            }
            else if (m.WParam == User32.TRUE)
            {
                // When wParam is TRUE the lParam points to a structure
                // of structures. The first structure in the structure
                // root substructure defines the proposed new client
                // area. Similarly the second substructure defines
                // where the current client area belonged.
                User32.NCCALCSIZE_PARAMS rootStruct = 
                    (User32.NCCALCSIZE_PARAMS)m.GetLParam(typeof(User32.NCCALCSIZE_PARAMS));

                // Only rgrc0, the proposed client rectangle, is changed. The other rectangles are
                // written back as they were read.
                rootStruct.rgrc0.left++;
                rootStruct.rgrc0.top++;
                rootStruct.rgrc0.right--;
                rootStruct.rgrc0.bottom--;
                // Similarly, the other substructures are available to us depending on the needs of the caller.
                // They're the same nested structure format as above.
                Marshal.StructureToPtr(rootStruct, m.LParam, true);
            }

            // Signal that we have dealt with this in the affirmative.
            m.Result=IntPtr.Zero;
        }

        /// <summary>
        /// Do the actual painting of the chrome when requested. We need to do it ourselves.
        /// </summary>
        /// <param name="m">Message parameters</param>
        protected virtual void OnNcPaint(ref Message m)
        {
            // Get our handles.
            IntPtr windowHandle = m.HWnd;
            // wParam carries the update region handle. A value of 1 means the whole window frame.
            IntPtr regionHandle = m.WParam;

            // Get the window rect. This forms the full dimensions of the actual window.
            User32.RECT winRect = new User32.RECT();

            // Return early if we don't have a valid window.
            if (!User32.GetWindowRect(windowHandle, ref winRect))
                return;

            // Find the full size of the window.
            Rectangle rect = new Rectangle(0, 0, winRect.right - winRect.left, winRect.bottom - winRect.top);

            // Return early if we are empty in either dimension.
            if (rect.Width == 0 || rect.Height == 0)
                return;

            // The region is only wrapped so it can be disposed in the outer finally block.
            Region region = null;

            // Get the full dimensions of the window, device context, inclusing client and chrome.
            IntPtr hdc = User32.GetWindowDC(Handle);

            // Return early if the get call failed.
            if (hdc == IntPtr.Zero)
                return;

            // The outer finally releases the window DC and sets Result, even after an early return
            // or an exception.
            try
            {
                //a region of 1 stands for the entire window region
                if (regionHandle != (IntPtr)1)
                    region = Region.FromHrgn(regionHandle);

                // Paint into an offscreen copy of the window.
                IntPtr memoryDeviceContext = Gdi32.CreateCompatibleDC(hdc);
                // The bitmap covers the whole window, frame and client area, in window coordinates
                // starting at (0, 0).
                IntPtr memoryBitmap = Gdi32.CreateCompatibleBitmap(hdc, rect.Width, rect.Height);

                try
                {
                    // The window contents are copied in first, so pixels outside the frame survive
                    // the copy back.
                    Gdi32.SelectObject(memoryDeviceContext, memoryBitmap);

                    // Copy the current window contents, we need an entire repaint after all.
                    Gdi32.BitBlt(memoryDeviceContext, 0, 0, rect.Width, rect.Height, hdc, 0, 0, Gdi32.BitBltRop.SRCCOPY);

                    // Clip the region.
                    using (Graphics graphics = Graphics.FromHdc(memoryDeviceContext))
                    {
                        // The excluded interior matches the one-pixel inset from OnNcCalcSize.
                        // Clear therefore paints only the frame ring.
                        using (Region finalRegion = new Region(rect))
                        {
                            // For a 100 x 25 window the interior is (1, 1, 98, 23), and only the
                            // outer one-pixel ring is cleared.
                            Rectangle interiorRect = new Rectangle(rect.X + 1, rect.Y + 1, rect.Width - 2, rect.Height - 2);

                            // Do some clipping preperations.
                            finalRegion.Exclude(interiorRect);

                            // Indicate that out clipping region is the final region so we are doing atomic clipping calls.
                            graphics.Clip = finalRegion;

                            // Draw the body of the box, just the non client area since we have already clipped
                            // to just the chrome.
                            graphics.Clear(BackColor);
                        }
                    }

                    // Put the image back.
                    Gdi32.BitBlt(hdc, 0, 0, rect.Width, rect.Height, memoryDeviceContext, 0, 0, Gdi32.BitBltRop.SRCCOPY);

                    // This return still runs both finally blocks, so the GDI objects and the DC
                    // are released.
                    return;
                }
                finally
                {
                    // The bitmap and memory DC are created on every paint and freed here each
                    // time; the DC goes first, so the bitmap is no longer selected into it.
                    Gdi32.DeleteDC(memoryDeviceContext);
                    Gdi32.DeleteObject(memoryBitmap);
                }
            }
            finally
            {
                ////return 0 to the window
                m.Result = IntPtr.Zero;

                //cleanup
                if (hdc != IntPtr.Zero)
                    User32.ReleaseDC(windowHandle, hdc);

                // This is null when wParam was 1, because no region was wrapped then.
                if (region != null)
                    region.Dispose();
            }
        }
        #endregion
    }
}
