using System.Threading;
using System.Windows.Forms;

namespace System.Windows
{
    /// <summary>
    /// Base button class, make your own buttons that inherit this class.
    /// </summary>
    public class Win32Button : Win32Window
    {
        public Win32Button()
            : base(IntPtr.Zero)
        {
            // The constructor waits until the worker thread has created the window, so hWnd is set
            // before it returns; that thread runs the message loop and later destroys the window.
            ManualResetEvent Wait = new ManualResetEvent(false);
            new Thread(new ThreadStart(delegate
            {
                hWnd = WinAPI.CreateWindow(WinAPI.WindowTypes.Button, WindowProcedure);
                Wait.Set();
                MessageLoop();
                Destroy();
            })).Start();
            Wait.WaitOne();
        }
    }
}
