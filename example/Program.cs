/*
 * Fills a list box with the command-line arguments and prints the events that the check box and
 * list box raise while messages are sent to them by hand. It then closes all five windows. Each
 * SendMessage packs its point or wheel delta into the word that the window procedure unpacks.
 */
using System;
using System.Windows;

/// <summary>
/// Lists the arguments in a list box, works the controls and prints their events.
/// </summary>
static class Program
{
    const int WM_CLOSE = 0x0010;
    const int WM_KEYDOWN = 0x0100;
    const int WM_LBUTTONDOWN = 0x0201;
    const int WM_LBUTTONUP = 0x0202;
    const int WM_MOUSEWHEEL = 0x020A;
    const int VK_DOWN = 0x28;

    static void Main(string[] Items)
    {
        Win32CheckBox CheckBox = new Win32CheckBox();
        Win32ListBox List = new Win32ListBox();
        Win32Window[] Windows = { new Win32Label(), new Win32TextBox(), new Win32Button(), CheckBox, List };
        CheckBox.Click += (Sender, e) => Console.WriteLine("Click");
        List.ItemAdded += (Sender, Text) => Console.WriteLine("ItemAdded: " + Text);
        List.ItemRemoved += (Sender, Text) => Console.WriteLine("ItemRemoved: " + Text);
        List.SelectedItemChanged += (Sender, Index, Text, Data) => Console.WriteLine("SelectedItemChanged: {0} {1} {2}", Index, Text, Data);
        foreach (string Item in Items)
            List.AddItem(Item);
        for (int i = 0; i < List.ItemCount; i++)
            Console.WriteLine("Item {0}: {1}", i, List.ItemString(i));
        // lParam carries Y in its high word and X in its low word, so this is a click at X=0,
        // Y=20.
        List.SendMessage(WM_LBUTTONDOWN, 0, 20 << 16);
        List.SendMessage(WM_KEYDOWN, VK_DOWN, 0);
        // The wheel delta sits in the high word of wParam, and 120 is one notch.
        List.SendMessage(WM_MOUSEWHEEL, 120 << 16, 0);
        for (int i = 0; i < 2; i++)
        {
            CheckBox.SendMessage(WM_LBUTTONUP, 0, 0);
            Console.WriteLine("Checked: " + CheckBox.Checked);
        }
        // With no arguments the list is empty, so this guard skips the removal.
        if (List.ItemCount > 0)
            List.RemoveItem(0);
        foreach (Win32Window Window in Windows)
            Window.SendMessage(WM_CLOSE, 0, 0);
    }
}
