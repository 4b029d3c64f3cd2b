/*
 * Holds a user's identity details and an application version as one immutable value, fixed once by
 * the constructor and read through get-only properties.
 */
using System;

namespace Lanmeno.Beltaro.Analytics
{
    public sealed class RaygunProfile
    {
        /// <summary>
        /// Arguments are stored as given, with no checks, so any property may be null or empty.
        /// </summary>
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
