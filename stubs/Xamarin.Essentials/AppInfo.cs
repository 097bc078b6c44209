// Stands in for Xamarin.Essentials' AppInfo: on the phone the app's label and version come from the package;
// here they come from the app assembly (the loaded assembly holding the Xamarin.Forms Application subclass),
// or from the entry assembly while no such assembly is loaded.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        static Assembly mAppAssembly;

        public static string Name
        {
            get
            {
                var assembly = AppAssembly;
                var title = assembly?.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
                return string.IsNullOrEmpty(title) ? assembly?.GetName().Name : title;
            }
        }

        public static string VersionString
        {
            get
            {
                var version = AppVersion;
                return string.Format("{0}.{1}.{2}", version.Major, version.Minor, Math.Max(version.Build, 0));
            }
        }

        public static string BuildString => Math.Max(AppVersion.Revision, 0).ToString();

        static Version AppVersion => AppAssembly?.GetName().Version ?? new Version(1, 0, 0, 0);

        internal static Assembly AppAssembly
        {
            get
            {
                if (mAppAssembly != null)
                    return mAppAssembly;

                mAppAssembly = FindApplicationAssembly();
                return mAppAssembly ?? Assembly.GetEntryAssembly();
            }
        }

        static Assembly FindApplicationAssembly()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !assembly.GetReferencedAssemblies().Any(a => a.Name == "Xamarin.Forms.Core"))
                    continue;

                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }

                if (types.Any(t => t.BaseType != null && t.BaseType.FullName == "Xamarin.Forms.Application"))
                    return assembly;
            }

            return null;
        }
    }
}
