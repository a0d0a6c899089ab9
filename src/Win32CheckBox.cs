/*
 * Presents the button window as a checkbox: the constructor switches the style and toggles the
 * state on each click, and Checked maps a nullable bool onto BM_GETCHECK and BM_SETCHECK messages
 * sent to the control.
 */
using System.Windows.Forms;

namespace System.Windows
{
    /// <summary>
    /// A checkbox Window Form.
    /// </summary>
    public class Win32CheckBox : Win32Button
    {
        private int BM_GETCHECK = 0xF0;
        private int BM_SETCHECK = 0xF1;

        public enum CheckedState
        {
            CHECKED = 1,
            INDETERMINATE = 2,
            UNCHECKED = 0
        };

        public Win32CheckBox()
        {
            Style = WinAPI.WindowStyles.BS_CHECKBOX;
            Click += new MouseEventHandler(Win32CheckBox_Click);
        }

        void Win32CheckBox_Click(object sender, MouseEventArgs e)
        {
            // The getter yields only true or false, so a click on an indeterminate box (state 2,
            // read as true) sets it unchecked.
            Checked = !Checked;
        }

        /// <summary>
        /// Property, Gets/Sets the checkbox status, setting null makes it indeterminate.
        /// </summary>
        public bool? Checked
        {
            get
            {
                // Any nonzero state, including indeterminate 2, converts to true.
                return Convert.ToBoolean(SendMessage(BM_GETCHECK, 0, 0).ToInt64());
            }
            set
            {
                if (value == true)
                {
                    SendMessage(BM_SETCHECK, (int)CheckedState.CHECKED, 0);
                }

                if (value == false)
                {
                    SendMessage(BM_SETCHECK, (int)CheckedState.UNCHECKED, 0);
                }

                if (value == null)
                {
                    SendMessage(BM_SETCHECK, (int)CheckedState.INDETERMINATE, 0);
                }
            }
        }
    }
}
