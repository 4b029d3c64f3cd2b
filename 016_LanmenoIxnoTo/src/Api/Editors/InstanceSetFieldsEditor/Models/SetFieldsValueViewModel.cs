using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanmeno.Json;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.UI.Commands;
using Lanmeno.IxnoTo.Api.Editors.Common;
using Lanmeno.IxnoTo.Api.Extensions;

namespace Lanmeno.IxnoTo.Api.Editors.InstanceSetFieldsEditor.Models
{
    /// <summary>
    /// View model for one field of a structured value; ToJson emits it as a "name":value pair for
    /// the parent object.
    /// </summary>
    public class SetFieldsValueViewModel : ResourceSelectorBase
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions()
            .WithRelaxedEncoding();

        static SetFieldsValueViewModel()
        {
            // Enums serialize by name rather than number, so the JSON stays readable and
            // round-trips through the string form.
            options.Converters.Add(new JsonStringEnumConverter());
        }

        public SetFieldsValueViewModel(ITypeProperty typeProperty, object value, ScopedData scopedData, UIController controller)
            : base(typeProperty, scopedData, controller)
        {
            Value = value;
        }

        public string Name => TypeProperty.Name;
        public string DisplayName => TypeProperty.DisplayName;
        public string Path { get; set; }

        public bool ValueIsValid => true;

        public string ToJson()
        {
            // A null value yields no pair, and the parent filters out null entries, so the field
            // is omitted entirely.
            if (Value == null)
            {
                return null;
            }

            // If the value is an expression, the intent is to add a C# or Beltaro expression.
            var expression = Value as Lanmeno.Beltaro.Domain.IExpression;
            if (expression != null)
            {
                // C# expressions are wrapped as {"BeltaroExpression": "..."} so the parent's parser
                // can recognise and rebuild them on reload.
                if (expression is CSharpExpression)
                    return $"\"{Name}\":{{\"BeltaroExpression\":{JsonSerializer.Serialize(expression.GetExpression(), options)}}}";
                // Other expressions are emitted raw; their text is assumed to be valid JSON in
                // place.
                return $"\"{Name}\":" + expression.GetExpression();
            }

            string value;
            // Uncompiled or complex types already hold JSON text, so it is inserted as is, with an
            // empty list or object when blank.
            if (!TypeProperty.TypeReference.IsCompiled || TypeProperty.TypeReference.IsComplexCompiledType())
            {
                // If the type is uncompiled, or the value is a complex type, get its string value.
                var valueString = Value.ToString();
                if (TypeProperty.TypeReference.IsList)
                    value = string.IsNullOrWhiteSpace(valueString) ? "[]" : valueString;
                else
                    value = string.IsNullOrWhiteSpace(valueString) ? "{}" : valueString;
            }
            else
            {
                // If the type is a DateTime, parse the value and serialize it as a DateTime
                if (TypeProperty.TypeReference.IsCompiledType<DateTime>(true) && DateTime.TryParse(Value?.ToString(), out var dateTimeValue)){
                    // Parsing first normalises a culture-formatted date back into the serializer's
                    // ISO form.
                    value = JsonSerializer.Serialize(dateTimeValue, options);
                }

                // Otherwise get the value as its native type.
                else
                {
                    try
                    {
                        value = JsonSerializer.Serialize(TypeProperty.TypeReference.ConvertValueToType(Name, Value), options);
                    }
                    catch
                    {
                        // If conversion to the declared type fails, the raw value is serialized
                        // instead, typically as a JSON string.
                        value = JsonSerializer.Serialize(Value, options);
                    }
                }
            }
            return $"\"{Name}\":{value}";
        }
    }
}
