/*
 * Edit model for a user account. The parameterless constructor marks a new user, the other loads
 * an existing name, and Save either adds the user on the server or updates it there.
 */
using System;
using Lanmeno.Beltaro.Server.Api;
using Lanmeno.Beltaro.Server.Api.Security;

namespace Lanmeno.Beltaro.Server.Core.Models
{
    public class User
    {
        public User(Api.Security.User user, Api.Server server)
            : this()
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            // Password keeps the empty string set by the chained constructor, so saving a loaded
            // user without setting a password leaves the stored password alone.
            IsNew = false;
            Name = user.UserName;
        }

        public User()
        {
            IsNew = true;
            Name = string.Empty;
            Password = string.Empty;
        }

        public bool IsNew { get; set; }

        public string Name { get; set; }

        public string Password { get; set; }

        public void Save(Api.Server server, Api.Security.User currentUser)
        {
            if (server == null)
            {
                throw new ArgumentNullException("server");
            }

            if (currentUser == null)
            {
                throw new ArgumentNullException("currentUser");
            }

            if (IsNew)
            {
                server.AddUser(Name, Password, currentUser);
            }
            else
            {
                server.ChangeUser(Name, currentUser);
                // An empty Password means no change; any other value resets the password.
                if (Password != string.Empty)
                {
                    server.ResetPassword(Name, Password, currentUser);
                }
            }
        }
    }
}
