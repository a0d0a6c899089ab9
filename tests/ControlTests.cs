/*
 * Drives each control only through SendMessage with hand-built wParam and lParam values. It checks
 * the events the control raises, or the values it reads back, against an expected sequence. Open
 * records the test's control so that Dispose can send it WM_CLOSE. xUnit builds a fresh instance
 * for each test, so Events and Window start empty every time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Xunit;

/// <summary>
/// The controls' jobs, through the user32.dll stand-in. Each test's window is closed.
/// </summary>
public class ControlTests : IDisposable
{
    const int WM_CLOSE = 0x0010;
    const int WM_KEYDOWN = 0x0100;
    const int WM_LBUTTONDOWN = 0x0201;
    const int WM_LBUTTONUP = 0x0202;
    const int WM_MOUSEWHEEL = 0x020A;
    const int VK_UP = 0x26;
    const int VK_DOWN = 0x28;
    List<string> Events = new List<string>();
    Win32Window Window;

    /// <summary>
    /// Every test must pass its control through here, because Dispose dereferences Window.
    /// </summary>
    T Open<T>(T Control) where T : Win32Window
    {
        Window = Control;
        return Control;
    }

    public void Dispose()
    {
        Window.SendMessage(WM_CLOSE, 0, 0);
    }

    [Theory]
    [InlineData(typeof(Win32Button))]
    [InlineData(typeof(Win32Label))]
    [InlineData(typeof(Win32TextBox))]
    public void WindowRaisesInputUntilClosed(Type Control)
    {
        Open((Win32Window)Activator.CreateInstance(Control));
        Window.MouseDown += (Sender, e) => Events.Add("Down" + e.Location);
        Window.Click += (Sender, e) => Events.Add("Click" + e.Location);
        Window.KeyDown += (Sender, e) => Events.Add(e.KeyCode.ToString());
        // lParam 5 << 16 | 3 puts Y=5 in the high word and X=3 in the low word, which gives
        // {X=3,Y=5}. wParam 'A' is 65 and is read back as Keys.A. WM_CLOSE returns before any
        // event, so it adds nothing.
        foreach (int Message in new[] { WM_LBUTTONDOWN, WM_LBUTTONUP, WM_KEYDOWN, WM_CLOSE })
            Window.SendMessage(Message, 'A', 5 << 16 | 3);
        Assert.Equal(new[] { "Down{X=3,Y=5}", "Click{X=3,Y=5}", "A" }, Events);
        // Once the loop ends, the thread destroys the window: input reaches nothing.
        Assert.True(SpinWait.SpinUntil(() =>
        {
            // Each try clears the list so that only its own key counts. SpinUntil retries for up
            // to 5000 ms and returns false on timeout.
            Events.Clear();
            Window.SendMessage(WM_KEYDOWN, 'A', 0);
            return Events.Count == 0;
        }, 5000));
    }

    [Fact]
    public void CheckBoxReadsBackAndClickToggles()
    {
        Win32CheckBox Box = Open(new Win32CheckBox());
        List<bool?> Read = new List<bool?>();
        foreach (bool? Value in new bool?[] { true, false, null, null, null })
        {
            // Position decides the step: the first three values are assigned, and the last two
            // nulls only drive clicks. Setting null reads back as true.
            if (Read.Count < 3)
                Box.Checked = Value;
            else
                Box.SendMessage(WM_LBUTTONUP, 0, 0);
            Read.Add(Box.Checked);
        }
        Assert.Equal(new bool?[] { true, false, true, false, true }, Read);
    }

    [Fact]
    public void ListBoxKeepsSortedItemsWithTheirData()
    {
        Win32ListBox List = Open(new Win32ListBox());
        List.ItemAdded += (Sender, Text) => Events.Add("+" + Text);
        List.ItemRemoved += (Sender, Text) => Events.Add("-" + Text);
        List.AddItem("pear", new IntPtr(1));
        List.AddItem("apple", new IntPtr(2));
        List.AddItem("Fig");
        List.SetItemData(1, new IntPtr(3));
        List.RemoveItem(2);
        for (int i = 0; i < 3; i++)
            Events.Add(List.ItemString(i) + List.ItemData(i));
        // Items sort as apple, Fig, pear, so index 1 is Fig and index 2 is pear. Only the add
        // without data shows up, as +Fig, and the read past the end adds "-1".
        Assert.Equal(new[] { "+Fig", "-pear", "apple2", "Fig3", "-1" }, Events);
        Assert.Equal(2, List.ItemCount);
    }

    [Fact]
    public void ListBoxSelectionChangesOnceByPropertyClickKeysAndWheel()
    {
        Win32ListBox List = Open(new Win32ListBox());
        List.SelectedItemChanged += (Sender, Index, Text, Data) => Events.Add(Index + Text + Data);
        foreach (string Item in new[] { "c", "a", "b" })
            List.AddItem(Item, new IntPtr(Item[0]));
        List.SelectedItem = 1;
        List.SelectedItem = 1;
        List.SelectedItem = -1;
        List.SendMessage(WM_LBUTTONDOWN, 0, 40 << 16);
        foreach (int Key in new[] { VK_UP, VK_DOWN, VK_DOWN })
            List.SendMessage(WM_KEYDOWN, Key, 0);
        foreach (int Delta in new[] { 120, 120, 120, -120 })
            List.SendMessage(WM_MOUSEWHEEL, Delta << 16, 0);
        // The data are the char codes 97, 98 and 99 of a, b and c. Setting 1 a second time, the
        // last VK_DOWN at index 2 and the third notch at index 0 raise nothing. Selecting -1
        // reports "-1-1", Y=40 hits index 2, and a positive delta moves up.
        Assert.Equal(new[] { "1b98", "-1-1", "2c99", "1b98", "2c99", "1b98", "0a97", "1b98" }, Events);
    }
}
