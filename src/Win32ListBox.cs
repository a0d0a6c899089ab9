using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace System.Windows
{
    /// <summary>
    /// A ListBox Window Form.
    /// </summary>
    public class Win32ListBox : Win32Window
    {
        public delegate void _selection(Win32ListBox instance, int NewIndex, string ItemString, IntPtr ItemData);
        public delegate void _itemremove(Win32ListBox instance, string ItemRemoved);
        public delegate void _itemadd(Win32ListBox instance, string ItemAdded);
        int LB_ADDSTRING = 0x0180;
        int LB_SETCURSEL = 0x0186;
        int LB_GETSEL = 0x0187;
        int LB_GETCOUNT = 0x018B;
        int LB_GETTEXT = 0x0189;
        int LB_GETTEXTLEN = 0x018A;
        int LB_GETITEMDATA = 0x0199;
        int LB_SETITEMDATA = 0x019A;
        int LB_DELETESTRING = 0x0182;
        /// <summary>
        /// The empty delegates mean the events can be raised without a null check, even when nobody
        /// has subscribed.
        /// </summary>
        _selection selectionFuncs = delegate { };
        _itemadd additemFuncs = delegate { };
        _itemremove itemremoveFuncs = delegate { };
        /// <summary>
        /// Starts at -1, the value SelectedItem returns when nothing is selected, so the first real
        /// selection raises SelectedItemChanged.
        /// </summary>
        int lastindex = -1;

        public event _selection SelectedItemChanged
        {
            add { selectionFuncs = (_selection)Delegate.Combine(selectionFuncs, value); }
            remove { selectionFuncs = (_selection)Delegate.Remove(selectionFuncs, value); }
        }

        public event _itemadd ItemAdded
        {
            add { additemFuncs = (_itemadd)Delegate.Combine(additemFuncs, value); }
            remove { additemFuncs = (_itemadd)Delegate.Remove(additemFuncs, value); }
        }

        public event _itemremove ItemRemoved
        {
            add { itemremoveFuncs = (_itemremove)Delegate.Combine(itemremoveFuncs, value); }
            remove { itemremoveFuncs = (_itemremove)Delegate.Remove(itemremoveFuncs, value); }
        }

        public Win32ListBox()
            : base(IntPtr.Zero)
        {
            ManualResetEvent Wait = new ManualResetEvent(false);
            new Thread(new ThreadStart(delegate
            {
                // The input handlers are attached before Wait.Set, so they are in place before the
                // constructor returns.
                hWnd = WinAPI.CreateWindow(WinAPI.WindowTypes.ListBox, WinAPI.WindowStyles.LBS_STANDARD, WindowProcedure);
                MouseScroll += new MouseEventHandler(Win32ListBox_MouseScroll);
                MouseDown += new MouseEventHandler(Win32ListBox_MouseDown);
                KeyDown += new KeyEventHandler(Win32ListBox_KeyDown);
                Wait.Set();
                MessageLoop();
                Destroy();
            })).Start();
            Wait.WaitOne();
        }

        void Win32ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            CheckChange();
        }

        void Win32ListBox_MouseDown(object sender, MouseEventArgs e)
        {
            CheckChange();
        }

        void Win32ListBox_MouseScroll(object sender, MouseEventArgs e)
        {
            // A positive wheel delta moves the selection up one item, and it never goes below
            // index 0 nor past the last item.
            if (e.Delta > 0)
            {
                if (SelectedItem > 0)
                {
                    SelectedItem--;
                }
            }
            else if (SelectedItem < ItemCount - 1)
            {
                SelectedItem++;
            }
        }

        void CheckChange()
        {
            // The event fires only when the index differs from the last one reported. A change
            // back to -1 (no selection) also fires it, with -1 as the index.
            if (lastindex != SelectedItem)
            {
                lastindex = SelectedItem;
                selectionFuncs(this, lastindex, ItemString(lastindex), ItemData(lastindex));
            }
        }
        /// <summary>
        /// Gets or sets the selected listbox item.
        /// </summary>
        public int SelectedItem
        {
            get
            {
                // Each item is queried with LB_GETSEL, and the first selected index is returned.
                // An empty or unselected list gives -1.
                for (int i = 0; i < ItemCount; i++)
                    if (SendMessage(LB_GETSEL, i, 0).ToInt32() != 0)
                        return i;
                return -1;
            }
            set
            {
                SendMessage(LB_SETCURSEL, value, 0);
                CheckChange();
            }
        }
        /// <summary>
        /// Gets or sets the number of items held within the listbox.
        /// </summary>
        public int ItemCount
        {
            get
            {
                return SendMessage(LB_GETCOUNT, 0, 0).ToInt32();
            }
            private set { }
        }
        /// <summary>
        /// Returns a string of the item at the index provided.
        /// </summary>
        /// <param name="index">Index to the listbox item.</param>
        /// <returns></returns>
        public string ItemString(int index)
        {
            // One extra character is added for the terminating null, so "abc" (length 3) gets
            // capacity 4. Math.Max keeps the capacity at least 1 when the length message returns a
            // negative value.
            StringBuilder TextBuffer = new StringBuilder(Math.Max(SendMessage(LB_GETTEXTLEN, index, 0).ToInt32() + 1, 1));
            SendMessage(hWnd, (uint)LB_GETTEXT, index, TextBuffer);

            return TextBuffer.ToString();
        }
        /// <summary>
        /// Sets the item index's data item.
        /// </summary>
        /// <param name="index">Specifies the item index to set its data value.</param>
        /// <param name="Data">The new data to apply.</param>
        public void SetItemData(int index, IntPtr Data)
        {
            SendMessage(hWnd, LB_SETITEMDATA, new IntPtr(index), Data);
        }
        /// <summary>
        /// Gets the item index's data item.
        /// </summary>
        /// <param name="index">Specifies the item index to grab it data value from.</param>
        /// <returns></returns>
        public IntPtr ItemData(int index)
        {
            return SendMessage(LB_GETITEMDATA, index, 0);
        }

        public void AddItem(string ItemText)
        {
            // ItemAdded is raised only by this overload, after the item and its data are stored.
            // Calling the two-argument overload directly raises no event.
            AddItem(ItemText, IntPtr.Zero);
            additemFuncs(this, ItemText);
        }
        public void AddItem(string ItemText, IntPtr Data)
        {
            // The unmanaged copy is needed only while SendMessage runs. The list box stores its
            // own copy of the text, so the buffer is freed immediately afterwards.
            // The list is sorted, so the data goes to the index that LB_ADDSTRING returns.
            IntPtr newItem = Marshal.StringToHGlobalAuto(ItemText);
            int index;
            try
            {
                index = SendMessage(hWnd, LB_ADDSTRING, IntPtr.Zero, newItem).ToInt32();
            }
            finally
            {
                Marshal.FreeHGlobal(newItem);
            }
            SetItemData(index, Data);
        }

        public void RemoveItem(int index)
        {
            // The text is read before deleting, because the index no longer refers to this item
            // after LB_DELETESTRING.
            string name = ItemString(index);
            SendMessage(LB_DELETESTRING, index, 0);
            itemremoveFuncs(this, name);
        }
    }
}
