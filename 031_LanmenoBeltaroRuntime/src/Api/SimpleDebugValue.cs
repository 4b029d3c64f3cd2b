using System;
using System.Globalization;
using System.Security;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Runtime.API
{
    [Serializable]
    public class SimpleDebugValue : DebugValue
    {
        /// <summary>Gets the default user culture for the debugger.</summary>
        /// <remarks>This might need to be changed if we support integrating with non-windows operating systems.</remarks>
        static readonly CultureInfo userCulture = UserCultureHelpers.UserCulture;

        public SimpleDebugValue(string name, object value) : base(name)
        {
            if (value != null && value is DateTime)
                Value = ((DateTime)value).ToString(userCulture);
            else if (value != null && value.GetType() == typeof(string) && ((string)value).Length > 1000)
                Value = ((string)value).Substring(0, 1000) + "...";
            else
                Value = value;
        }

        public object Value { get; private set; }
    }
}
