/*
 * Creates a static text window on a thread that runs its message loop, then destroys the window
 * when the loop ends.
 */
using System.Threading;

namespace System.Windows
{
    /// <summary>
    /// A label/text Window Form.
    /// </summary>
    public class Win32Label : Win32Window
    {
        public Win32Label()
            : base(IntPtr.Zero)
        {
            ManualResetEvent Wait = new ManualResetEvent(false);
            new Thread(new ThreadStart(delegate
            {
                hWnd = WinAPI.CreateWindow(WinAPI.WindowTypes.Static, WindowProcedure);
                // Signalled before the loop so the constructor returns with hWnd set.
                Wait.Set();
                MessageLoop();
                Destroy();
            })).Start();
            Wait.WaitOne();
        }
    }
}
