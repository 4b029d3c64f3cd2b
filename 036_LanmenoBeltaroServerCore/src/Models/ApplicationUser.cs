/*
 * Wraps an API user and keeps a process-wide, thread-safe map from auth token string to logged-in
 * user. Login fills the map, and callers read or clear entries by the same token.
 */
using System;
using System.Collections.Concurrent;
using Lanmeno.Beltaro.Server.Api.Security;

namespace Lanmeno.Beltaro.Server.Core.Models
{
    public class ApplicationUser
    {
        private static readonly ConcurrentDictionary<string, ApplicationUser> loggedInUsers = new ConcurrentDictionary<string, ApplicationUser>();

        public ApplicationUser(Api.Security.User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            this.User = user;
        }

        public Api.Security.User User { get; }

        public static void AddLoggedInUser(string token, ApplicationUser user)
        {
            // TryAdd keeps the first entry for a token, so adding the same token again leaves the
            // map unchanged.
            loggedInUsers.TryAdd(token, user);
        }

        public static ApplicationUser GetLoggedInUser(string token)
        {
            ApplicationUser user;
            if (!loggedInUsers.TryGetValue(token, out user))
            {
                return null;
            }

            return user;
        }

        public static void RemoveUser(string authToken)
        {
            ApplicationUser user;
            // Removing an unknown token does nothing.
            loggedInUsers.TryRemove(authToken, out user);
        }
    }
}
