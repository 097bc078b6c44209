// Stands in for the phone's OS version service (IVersionService), which on the phone reads the package's
// version name and version code. Here both come from the app assembly (Velmeto.Apps.EAS3): its version
// (major.minor.build) and its revision as the build number.
using System;

namespace Velmeto.Apps.EAS3.Droid
{
    /// <summary>
    /// Version and build number of the app assembly.
    /// </summary>
    public class VersionService : IVersionService
    {
        protected Version AppVersion => typeof(App).Assembly.GetName().Version;

        public string GetVersionNumber()
        {
            return $"{AppVersion.Major}.{AppVersion.Minor}.{AppVersion.Build}";
        }

        public string GetBuildNumber()
        {
            return AppVersion.Revision.ToString();
        }
    }
}
