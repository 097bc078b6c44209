using System;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// <para>Version Service retrieves the current app version and build number info</para>
    /// </summary>
    public interface IVersionService
    {
        /// <summary>
        /// <para>Gets the current version number of the application, according to the specific platform.</para>
        /// </summary>
        /// <returns>Returns the version number string</returns>
        string GetVersionNumber();

        /// <summary>
        /// <para>Gets the current build number of the application, according to the specific platform.</para>
        /// </summary>
        /// <returns>Returns the build number string</returns>
        string GetBuildNumber();
    }
}
