// Stands in for Android.Runtime.ResourceIdManager of the Android platform: there it fixes the app's resource ids
// up from the library resources; here there are no library resources, so it records that the update was asked for.
using System.Threading;

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        static int mUpdateCount;

        public static int UpdateCount => mUpdateCount;

        public static void UpdateIdValues()
        {
            Interlocked.Increment(ref mUpdateCount);
        }
    }
}
