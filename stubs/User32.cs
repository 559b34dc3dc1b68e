// Stand-in for the user32.dll window functions that the AutoDialog helpers call, over the dialogs
// that the Internet Explorer stand-in opens.
using System;
using System.Collections.Generic;
using System.Threading;

namespace AutoDialog
{
    public static class User32
    {
        public const uint WM_SETTEXT = 0x000C;
        public const uint BM_CLICK = 0x00F5;

        class Window
        {
            public IntPtr hParent;
            public string sClass, sText;
            public bool bClosed;
        }

        // A window's handle is its place in the list, plus one.
        static List<Window> windows = new List<Window>();

        public static IntPtr FindWindow(string sClass, string sTitle)
        {
            return FindWindowEx(IntPtr.Zero, IntPtr.Zero, sClass, sTitle);
        }

        public static IntPtr FindWindowEx(IntPtr hParent, IntPtr hChildAfter, string sClass, string sTitle)
        {
            lock (windows)
            {
                return new IntPtr(1 + windows.FindIndex((int)hChildAfter, w => !w.bClosed && w.hParent == hParent
                    && w.sClass == sClass && (sTitle == null || w.sText == sTitle)));
            }
        }

        public static IntPtr SendMessage(IntPtr hWnd, uint uMsg, IntPtr wParam, string lParam)
        {
            lock (windows)
            {
                // In this stub, a handle of zero or one not issued here throws, whereas the
                // Windows SendMessage fails without an exception.
                Window window = windows[(int)hWnd - 1];
                if (uMsg == WM_SETTEXT)
                {
                    window.sText = lParam;
                }
                else if (uMsg == BM_CLICK)
                {
                    windows[(int)window.hParent - 1].bClosed = true;
                    Monitor.PulseAll(windows);
                }
            }
            return IntPtr.Zero;
        }

        // A modal dialog: blocks until its button is clicked, and returns its "Edit" box's text.
        public static string ShowDialog(string sTitle, string sButton, bool bEdit)
        {
            lock (windows)
            {
                Window dialog = new Window { sClass = "#32770", sText = sTitle };
                windows.Add(dialog);
                IntPtr hDialog = new IntPtr(windows.Count);
                Window edit = new Window { hParent = hDialog, sClass = "Edit" };
                if (bEdit)
                {
                    windows.Add(edit);
                }
                windows.Add(new Window { hParent = hDialog, sClass = "Button", sText = sButton });
                while (!dialog.bClosed)
                {
                    Monitor.Wait(windows);
                }
                return edit.sText;
            }
        }
    }
}
