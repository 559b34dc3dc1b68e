/*
 * Starts a background thread that, for the rest of the process, checks every half second for a
 * 'Message from webpage' box, logs the current page and clicks OK. Being a background thread, it
 * never keeps the process alive.
 */
using System;
using System.Threading;
using WebEcs;

namespace AutoDialog
{
    public class AutoIePopUp
    {
        public AutoIePopUp(WebEcsBase webEcsBase, IeDriver ieDriver)
        {
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(500);
                    IntPtr hDialog = User32.FindWindow("#32770", "Message from webpage");
                    if (hDialog != IntPtr.Zero)
                    {
                        webEcsBase.WriteCaptureFile("Closing popup on page " + ieDriver.GetLocationName(), 0);
                        User32.SendMessage(User32.FindWindowEx(hDialog, IntPtr.Zero, "Button", "OK"), User32.BM_CLICK, IntPtr.Zero, null);
                    }
                }
            }) { IsBackground = true }.Start();
        }
    }
}
