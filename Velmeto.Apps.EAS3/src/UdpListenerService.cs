/*
 * Run has an empty body; the class only implements IUdpListenerService.
 */
namespace Velmeto.Apps.EAS3
{
    public class UdpListenerService : IUdpListenerService
    {
        #region IUdpListenerService-Members

        public void Run()
        { 
        }

        #endregion
    }
}
