namespace Lanmeno.Beltaro.Common.SDK.Helpers
{
    using System.Globalization;
    using System.Runtime.InteropServices;

    /// <summary>
    /// User culture helpers.
    /// </summary>
    public static class UserCultureHelpers
    {
        /// <summary>
        /// Uses the user's default locale from Windows, which can differ from the current thread's
        /// culture.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetUserDefaultLCID();

        /// <summary>
        /// The current user culture info.
        /// </summary>
        public static readonly CultureInfo UserCulture = new CultureInfo((int)GetUserDefaultLCID());
    }
}
