/*
 * Holds app-wide text and path values: names and version strings read from Xamarin.Essentials
 * AppInfo, a settable error message with a fallback, and the log folder and default log file under
 * the app data directory.
 */
using System;
using System.IO;
using Xamarin.Essentials;

namespace Velmeto.Apps.EAS3.Resources
{
    public static partial class Constants
    {
        #region Text Constants

        /// <summary>
        /// Falls back to "Error" only while ErrorString is exactly empty; a null value is returned
        /// as null.
        /// </summary>
        public static string OpenErrorButtonDefaultText => ErrorString == "" ? DefaultErrorString : ErrorString;
        public static string AppName => AppInfo.Name;
        public static string AppVersionName => "Version " + AppInfo.VersionString + "." + AppInfo.BuildString;
        public static string MajorAppVersionName => AppInfo.VersionString;
        public static string MinorAppVersionName => AppInfo.BuildString;

        public static string ApplicationCrashLogFilesFolder => Path.Combine(FileSystem.AppDataDirectory, LogsFolderName);
        /// <summary>
        /// Filling the placeholder with an empty string gives "eas3-log.txt" inside the Logs
        /// folder.
        /// </summary>
        public static string ApplicationDefaultLogFilePath => Path.Combine(ApplicationCrashLogFilesFolder, string.Format(LogFilesFormatStringWithPlaceholders, ""));

        public static string ErrorString { get; set; } = "";

        public static string DefaultErrorString => "Error";
        public static string LogsFolderName => "Logs";
        public static string LogFilesFormatStringWithPlaceholders => "eas3-log{0}.txt";

        #endregion
    }
}
