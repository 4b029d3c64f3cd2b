using Lanmeno.Beltaro.Common.Sdk.Helpers;
using System;

namespace Lanmeno.IxnoTo.Api.Extensions
{
    public static class DateTimeExtensions
    {

        /// <summary>
        /// ToString extension that considers the filter date culture.
        /// </summary>
        public static string ToStringInUserCulture(this DateTime dateTime)
        {
            // Formats with the user culture, not the thread culture.
            return dateTime.ToString(UserCultureHelpers.UserCulture);
        }
    }
}
