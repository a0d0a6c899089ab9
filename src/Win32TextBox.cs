/*
 * Creates a multiline edit window that scrolls vertically as text grows and takes Enter as a
 * newline; a dedicated thread owns it and runs its message loop.
 */
using System.Threading;

namespace System.Windows
{
    /// <summary>
    /// A text box Window Form.
    /// </summary>
    public class Win32TextBox : Win32Window
    {
        public Win32TextBox()
            : base(IntPtr.Zero)
        {
            ManualResetEvent Wait = new ManualResetEvent(false);
            new Thread(new ThreadStart(delegate
            {
                hWnd = WinAPI.CreateWindow(WinAPI.WindowTypes.Edit, WinAPI.WindowStyles.ES_MULTILINE | WinAPI.WindowStyles.ES_AUTOVSCROLL | WinAPI.WindowStyles.ES_WANTRETURN, WindowProcedure);
                Wait.Set();
                MessageLoop();
                Destroy();
            })).Start();
            // Blocks until hWnd is assigned.
            Wait.WaitOne();
        }
    }
}
