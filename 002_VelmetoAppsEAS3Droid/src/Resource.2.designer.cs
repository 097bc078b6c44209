namespace Velmeto.Apps.EAS3.Droid
{
    public partial class Resource
    {
        public partial class Style
        {
            static Style()
            {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Style()
            {
            }
        }
    }
}
