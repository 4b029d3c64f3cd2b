/*
 * Builds and serializes the per-property rows of a fields editor for one object-typed value. The
 * constructor normalizes the incoming value to text and keeps only the type's Read or ReadWrite
 * properties. It then creates one SetFieldsValueViewModel per property, seeded from the matching
 * member of the parsed JSON object. A row gets null when the text is empty, fails to parse, or
 * lacks that member. ToJson joins the rows' name:value fragments into a JSON object and wraps it
 * in a JsonExpression when it contains expressions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.IxnoTo.Api.Editors.Common;
using Lanmeno.IxnoTo.Api.Extensions;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.UI.Commands;
using Lanmeno.IxnoTo.Api.Helpers;

namespace Lanmeno.IxnoTo.Api.Editors.InstanceSetFieldsEditor.Models
{
    public class SetFieldsViewModel
    {
        private string path;
        private readonly ScopedData scopedData;

        public SetFieldsViewModel(ITypeReference type, object value, ScopedData scopedData, UIController controller)
        {
            this.scopedData = scopedData;
            Children = new ObservableCollection<SetFieldsValueViewModel>();

            string valueString;
            if (value == null)
                valueString = null;
            else if (value is string)
                valueString = value as string;
            else if (value is Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IExpression)
                valueString = value.ToString();
            else if (ConversionHelpers.IsComplexTypeValue(value))
                valueString = ConversionHelpers.ConvertComplexTypeValueToString(value, false);
            else
                valueString = value.ToString();
            // Rows follow the order of these properties, not of the JSON members, and JSON members
            // with no matching property are ignored.
            var properties = type.GetProperties().Where(prop => prop.Access.Equals(AccessType.Read) || prop.Access.Equals(AccessType.ReadWrite));
            // Empty text skips parsing. Whitespace-only text is not caught here and goes to the
            // parser, whose JsonException also falls back to null rows.
            if (string.IsNullOrEmpty(valueString))
            {
                AddDefaultProperties(scopedData, controller, properties);
                return;
            }

            try
            {
                var jsonObject = JsonSerializer.Deserialize<JsonElement>(valueString);
                PopulateFields(jsonObject, controller, scopedData, properties);
            }
            catch (JsonException)
            {
                // if not properly formed JSON (e.g. newly instantiated), default all value to null and add all fields as children
                AddDefaultProperties(scopedData, controller, properties);
            }
        }

        public string Path
        {
            get => path;
            set
            {
                path = value;
                Children.ToList().ForEach(x => x.Path = $"{value}>{x.Name}");
            }
        }

        public ObservableCollection<SetFieldsValueViewModel> Children { get; }

        private void PopulateFields(JsonElement jsonElement, UIController controller, ScopedData scopedData, System.Collections.Generic.IEnumerable<ITypeProperty> properties)
        {
            foreach (var p in properties)
            {
                // A JSON value that is not an object, such as an array, gives every property a
                // null row.
                if (jsonElement.ValueKind == JsonValueKind.Object && jsonElement.TryGetProperty(p.Name, out var prop))
                {
                    // Check whether this is an object value
                    if (prop.ValueKind == JsonValueKind.Object)
                    {
                        // Only a single-member object whose BeltaroExpression value is not null is
                        // rebuilt as a C# expression. Other objects keep their raw JSON text.
                        object resolvedPropValue;

                        // Check whether this is a C# expression wrapped in Beltaro Json
                        if (prop.EnumerateObject().Count() == 1 && prop.TryGetProperty("BeltaroExpression", out var csharpProp) && csharpProp.ValueKind != JsonValueKind.Null)
                            resolvedPropValue = CSharpExpression.Create(csharpProp.ToString(), scopedData);
                        else
                            resolvedPropValue = prop.ToString();

                        Children.Add(new SetFieldsValueViewModel(p, resolvedPropValue, scopedData, controller));
                        continue;
                    }

                    // If this is a DateTime type, ensure the string is rendered in the user's culture.
                    if (p.TypeReference.IsCompiledType<DateTime>(true) && DateTime.TryParse(prop.GetString(), out var propDateTime))
                    {
                        // Dates are stored re-formatted for the user's culture, so the row shows
                        // local formatting rather than the JSON text.
                        Children.Add(new SetFieldsValueViewModel(p, propDateTime.ToStringInUserCulture(), scopedData, controller));
                        continue;
                    }

                    // Any other value is stored as JsonElement text, with strings unquoted and
                    // numbers and booleans as written.
                    Children.Add(new SetFieldsValueViewModel(p, prop.ToString(), scopedData, controller));
                }
                else
                {
                    Children.Add(new SetFieldsValueViewModel(p, null, scopedData, controller));
                }
            }
        }

        private void AddDefaultProperties(ScopedData scopedData, UIController controller, System.Collections.Generic.IEnumerable<ITypeProperty> properties)
        {
            foreach (var p in properties)
            {
                Children.Add(new SetFieldsValueViewModel(p, null, scopedData, controller));
            }
        }

        internal object ToJson()
        {
            // No rows, or rows whose values are all null, yield null instead of an empty object.
            if (!Children.Any() || Children.All(c => c.Value == null))
                return null;
            // Rows that serialize to null are dropped, so a row A holding 1 and a row B holding
            // null give {"A":1}.
            var isValidChild = Children.Select(c => c.ToJson()).Where(c => !string.IsNullOrEmpty(c));
            string finalValue = string.Join(", ", isValidChild);

            // Wrap output in {} to make it a valid JSON object
            string json = "{" + finalValue + "}";

            // If any children are expressions then wrap the generated JSON in a JsonExpression.
            if (JsonExpression.IsJsonWithExpression(json))
                return new JsonExpression(json, scopedData);
            return json;
        }
    }
}
