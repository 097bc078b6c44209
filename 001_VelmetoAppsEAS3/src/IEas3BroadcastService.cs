using System.Threading;
using System.Threading.Tasks;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Declare a few usefull stuff for subtask queue processing.
    /// </summary>
    public interface IEas3BroadcastService
    {
        /// <summary>
        /// Test if expected local IP is in broadcast of expected heater unit IP.
        /// <para>If the mask or unit address can't be identified we temporarely have
        /// to presume the expected config for a working fallback. Teh app will work
        /// with localhost or the expected unit address.</para>
        /// </summary>
        /// <returns>testResult, broadcastAvailable</returns>
        (int error, bool isAvailable, System.Net.IPAddress heaterAddress, int ip4, int netmask) IsBroadcastAvailable(int timeout = 15_000);

        /// <summary>
        /// Identify the broadcast source address.
        /// </summary>
        (int result, System.Net.IPAddress sourceAddress) GetBroadcastSourceAddress();

        /// <summary>
        /// Start the messenger process in first status was stopped.  
        /// Blocked while messenger process is running.
        /// <para>In a Xamarin context we use the UI thread. If this gets stuck there is no UI and no 
        /// chance to recover without (force) App death and re-run.</para>
        /// <para>This method returns only after the process was fully stopped.</para>
        /// </summary>
        Task<int> RunAsync(CancellationTokenSource cancellationToken);

        /// <summary>
        /// Start the messenger process in first status was stopped.  
        /// Blocked while messenger process is running.
        /// <para>This method returns only after the process was fully stopped.</para>
        /// </summary>
        int Run();

        /// <summary>
        /// Cancel control broadcast service. Signal a cancel request to the run loop.
        /// </summary>
        void Cancel();

        bool IsRunning();
    }
}
