/*
 * Raises Scrolling with null event args after the base TextBox has handled any of four listed
 * window messages, so subscribers run after the control processed it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

public class CustomTextBox : TextBox
{
    public event EventHandler Scrolling;

    protected override void WndProc(ref Message m)
    {
        base.WndProc(ref m);
        if (m.Msg == 0x115 || m.Msg == 0x87 || m.Msg == 0x200 || m.Msg == 0x20a)
        {
            EventHandler handler = this.Scrolling;
            if (handler != null)
            {
                handler(this, null);
            }
        }
    }
}
