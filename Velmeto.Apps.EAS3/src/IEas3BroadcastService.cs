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
        /// <returns>Return code, broadcast available, broadcast source address, system status, EAS3 number</returns>
        (int RC, bool Available, System.Net.IPAddress Address, int SystemStatus, int EAS3_NO) IsBroadcastAvailable(int timeout = 15_000);

        /// <summary>
        /// Identify the broadcast source address.
        /// </summary>
        (int RC, System.Net.IPAddress Address) GetBroadcastSourceAddress();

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
