using System.Net;
using System.Threading.Tasks;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Provide a few http helper features for an .Net standard lib or API app.
    /// <para>Please always use standard try-catch mechanism to catch and process exception results!</para>
    /// </summary>
    public interface IHttpHelperService
    {
        /// <summary>
        /// Response string of HTTP call with error detection. 
        /// </summary>
        /// <returns>Error code, Response string</returns>
        Task<(int RC, string Result)> HttpCall(IPAddress address, string query);
    }
}
