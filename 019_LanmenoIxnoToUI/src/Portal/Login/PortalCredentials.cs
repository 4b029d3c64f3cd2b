using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Lanmeno.IxnoTo.UI.Portal.Login
{
    /// <summary>
    /// Fetches the credentials of the user who has just logged in to the portal.
    /// </summary>
    internal static class PortalCredentials
    {
        /// <summary>
        /// Returns null when the portal does not answer with credentials.
        /// </summary>
        public static async Task<Credentials> GetCredentials(string credentialsUrl)
        {
            using var client = new HttpClient();
            try
            {
                return await client.GetFromJsonAsync<Credentials>(credentialsUrl);
            }
            catch (HttpRequestException)
            {
                return null;
            }
        }
    }
}
