using Lanmeno.Beltaro.Common.SDK.Helpers;

namespace Lanmeno.IxnoTo.API.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Converts this instance to a string according to the users language.
        /// </summary>
        /// <returns>A string of the current date in the users language.</returns>
        public static string ToStringInUserCulture(this System.DateTime dateTime)
        {
            // Uses the culture from UserCultureHelpers instead of the thread's current culture.
            return dateTime.ToString(UserCultureHelpers.UserCulture);
        }
    }
}
