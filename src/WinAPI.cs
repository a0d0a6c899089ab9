/*
 * Creates native windows of four system classes and subclasses each one by putting a managed
 * delegate in place of its window procedure. The delegate and the procedure it replaced are stored
 * together in Procedures under the window's handle. Win32Window.WindowProcedure looks the replaced
 * procedure up there to forward each message, and Win32Window.Destroy drops the entry.
 * CreateWindow, WindowProcedure and Destroy each lock Procedures while touching it.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace System.Windows
{
    /// <summary>
    /// Creates the controls' native windows, and declares the user32.dll functions that they use.
    /// </summary>
    public static class WinAPI
    {
        const int GWLP_WNDPROC = -4;

        /// <summary>
        /// Each name goes through ToString() as the class name for CreateWindowEx, so a member must
        /// match a registered window class exactly.
        /// </summary>
        public enum WindowTypes
        {
            Button,
            Static,
            Edit,
            ListBox
        }

        [Flags]
        public enum WindowStyles : uint
        {
            BS_CHECKBOX = 0x2,
            ES_MULTILINE = 0x4,
            ES_AUTOVSCROLL = 0x40,
            ES_WANTRETURN = 0x1000,
            LBS_STANDARD = 0xA00003,
            WS_VISIBLE = 0x10000000
        }

        public delegate IntPtr WindowProc(IntPtr hWnd, uint Message, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// GetMessage writes this struct, so its fields keep the native MSG order, with X and Y
        /// taking the place of its point.
        /// </summary>
        internal struct MSG
        {
            public IntPtr hWnd;
            public uint Message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint Time;
            public int X;
            public int Y;
        }

        /// <summary>
        /// Each window's procedure, kept alive while the window lives, and its class's own procedure.
        /// </summary>
        internal static Dictionary<IntPtr, Tuple<WindowProc, IntPtr>> Procedures = new Dictionary<IntPtr, Tuple<WindowProc, IntPtr>>();

        public static IntPtr CreateWindow(WindowTypes Type, WindowProc Procedure)
        {
            return CreateWindow(Type, 0, Procedure);
        }

        /// <summary>
        /// Creates a visible window owned by the calling thread, subclassed by the procedure.
        /// </summary>
        public static IntPtr CreateWindow(WindowTypes Type, WindowStyles Style, WindowProc Procedure)
        {
            // Every window starts at 0,0 with a 200 by 200 size, no parent and an empty title, and
            // it is visible whatever style is passed.
            IntPtr hWnd = CreateWindowEx(0, Type.ToString(), "", Style | WindowStyles.WS_VISIBLE, 0, 0, 200, 200, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            lock (Procedures)
            {
                // SetWindowLongPtr returns the procedure it replaced, which is stored as Item2.
                // Holding the delegate as Item1 keeps it from being collected while native code
                // can still call its pointer.
                Procedures[hWnd] = Tuple.Create(Procedure, SetWindowLongPtr(hWnd, GWLP_WNDPROC, Marshal.GetFunctionPointerForDelegate(Procedure)));
            }
            return hWnd;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr CreateWindowEx(uint ExStyle, string ClassName, string WindowName, WindowStyles Style, int X, int Y, int Width, int Height, IntPtr Parent, IntPtr Menu, IntPtr Instance, IntPtr Param);

        [DllImport("user32.dll")]
        internal static extern IntPtr CallWindowProc(IntPtr Procedure, IntPtr hWnd, uint Message, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern bool DestroyWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int Index);

        [DllImport("user32.dll")]
        internal static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int Index, IntPtr Value);

        [DllImport("user32.dll")]
        internal static extern void PostQuitMessage(int ExitCode);

        /// <summary>
        /// Returns 0 on WM_QUIT and -1 on error, so a loop that tests for a positive result stops
        /// on either.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern int GetMessage(out MSG Msg, IntPtr hWnd, uint First, uint Last);

        [DllImport("user32.dll")]
        internal static extern bool TranslateMessage(ref MSG Msg);

        [DllImport("user32.dll")]
        internal static extern IntPtr DispatchMessage(ref MSG Msg);
    }
}
