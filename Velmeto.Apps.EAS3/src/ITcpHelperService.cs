/*
 * Declares default-gateway lookup and two HTTP request operations, which return a numeric code
 * paired with a result string.
 */
using System.Threading.Tasks;
using System.Net;

namespace Velmeto.Apps.EAS3
{
    public interface ITcpHelperService
    {
        IPAddress GetDefaultGateway();

        /// <summary>
        /// When a caller omits asyncCall, it is passed as true.
        /// </summary>
        Task<(int RC, string Result)> HttpCall(IPAddress address, string query, bool asyncCall = true);

        Task<(int RC, string Result)> TestRequest();
    }
}
