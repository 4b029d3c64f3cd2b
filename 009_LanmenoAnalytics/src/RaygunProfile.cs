/*
 * Immutable holder of the user identity and application version that RaygunLogger copies onto its
 * Raygun client. Values are stored as given, without checks, so nulls are accepted.
 */
using System;

namespace Lanmeno.Analytics
{
    public sealed class RaygunProfile
    {
        public RaygunProfile(string user, Version applicationVersion, string uniqueId, string fullName, string firstName)
        {
            User = user;
            ApplicationVersion = applicationVersion;
            UniqueId = uniqueId;
            FullName = fullName;
            FirstName = firstName;
        }

        public string User { get; }

        public Version ApplicationVersion { get; }

        public string UniqueId { get; }

        public string FullName { get; }

        public string FirstName { get; }
    }
}
