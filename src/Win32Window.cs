using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace System.Windows
{
    /// <summary>
    /// The controls' base: runs a native window's loop and raises its input as events.
    /// </summary>
    public class Win32Window
    {
        const int GWL_STYLE = -16;
        const uint WM_CLOSE = 0x0010;
        const uint WM_KEYDOWN = 0x0100;
        const uint WM_LBUTTONDOWN = 0x0201;
        const uint WM_LBUTTONUP = 0x0202;
        const uint WM_MOUSEWHEEL = 0x020A;

        public IntPtr hWnd;
        public event MouseEventHandler Click, MouseDown, MouseScroll;
        public event KeyEventHandler KeyDown;

        public Win32Window(IntPtr hWnd)
        {
            this.hWnd = hWnd;
        }

        /// <summary>
        /// Adds the style's bits to the window's style.
        /// </summary>
        public WinAPI.WindowStyles Style
        {
            set
            {
                WinAPI.SetWindowLongPtr(hWnd, GWL_STYLE, new IntPtr(WinAPI.GetWindowLongPtr(hWnd, GWL_STYLE).ToInt64() | (long)value));
            }
        }

        /// <summary>
        /// Hands each message to the class's own procedure, then raises the event of its input.
        /// WM_CLOSE ends the message loop instead.
        /// </summary>
        protected IntPtr WindowProcedure(IntPtr hWnd, uint Message, IntPtr wParam, IntPtr lParam)
        {
            if (Message == WM_CLOSE)
            {
                WinAPI.PostQuitMessage(0);
                return IntPtr.Zero;
            }
            IntPtr ClassProcedure;
            lock (WinAPI.Procedures)
            {
                ClassProcedure = WinAPI.Procedures[hWnd].Item2;
            }
            IntPtr Result = WinAPI.CallWindowProc(ClassProcedure, hWnd, Message, wParam, lParam);
            long Point = lParam.ToInt64();
            MouseEventArgs Mouse = new MouseEventArgs(MouseButtons.Left, 1, (short)Point, (short)(Point >> 16), 0);
            if (Message == WM_LBUTTONDOWN)
                MouseDown?.Invoke(this, Mouse);
            if (Message == WM_LBUTTONUP)
                Click?.Invoke(this, Mouse);
            if (Message == WM_MOUSEWHEEL)
                MouseScroll?.Invoke(this, new MouseEventArgs(MouseButtons.None, 0, Mouse.X, Mouse.Y, (short)(wParam.ToInt64() >> 16)));
            if (Message == WM_KEYDOWN)
                KeyDown?.Invoke(this, new KeyEventArgs((Keys)wParam.ToInt32()));
            return Result;
        }

        /// <summary>
        /// Runs the messages of the thread's windows until WM_QUIT.
        /// </summary>
        protected void MessageLoop()
        {
            WinAPI.MSG Msg;
            while (WinAPI.GetMessage(out Msg, IntPtr.Zero, 0, 0) > 0)
            {
                WinAPI.TranslateMessage(ref Msg);
                WinAPI.DispatchMessage(ref Msg);
            }
        }

        /// <summary>
        /// Destroys the window, then lets its procedure go.
        /// </summary>
        protected void Destroy()
        {
            WinAPI.DestroyWindow(hWnd);
            lock (WinAPI.Procedures)
            {
                WinAPI.Procedures.Remove(hWnd);
            }
        }

        /// <summary>
        /// Sends a message to this window and returns its result.
        /// </summary>
        public IntPtr SendMessage(int Message, int wParam, int lParam)
        {
            return SendMessage(hWnd, Message, new IntPtr(wParam), new IntPtr(lParam));
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Message, int wParam, StringBuilder lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Message, IntPtr wParam, IntPtr lParam);
    }
}
