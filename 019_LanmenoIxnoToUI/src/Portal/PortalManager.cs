using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Common.Sdk.Portal;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.IxnoTo.UI.Portal
{
    /// <summary>
    /// The portal's addresses and the designer's session with it. The session is kept, encrypted
    /// for the current user, in the user's data folder so that it outlives a restart.
    /// </summary>
    internal sealed class PortalManager
    {
        private const string SessionFileName = "PortalSession.dat";

        private readonly string sessionFilePath;

        public PortalManager(IApplicationContext context)
        {
            sessionFilePath = Path.Combine(context.Data.UserDataPath, SessionFileName);
            BasePortalUrl = PortalUrls.GetBaseUrlForDesigner(context.Info.IsVNext);
            CurrentSession = new PortalSession(null);
        }

        public string BasePortalUrl { get; }

        public string LicenseUrl => BasePortalUrl + "license";

        public string LogoutUrl => BasePortalUrl + "logout";

        /// <summary>
        /// The page the portal sends the login window to once the user has logged in.
        /// </summary>
        public string AuthCallbackUrl => BasePortalUrl + "callback";

        public PortalSession CurrentSession { get; private set; }

        public Task LoadSessionAtStartup()
        {
            return Task.Run(() =>
            {
                if (File.Exists(sessionFilePath))
                {
                    try
                    {
                        byte[] data = ProtectedData.Unprotect(File.ReadAllBytes(sessionFilePath), null, DataProtectionScope.CurrentUser);
                        CurrentSession = new PortalSession(JsonSerializer.Deserialize<Credentials>(data));
                    }
                    catch (Exception)
                    {
                        // A damaged file, or one written by another user, leaves the session logged out.
                    }
                }
            });
        }

        /// <summary>
        /// Starts a session with the credentials given, or ends the session when they are null.
        /// </summary>
        public void UpdateSession(Credentials credentials)
        {
            CurrentSession = new PortalSession(credentials);

            if (credentials == null)
            {
                File.Delete(sessionFilePath);
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(sessionFilePath));
            File.WriteAllBytes(sessionFilePath, ProtectedData.Protect(JsonSerializer.SerializeToUtf8Bytes(credentials), null, DataProtectionScope.CurrentUser));
        }
    }
}
