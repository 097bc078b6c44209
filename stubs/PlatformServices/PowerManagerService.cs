// Stands in for the phone's power manager service (IPowerManagerService), which on the phone takes and releases
// a wake lock. Here no device sleeps: the request is recorded (SleepPrevented) and printed.
using System;

namespace Velmeto.Apps.EAS3.Droid
{
    /// <summary>
    /// Records whether sleep is prevented.
    /// </summary>
    public class PowerManagerService : IPowerManagerService
    {
        /// <summary>
        /// True while the app prevents the device from sleeping.
        /// </summary>
        public bool SleepPrevented { get; protected set; }

        public void PreventSleepMode()
        {
            SleepPrevented = true;
            Console.WriteLine("Power: sleep prevented.");
        }

        public void AllowSleepMode()
        {
            SleepPrevented = false;
            Console.WriteLine("Power: sleep allowed.");
        }
    }
}
