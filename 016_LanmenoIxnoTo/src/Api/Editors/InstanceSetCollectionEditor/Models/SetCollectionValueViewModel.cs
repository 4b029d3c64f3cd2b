/*
 * Holds one element of a list being edited and turns it back into a JSON fragment for the parent
 * list's array. ToJSon picks a form by the value's kind. A C# expression becomes a wrapper object,
 * and a JSON expression passes through as text. Values of uncompiled or complex compiled types are
 * used as their string. Values of other compiled types are converted to the element type and
 * serialized.
 */
using System.Text.Json;
using Lanmeno.Json;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.IxnoTo.Api.Editors.Common;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.IxnoTo.Api.Editors.InstanceSetCollectionEditor.Models
{
    public class SetCollectionValueViewModel : ResourceSelectorBase
    {
        private int index;
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions()
            .WithRelaxedEncoding();

        public SetCollectionValueViewModel(ITypeProperty typeProperty, object value, int index, ScopedData scopedData, UIController controller)
            : base(typeProperty, scopedData, controller)
        {
            Value = value;
            Index = index;
        }

        /// <summary>
        /// Display name and path segment, built from the 1-based Index, e.g. Item 3.
        /// </summary>
        public string Name => "Item " + Index;

        public int Index
        {
            get => index;
            set
            {
                index = value;
                OnPropertyChanged("Index");
            }
        }

        public string Path { get; set; }

        public string ToJSon()
        {
            if (Value == null)
            {
                return null;
            }

            var expression = Value as CSharpExpression;
            if (expression != null)
            {
                // Same {"BeltaroExpression": ...} wrapper that SetCollectionViewModel detects when
                // reloading.
                return $"{{\"BeltaroExpression\":{JsonSerializer.Serialize(expression.GetExpression(), options)}}}";
            }

            var jsonExpression = Value as JsonExpression;
            if (jsonExpression != null)
            {
                return jsonExpression.GetExpression();
            }

            if (!TypeProperty.TypeReference.IsCompiled || TypeProperty.TypeReference.IsComplexCompiledType())
            {
                var value = Value.ToString();
                // use the value unless it is empty or whitespace
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }

                // Blank text for an uncompiled or complex type becomes an empty JSON object.
                return "{}";
            }

            try
            {
                // Conversion uses Name as its label. If conversion or serialization throws, the
                // raw value is serialized instead, so a string that does not convert is written as
                // a JSON string.
                return JsonSerializer.Serialize(TypeProperty.TypeReference.ConvertValueToType(Name, Value), options);
            }
            catch
            {
                return JsonSerializer.Serialize(Value, options);
            }
        }

        public bool IsValidForSave()
        {
            return true;
        }
    }
}
