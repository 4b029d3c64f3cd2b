namespace Lanmeno.Beltaro.Server.Api.Security
{
    /// <summary>
    /// A user of the server: a user of the server's own store, or a user signed in through the
    /// portal, who has no entry in that store.
    /// </summary>
    public sealed class User
    {
        internal User(Lanmeno.Beltaro.Server.Security.User storedUser)
        {
            UserName = storedUser.UserName;
        }

        private User(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; }

        public static User CreatePortalUser(string name) => new User(name);
    }
}
