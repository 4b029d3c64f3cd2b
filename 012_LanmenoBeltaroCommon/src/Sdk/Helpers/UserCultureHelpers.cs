/*
 * Exposes the Windows user's default culture, read once in the static constructor through
 * GetUserDefaultLCID. If that id yields no valid culture, the current culture at that moment is
 * used instead.
 */
using System.Globalization;
using System.Runtime.InteropServices;

namespace Lanmeno.Beltaro.Common.Sdk.Helpers
{
    public static class UserCultureHelpers
    {
        [DllImport("kernel32.dll")]
        private static extern uint GetUserDefaultLCID();

        public static readonly CultureInfo UserCulture;

        static UserCultureHelpers()
        {
            try
            {
                UserCulture = new CultureInfo((int)GetUserDefaultLCID());
            }
            catch (System.ArgumentException)
            {
                UserCulture = CultureInfo.CurrentCulture;
            }
        }
    }
}
