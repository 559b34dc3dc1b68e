using System;
using WebEcs;

namespace AutoDialog
{
    public class CheckForUserAbort
    {
        // Ctrl+C quits through QuitWebAgent, so both logs are closed properly.
        public CheckForUserAbort(WebEcsBase webEcsBase, IeDriver ieDriver)
        {
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                webEcsBase.WriteBothLogs("User aborted on page " + ieDriver.GetLocationName());
                webEcsBase.QuitWebAgent("ObleVex");
            };
        }
    }
}
