/*
 * Builds the server login link from a fresh set of login parameters, appending the challenge, the
 * state and the redirect address to the base portal address.
 */
namespace Lanmeno.Beltaro.Common.Sdk.Portal
{
    internal class ServerLoginUrls
    {
        public static string GetLoginUrl(string basePortalUrl, string redirectUrl)
        {
            var loginParameters = new LoginParameters();
            var codeChallenge = loginParameters.CodeChallenge;
            var stateParameter = loginParameters.State;

            return $"{basePortalUrl}login?code_challenge={codeChallenge}&state={stateParameter}&redirect_uri={redirectUrl}";
        }
    }
}
