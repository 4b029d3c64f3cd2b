using System;
using System.Reflection;
using System.Windows.Data;
using System.ComponentModel;
using System.Globalization;
using Lanmeno.Wpf.PropertyGrid.PropertyEditing;
using Lanmeno.Wpf.PropertyGrid;

namespace Lanmeno.IxnoTo.API.Converters
{
    [ValueConversion(typeof(object), typeof(string))]
    internal class TypeConverterValueConverter : IValueConverter
    {
        /// <summary>
        /// Resolved by reflection once, since the property is not reachable through the public API
        /// used here.
        /// </summary>
        private static readonly PropertyInfo parentPropertyPropertyInfo;

        static TypeConverterValueConverter()
        {
            // Get the ParentProperty property of the PropertyItemValue.
            parentPropertyPropertyInfo = typeof(PropertyItemValue).GetProperty("ParentProperty");
        }

        #region IValueConverter Implementation

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TypeConverter typeConverter;
            ValidateInput(parameter, true, out typeConverter);

            // Invariant culture keeps displayed text independent of the user's locale.
            return typeConverter.ConvertTo(null, CultureInfo.InvariantCulture, value, typeof(string));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TypeConverter typeConverter;
            ValidateInput(parameter, false, out typeConverter);

            try
            {
                // Unparsable text leaves the source untouched instead of raising a binding error.
                return typeConverter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
            }
            catch
            {
                // This is not a valid reading.
                return Binding.DoNothing;
            }
        }

        #endregion IValueConverter Implementation

        public static bool HasTypeConverter(PropertyItemValue propertyValue)
        {
            //when running against a release build of the property grid, typeConverter is inaccessible
            //for some reason, so just return false in that case - getting the actual typeConverter gives
            //a nicer editor experience for .NET objects, but isn't essential
            TypeConverter typeConverter;
            // Any missing step in the reflection chain gives false rather than an exception.
            return HasTypeConverter(propertyValue, out typeConverter);
        }

        private static bool HasTypeConverter(PropertyItemValue propertyValue, out TypeConverter typeConverter)
        {
            typeConverter = null;

            if (null == propertyValue)
                return false;

            // Get the property entry.
            PropertyEntry property = parentPropertyPropertyInfo.GetValue(propertyValue) as PropertyEntry;
            if (null == property)
                return false;

            // Get the "internal" converter property.
            PropertyInfo internalTypeConverter = property.GetType().GetProperty("Converter");
            if (null == internalTypeConverter)
                return false;

            // Get it's typed value.
            typeConverter = internalTypeConverter.GetValue(property) as TypeConverter;
            return (null != typeConverter);
        }

        /// <summary>
        /// Validates the received input parameters.
        /// </summary>
        /// <param name="value">The original input value.</param>
        /// <param name="convertTo">To or From conversion.</param>
        /// <param name="typeConverter">The type converter to be used.</param>
        private static void ValidateInput(object value, bool convertTo, out TypeConverter typeConverter)
        {
            // Make sure the original value is of PropertyItemValue type.
            PropertyItemValue propertyValue = value as PropertyItemValue;
            // parameter must be the PropertyItemValue whose type converter is used.
            if (!(value is PropertyItemValue))
                throw new NullReferenceException("PropertyItemValue cannot be null.");

            // Get the type converter.
            if (!HasTypeConverter(propertyValue, out typeConverter))
                throw new Exception("No TypeConverter was found.");

            // Make sure the type conversion is a valid one.
            if (convertTo && (!typeConverter.CanConvertTo(null, typeof(string))))
                throw new Exception("TypeConverter cannot convert value to string.");
            // Each direction needs string support from the converter, or the call fails before
            // conversion.
            if (!convertTo && (!typeConverter.CanConvertFrom(null, typeof(string))))
                throw new Exception("TypeConverter cannot convert value from string.");
        }
    }
}
