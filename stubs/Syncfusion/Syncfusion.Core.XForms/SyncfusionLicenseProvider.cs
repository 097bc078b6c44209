// Stands in for the Syncfusion control library (paid, not served): Syncfusion.Licensing.SyncfusionLicenseProvider.
// This is not the real licence check. No key is accepted as valid here: a registration is recorded and the app
// stays unlicensed; the call does not throw.
using System.Diagnostics;

namespace Syncfusion.Licensing
{
    /// <summary>Takes the licence key an app registers at start.</summary>
    public class SyncfusionLicenseProvider
    {
        /// <summary>The key passed to the last <see cref="RegisterLicense"/> call.</summary>
        public static string RegisteredKey { get; private set; }

        /// <summary>False: the stand-in validates no key, so no registration makes the app licensed.</summary>
        public static bool IsLicensed { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            RegisteredKey = licenseKey;
            IsLicensed = false;
            Trace.WriteLine("Syncfusion stand-in: licence key not validated; the controls run unlicensed.");
        }
    }
}
