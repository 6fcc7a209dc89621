/*
 * P/Invoke declarations of user32 scroll-bar and message functions, used by MainForm to scroll
 * textBox3 and textBox4 along with textBox1.
 */
using System;
using System.Runtime.InteropServices;

struct Win32
{
    [DllImport("user32.dll")]
    public static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);
    [DllImport("user32.dll")]
    public static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
    [DllImport("user32.dll")]
    public static extern int GetScrollPos(IntPtr hWnd, int nBar);
    /// <summary>
    /// PostMessageA queues the message and returns without waiting for the target window to process
    /// it.
    /// </summary>
    [DllImport("User32.Dll")]
    public static extern bool PostMessageA(IntPtr hWnd, int msg, int wParam, int lParam);
}
