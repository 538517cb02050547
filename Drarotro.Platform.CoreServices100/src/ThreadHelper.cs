/*
 * Runs an action on a Windows Forms control, going through the control's blocking Invoke when the
 * caller is not on the control's UI thread.
 */
using System;
using System.Windows.Forms;

namespace Drarotro.Platform.CoreServices100
{
    public static class ThreadHelper
    {
        public static void InvokeIfRequired<T>(this T c, Action<T> action) where T : Control
        {
            if (c.InvokeRequired)
            {
                c.Invoke(new Action(() => action(c)));
            }
            else
            {
                action(c);
            }
        }
    }
}
