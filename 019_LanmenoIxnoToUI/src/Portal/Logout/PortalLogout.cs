using System.Net.Http;
using System.Threading.Tasks;

namespace Lanmeno.IxnoTo.UI.Portal.Logout
{
    /// <summary>
    /// Ends the user's session on the portal.
    /// </summary>
    internal static class PortalLogout
    {
        /// <summary>
        /// True when the portal confirmed the logout.
        /// </summary>
        public static async Task<bool> LogoutUser(string logoutUrl)
        {
            using var client = new HttpClient();
            try
            {
                using var response = await client.PostAsync(logoutUrl, null);
                return response.IsSuccessStatusCode;
            }
            catch (HttpRequestException)
            {
                return false;
            }
        }
    }
}
