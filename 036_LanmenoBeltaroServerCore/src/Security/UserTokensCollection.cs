/*
 * Keyed collection of UserTokens indexed by UserName; adding a second entry with a name already
 * present throws.
 */
using System.Collections.ObjectModel;

namespace Lanmeno.Beltaro.Server.Core.Security
{
    internal class UserTokensCollection : KeyedCollection<string, UserTokens>
    {
        protected override string GetKeyForItem(UserTokens item)
        {
            return item.UserName;
        }
    }
}
