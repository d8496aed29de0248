/*
 * Removes the sunken client-edge border from the standard date-time picker once its native window
 * exists. When the handle is created, it reads the window's extended style through user32, clears
 * the client-edge bit and writes the style back. It then calls SetWindowPos so Windows recomputes
 * the non-client frame. The work lives in OnHandleCreated, so it runs again whenever the handle is
 * recreated.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Nornenia.UI
{
    /// <summary>
    /// System datetimepicker but fully customizable content formatting with no border.
    /// </summary>
    public class BorderlessDateTimePicker : DateTimePicker
    {
        //style
        private const Int32 GWL_EXSTYLE = (-20);
        private const Int32 WS_EX_CLIENTEDGE = 512;
        private const Int32 WS_EX_STATICEDGE = 131072;

        //pos
        private const Int32 SWP_FRAMECHANGED = 32;
        private const Int32 SWP_NOACTIVATE = 16;
        private const Int32 SWP_NOMOVE = 2;
        private const Int32 SWP_NOOWNERZORDER = 512;
        private const Int32 SWP_NOREDRAW = 8;
        private const Int32 SWP_NOSIZE = 1;
        private const Int32 SWP_NOZORDER = 4;
        private const Int32 SWP_SHOWWINDOW = 64;

        #region Native methods.
        [DllImport("user32.dll", EntryPoint="SetWindowLong", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern Int32 SetWindowLong(IntPtr hWnd, Int32 nIndex, Int32 dwNewLong);
        
        [DllImport("user32.dll", EntryPoint="GetWindowLong", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern Int32 GetWindowLong(IntPtr hWnd, Int32 nIndex);

        [DllImport("user32.dll", EntryPoint="SetWindowPos", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern Int32 SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter ,Int32 x, Int32 y, Int32 cx, Int32 cY, UInt32 uFlags);
        #endregion

        #region Constructors
        /// <summary>
        /// Base constructor. Doesn't do much on it own. Just nice to have around.
        /// </summary>
        public BorderlessDateTimePicker()
        {
        }
        #endregion
        
        /// <summary>
        /// Handle creation. Perform native heleper calls here.
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnHandleCreated(EventArgs e)
        {
            // The base call runs first so that Handle refers to a live native window before the
            // style is read.
            base.OnHandleCreated(e);
            
            //bye borders
            Int32 originalWindowStyle = GetWindowLong(Handle, GWL_EXSTYLE);
            // Only the client-edge bit is cleared; every other extended style bit read back is
            // kept as it was.
            originalWindowStyle&= (~WS_EX_CLIENTEDGE);
            SetWindowLong(Handle, GWL_EXSTYLE, originalWindowStyle);
            // Changing the style alone leaves the old frame in place; SWP_FRAMECHANGED forces the
            // frame to be recalculated, while NOMOVE, NOSIZE and NOZORDER make Windows ignore the
            // zero position, size and insert-after arguments.
            SetWindowPos(Handle, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_NOOWNERZORDER | SWP_FRAMECHANGED);
        }
    }
}
