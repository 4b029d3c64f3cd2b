using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using Lanmeno.Wpf.PropertyGrid;

namespace Lanmeno.Beltaro.Common.UI.Converters {
    /// <summary>
    /// Converts a value that has a TypeConverter to and from a string using the value's TypeConverter
    /// </summary>
    [ValueConversion(typeof(object), typeof(string))]
    internal class TypeConverterValueConverter : IValueConverter {
        /// <summary>
        /// Looked up once per type; if PropertyItemValue has no public ParentProperty this stays
        /// null and every later lookup throws.
        /// </summary>
        private static readonly PropertyInfo parentPropertyPropertyInfo;

        static TypeConverterValueConverter() {
            parentPropertyPropertyInfo = typeof(PropertyItemValue).GetProperty("ParentProperty");
        }

        /// <summary>
        /// Converts the value to a string, using the value's TypeConverter.
        /// If the value has no TypeConverter, or the TypeConverter cannot convert to a string, an
        /// exception is thrown.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            TypeConverter typeConverter;
            ValidateInput(parameter, true, out typeConverter);

            // The converter is handed the PropertyItemValue's entry, not the bound value's own
            // type, so the property's declared converter decides the text; invariant culture keeps
            // the text the same on every machine.
            return typeConverter.ConvertTo(null, CultureInfo.InvariantCulture, value, typeof(string));
        }

        /// <summary>
        /// Converts the string to a value using the value's TypeConverter.
        /// If the value has no TypeConverter, or the TypeConverter cannot convert from a string, an
        /// exception is thrown.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            TypeConverter typeConverter;
            ValidateInput(parameter, false, out typeConverter);

            try {
                // A failed parse returns Binding.DoNothing, so the source keeps its old value
                // instead of the binding raising an error.
                return typeConverter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
            } catch {
                return Binding.DoNothing;
            }
        }

        /// <summary>
        /// Determines whether a PropertyItemValue has a TypeConverter
        /// </summary>
        public static bool HasTypeConverter(PropertyItemValue propertyValue) {
            TypeConverter typeConverter;
            return HasTypeConverter(propertyValue, out typeConverter);
        }
        private static bool HasTypeConverter(PropertyItemValue propertyValue, out TypeConverter typeConverter) {
            typeConverter = null;
            if (propertyValue == null) return false; // no value, therefore no TypeConverter

            // ParentProperty is read by reflection; anything that is not a PropertyEntry counts as
            // having no converter.
            var propertyEntry = parentPropertyPropertyInfo.GetValue(propertyValue) as Lanmeno.Wpf.PropertyGrid.PropertyEditing.PropertyEntry;
            if (propertyEntry == null) return false; // no PropertyValue, therefore no TypeConverter

            // Awkward: PropertyValues do not have a Converter property because they might not have a TypeConverter, and only
            //          PropertyEntries have a TypeConverter ("Converter") property.
            var converterPropertyInfo = propertyEntry.GetType().GetProperty("Converter");
            if (null == converterPropertyInfo) return false; // no Converter property found, therefore no TypeConverter

            typeConverter = converterPropertyInfo.GetValue(propertyEntry) as TypeConverter;
            return (typeConverter != null);
        }

        /// <summary>
        /// Validates that the input is a PropertyItemValue, the PropertyEntry for that value exists and has a TypeConverter.
        /// </summary>
        private static void ValidateInput(object value, bool convertTo, out TypeConverter typeConverter) {
            PropertyItemValue propertyValue = value as PropertyItemValue;
            // Any non-PropertyItemValue parameter, not only null, lands here, so a binding must
            // pass the PropertyItemValue as ConverterParameter.
            if (!(value is PropertyItemValue)) throw new NullReferenceException("PropertyItemValue cannot be null.");
                
            if (!HasTypeConverter(propertyValue, out typeConverter)) throw new Exception("No TypeConverter was found.");
            // Only the direction being used is checked, so a converter that can only format still
            // works for a one-way binding.
            if (convertTo && !typeConverter.CanConvertTo(null, typeof(string))) throw new Exception("TypeConverter cannot convert value to string.");
            if (!convertTo && !typeConverter.CanConvertFrom(null, typeof(string))) throw new Exception("TypeConverter cannot convert value from string.");

        }
    }
}
