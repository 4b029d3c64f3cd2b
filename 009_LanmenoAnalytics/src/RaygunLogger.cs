/*
 * Reports exceptions to Raygun, tagged with a source string. The Raygun client is built lazily
 * from a RaygunProfile on the first Send, so constructing the logger does no client setup.
 */
using System;
using System.Collections.Generic;
using Mindscape.Raygun4Net;

namespace Lanmeno.Analytics
{
    public class RaygunLogger
    {
        private const string ApiKey = "YOUR_RAYGUN_API_KEY";
        private readonly Lazy<RaygunClient> client;

        public RaygunLogger(RaygunProfile profile)
        {
            // Lazy's default mode lets only one thread run CreateClient, even if several threads
            // call Send for the first time at once.
            client = new Lazy<RaygunClient>(() => CreateClient(profile));
        }

        public void Send(Exception exception, string source)
        {
            if (exception is null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            // The source becomes the only tag on the report.
            client.Value.SendInBackground(exception, new List<string>() { source });
        }

        private static RaygunClient CreateClient(RaygunProfile profile)
        {
            var client = new RaygunClient(ApiKey)
            {
                User = profile.User,
                ApplicationVersion = profile.ApplicationVersion.ToString()
            };

            // User info is attached only when UniqueId is not blank. Null first and full names are
            // sent as empty strings.
            if (!string.IsNullOrWhiteSpace(profile.UniqueId))
            {
                client.UserInfo = new RaygunIdentifierMessage(profile.User)
                {
                    UUID = profile.UniqueId,
                    FirstName = profile.FirstName ?? string.Empty,
                    FullName = profile.FullName ?? string.Empty
                };
            }

            return client;
        }
    }
}
