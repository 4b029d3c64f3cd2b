namespace Lanmeno.Beltaro.Common.Sdk.Portal
{
    /// <summary>
    /// A container class for the Designer's login URLs from the portal.
    /// </summary>
    public class DesignerLoginUrls
    {
        /// <summary>
        /// Each instance draws a fresh verifier, challenge and state, so both URLs must come from
        /// the same instance to match.
        /// </summary>
        internal DesignerLoginUrls(string basePortalUrl)
        {
            var loginParameters = new LoginParameters();
            var codeVerifier = loginParameters.CodeVerifier;
            var codeChallenge = loginParameters.CodeChallenge;
            var stateParameter = loginParameters.State;

            // The login URL carries only the hashed challenge; the verifier stays local until the
            // credentials request.
            LoginUrl = GetLoginUrl(basePortalUrl, codeChallenge, stateParameter);
            // Sending the verifier with the same state lets the portal check it against the
            // challenge it saw at login.
            CredentialsUrl = GetCredentialsUrl(basePortalUrl, codeVerifier, stateParameter);
        }

        /// <summary>
        /// Prompts the user with a login screen.
        /// </summary>
        public string LoginUrl { get; }

        /// <summary>
        /// Fetches the set of licences that the user has access to.
        /// </summary>
        public string CredentialsUrl { get; }

        private static string GetLoginUrl(string basePortalUrl, string codeChallenge, string stateParameter)
        {
            return $"{basePortalUrl}login?code_challenge={codeChallenge}&state={stateParameter}";
        }

        private static string GetCredentialsUrl(string basePortalUrl, string codeVerifier, string stateParameter)
        {
            return $"{basePortalUrl}credentials?code_verifier={codeVerifier}&state={stateParameter}";
        }
    }
}
