namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// <para>This service will only work on platforms supporting UDP Multicast operations</para>
    /// <para>IE UWP, Android. NOT Xamarin.iOS</para>
    /// </summary>
    public interface IUdpListenerService
    {
        /// <summary>
        /// <para>Synchronous call to immediately return. Asynchronously binds with the service query IP via UDP Multicast</para>
        /// </summary>
        void Run();
    }
}
