// Stands in for the phone's power manager service (IPowerManagerService), which on the phone takes and releases
// a wake lock. Here no device sleeps: the request is printed.
using System;

namespace Velmeto.Apps.EAS3.Droid
{
    /// <summary>
    /// Prints whether sleep is prevented.
    /// </summary>
    public class PowerManagerService : IPowerManagerService
    {
        public void PreventSleepMode()
        {
            Console.WriteLine("Power: sleep prevented.");
        }

        public void AllowSleepMode()
        {
            Console.WriteLine("Power: sleep allowed.");
        }
    }
}
