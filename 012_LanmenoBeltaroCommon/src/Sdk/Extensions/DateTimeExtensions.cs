using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Lanmeno.Beltaro.Common.SDK.Extensions
{
    public static class DateTimeExtensions
    {
        [DllImport("kernel32.dll")]
        private static extern uint GetUserDefaultLCID();
        /// <summary>
        /// Read once per process, so later changes to the user's regional settings are not picked
        /// up.
        /// </summary>
        private static readonly CultureInfo userCulture;

        static DateTimeExtensions()
        {
            try
            {
                userCulture = new CultureInfo((int)GetUserDefaultLCID());
            }
            catch (ArgumentException)
            {
                userCulture = CultureInfo.CurrentCulture;
            }
        }
        
        // Return a string formatted as per the current user's culture.
        public static string ToStringInUserCulture(this DateTime dateTime)
        {
            return dateTime.ToString(userCulture);
        }
    }
}
