using System.Threading.Tasks;
using System.Net;

namespace Velmeto.Apps.EAS3
{
    public interface ITcpHelperService
    {
        IPAddress GetDefaultGateway();

        Task<(int responseCode, string responseMessage)> HttpCall(IPAddress address, string query, bool asyncCall = true);

        Task<(int, string)> TestRequest();
    }
}
