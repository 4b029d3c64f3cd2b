using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Lanmeno.Beltaro.Server.Api.Security;
using Lanmeno.Beltaro.Server.Core.Helpers;
using Lanmeno.Beltaro.Server.Core.Models;

namespace Lanmeno.Beltaro.Server.Core.Controllers
{
    /// <summary>
    /// The UserController provides access to all the user accounts registered with the
    /// Beltaro Server. This data can be used to get information about a particular user,
    /// and update or delete the user.
    /// </summary>
    [Route("api/[controller]/[action]")]
    [ValidateAntiForgeryToken]
    public class UserController : AuthenticatedBaseController
    {
        private const string UserManangementErrorMessage = "User management features disabled";

        public UserController(Api.Server server)
            : base(server)
        {
        }


        /// <summary>
        /// Lists all the users registered with the Beltaro Server.
        /// </summary>
        [HttpGet]
        public IEnumerable<Models.User> List()
        {
            if (BeltaroServer.UsingPortal)
            {
                throw new Exception(UserManangementErrorMessage);
            }
            // The query is deferred. BeltaroServer.Users is read only when the result is
            // enumerated, which happens during serialization and not inside this method.
            return from user in BeltaroServer.Users select new Models.User(user, BeltaroServer);
        }

        /// <summary>
        /// Lists the user names of all the users registered with the Beltaro Server.
        /// </summary>
        [HttpGet]
        public IEnumerable<string> Names()
        {
            if (BeltaroServer.UsingPortal)
            {
                throw new Exception(UserManangementErrorMessage);
            }
            // Deferred like List, so the names reflect the user set at serialization time.
            return from user in BeltaroServer.Users select user.UserName;
        }

        /// <summary>
        /// Investigates the specified user account.
        /// </summary>
        /// <param name="name">The user name of the user account that you want to investigate.</param>
        [HttpGet("{name}")]
        public Models.User Get(string name)
        {
            if (BeltaroServer.UsingPortal)
            {
                throw new Exception(UserManangementErrorMessage);
            }
            var matchingUser = GetUser(name);
            return new Models.User(matchingUser, BeltaroServer);
        }

        /// <summary>
        /// Updates a user account registered with the Beltaro Server.
        /// </summary>
        /// <param name="user">The details of the user account that you want to
        /// update.</param>
        /// <remarks>
        /// 	<para>The properties of the model that you can manipulate are</para>
        /// 	<list type="bullet">
        /// 		<item>
        ///
        ///             <term>name</term>
        /// 			<description>the user name of the user account that you want to
        /// update, or the a new value for the user name if you want to
        /// change it</description>
        /// 		</item>
        /// 		<item>
        /// 			<term>password</term>
        /// 			<description>a new password value if you want to change the
        /// password</description>
        /// 		</item>
        /// 		<item>
        /// 			<term>groupIDs</term>
        /// 			<description>the group membership of the user account. This is
        /// an array of group IDs that the user belongs to.</description>
        /// 		</item>
        /// 	</list>
        /// </remarks>
        [HttpPost]
        public void Update([FromBody] Models.User user)
        {
            if (BeltaroServer.UsingPortal)
            {
                throw new Exception(UserManangementErrorMessage);
            }
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            // The acting user is passed along so the save is made on behalf of the caller.
            user.Save(BeltaroServer, ApplicationUser.User);
        }


        /// <summary>
        /// Removes a user account from the Beltaro Server.
        /// </summary>
        /// <param name="name">The user name of the user account that you want to
        /// remove.</param>
        [HttpDelete("{name}")]
        public void Delete(string name)
        {
            if (BeltaroServer.UsingPortal)
            {
                throw new Exception(UserManangementErrorMessage);
            }
            var matchingUser = GetUser(name);
            // The stored UserName is passed instead of the requested name, because the lookup
            // ignored case and the two strings may differ in casing.
            BeltaroServer.RemoveUser(matchingUser.UserName, ApplicationUser.User);
        }

        /// <summary>
        /// Utility method that retrieves the user with the specified user name.
        /// </summary>
        /// <param name="name">The user name of the user to retrieve.</param>
        /// <returns>The user whose name matches the specified user name.</returns>
        /// <exception cref="ArgumentNullException">If the specified user name is null or
        /// empty.</exception>
        private Api.Security.User GetUser(string name)
        {
            // The portal check is repeated here so that every caller of GetUser is blocked while
            // user management is disabled.
            if (BeltaroServer.UsingPortal)
            {
                throw new Exception(UserManangementErrorMessage);
            }
            // An empty name is rejected with ArgumentNullException too, not ArgumentException.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            // Matching ignores case, so "Admin" finds "admin". SingleOrDefault throws
            // InvalidOperationException if two stored names differ only by case.
            var matchingUser =
                BeltaroServer.Users.SingleOrDefault(
                    u => u.UserName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            // An unknown name raises a plain Exception rather than returning null, so callers
            // never get a null user.
            if (matchingUser == null)
            {
                throw new Exception(string.Format("Cannot locate user with name [{0}].", name));
            }
            return matchingUser;
        }

    }

}

namespace Lanmeno.Beltaro.Server.Core.Helpers
{
    /// <summary>
    /// Enum that represents whether an item is a solution, service, or a folder.
    /// </summary>
    public enum ItemType
    {
        /// <summary>
        /// The values are implicit, 0 to 2 in declaration order, so reordering or inserting members
        /// changes the numbers of any stored or serialized values.
        /// </summary>
        Folder,
        Solution,
        Service
    }

}
