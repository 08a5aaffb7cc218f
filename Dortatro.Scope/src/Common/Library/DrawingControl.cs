using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Dortatro.Scope.Common.Library
{
    public static class DrawingControl
    {
        private const int WM_SETREDRAW = 11;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, Int32 wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// This method stops the drawing process while updates are done to the controls child controls.
        /// </summary>
        /// <param name="parent"></param>
        public static void SuspendDrawing(Control parent)
        {
            // A zero wParam turns redraw off. Each call must be paired with ResumeDrawing, or the
            // control stays frozen on screen.
            SendMessage(parent.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
        }

        public static void ResumeDrawing(Control parent)
        {
            // Re-enabling redraw alone does not repaint what changed while it was off, so Refresh
            // forces a repaint.
            SendMessage(parent.Handle, WM_SETREDRAW, (IntPtr)1, IntPtr.Zero);
            parent.Refresh();
        }
    }
}
