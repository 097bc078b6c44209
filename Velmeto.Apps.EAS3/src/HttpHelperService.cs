/*
 * Sends one HTTP GET to port 8081 of the given address, putting the query after "/?", and returns
 * the response body with RC_SUCCESS. Any failure returns RC_NOT_AVAILABLE with a null result and
 * is not logged.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using Autofac;

namespace Velmeto.Apps.EAS3
{
    public class HttpHelperService : IHttpHelperService
    {
        protected IProtocolService mProtocolService;

        public HttpHelperService(IProtocolService protocolService)
        {
            mProtocolService = protocolService;
        }

        public virtual async Task<(int RC, string Result)> HttpCall(IPAddress address, string query)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    string url = $"http://{address}:8081/?{query}";

                    HttpResponseMessage response = await httpClient.GetAsync(url).ConfigureAwait(false);
                    // Throws on a non-success status, which the catch turns into RC_NOT_AVAILABLE.
                    response.EnsureSuccessStatusCode();

                    // Get content from response
                    string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    return (Eas3Globals.RC_SUCCESS, content);
                }
            }
            catch (Exception)
            {
                return (Eas3Globals.RC_NOT_AVAILABLE, null);
            }
        }
    }
}
