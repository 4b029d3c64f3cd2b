namespace Lanmeno.IxnoTo.UI.Portal
{
    /// <summary>
    /// The designer's session with the portal: logged in while it holds credentials.
    /// </summary>
    internal sealed class PortalSession
    {
        public PortalSession(Credentials credentials)
        {
            Credentials = credentials;
        }

        public Credentials Credentials { get; }

        public bool IsLoggedIn => Credentials != null;

        public string DisplayName => Credentials?.DisplayName;

        public string ApiKey => Credentials?.ApiKey;
    }
}
