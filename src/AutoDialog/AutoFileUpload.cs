/*
 * Fills in and confirms the 'Choose File to Upload' dialog from a background thread, so the file
 * input can then be clicked on the calling thread. The thread starts when this is constructed, so
 * construction must come before that click.
 */
using System;
using System.Threading;
using WebEcs;

namespace AutoDialog
{
    public class AutoFileUpload
    {
        Thread thread;

        public AutoFileUpload(WebEcsBase webEcsBase, IeDriver ieDriver, string sFileName)
        {
            thread = new Thread(() =>
            {
                IntPtr hDialog;
                // Polls every 250 ms with no limit; only WaitForFileUpload ends a thread that
                // never finds the dialog.
                while ((hDialog = User32.FindWindow("#32770", "Choose File to Upload")) == IntPtr.Zero)
                {
                    Thread.Sleep(250);
                }
                User32.SendMessage(User32.FindWindowEx(hDialog, IntPtr.Zero, "Edit", null), User32.WM_SETTEXT, IntPtr.Zero, sFileName);
                webEcsBase.WriteCaptureFile("Choosing file '" + sFileName + "' in dialog 'Choose File to Upload'", 0);
                User32.SendMessage(User32.FindWindowEx(hDialog, IntPtr.Zero, "Button", "&Open"), User32.BM_CLICK, IntPtr.Zero, null);
            }) { IsBackground = true };
            thread.Start();
        }

        // Stops a thread still waiting, so that it can't answer the next file's dialog.
        public void WaitForFileUpload(int iSeconds)
        {
            if (!thread.Join(iSeconds * 1000))
            {
                thread.Abort();
            }
        }
    }
}
