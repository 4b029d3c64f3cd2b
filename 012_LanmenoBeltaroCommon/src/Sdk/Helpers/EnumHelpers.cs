/*
 * Turns an enum value into display text, using the Description attribute on its field when present
 * and the value's name otherwise.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Lanmeno.Beltaro.Common.Sdk.Helpers
{
    public static class EnumHelpers
    {
        public static string GetDisplayText(Enum value)
        {
            var result = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (!result.Any())
            {
                return value.ToString();
            }

            return result[0].Description;
        }
    }
}
