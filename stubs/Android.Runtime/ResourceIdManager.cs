// Stands in for Android.Runtime.ResourceIdManager of the Android platform: there it fixes the app's resource ids
// up from the library resources; here there are no library resources, so there is nothing to update.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
