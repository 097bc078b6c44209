// Stands in for the Syncfusion control library (paid, not served): Syncfusion.Licensing.SyncfusionLicenseProvider.
// This is not the real licence check. No key is accepted as valid here: the app stays unlicensed; the call does not
// throw.
using System.Diagnostics;

namespace Syncfusion.Licensing
{
    /// <summary>Takes the licence key an app registers at start.</summary>
    public class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
            Trace.WriteLine("Syncfusion stand-in: licence key not validated; the controls run unlicensed.");
        }
    }
}
