using System;
using System.Globalization;
using Lanmeno.Beltaro.Common.Sdk.Helpers;

namespace Lanmeno.Beltaro.Common.SDK.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Read once per process, so later changes to the user's regional settings are not picked
        /// up.
        /// </summary>
        private static readonly CultureInfo userCulture = UserCultureHelpers.UserCulture;
        
        // Return a string formatted as per the current user's culture.
        public static string ToStringInUserCulture(this DateTime dateTime)
        {
            return dateTime.ToString(userCulture);
        }
    }
}
