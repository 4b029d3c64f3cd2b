/*
 * Builds and edits the element list behind the collection editor. The constructor normalizes the
 * incoming value to text, parses it as JSON, and creates one SetCollectionValueViewModel per array
 * element, turning BeltaroExpression wrapper objects back into C# expressions. The Add command
 * appends an item, and the Delete command removes one and renumbers the rest. ToJSon joins the
 * items' fragments into a JSON array and wraps it in a JsonExpression when it contains
 * expressions.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Windows.Input;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.IxnoTo.Api.Editors.Common;
using Lanmeno.IxnoTo.Api.Extensions;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.UI.Commands;
namespace Lanmeno.IxnoTo.Api.Editors.InstanceSetCollectionEditor.Models
{
    public class SetCollectionViewModel
    {
        private readonly ITypeReference collectionType;
        private readonly ScopedData scopedData;
        private readonly UIController controller;
        private readonly ITypeReferenceFactory typeFactory;
        private string path;

        public SetCollectionViewModel(ITypeReference type, object value, ScopedData scopedData, UIController controller)
        {
            typeFactory = Resolver.Get<ITypeReferenceFactory>();
            // Items are typed by the element type, not the collection type.
            collectionType = type.GetEnumerableContentType();
            this.scopedData = scopedData;
            this.controller = controller;

            Children = new ObservableCollection<SetCollectionValueViewModel>();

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

            // Only a top-level JSON array fills Children. A blank value, a non-array JSON value,
            // or text that fails to parse leaves the list empty.
            if (!string.IsNullOrWhiteSpace(valueString))
            {
                try
                {
                    var json = JsonSerializer.Deserialize<JsonElement>(valueString);
                    if (json.ValueKind == JsonValueKind.Array)
                        PopulateCollectionFromJSON(scopedData, json);
                }
                catch (JsonException)
                {
                    // property will have already defaulted to empty list
                }
            }

            AddText = "Add Item";
            AddItem = new DelegateCommand(this.AddChild);
            DeleteItem = new DelegateCommand<int>(this.DeleteChild);
        }

        public string AddText { get; set; }

        public string Path
        {
            get => path;
            set
            {
                path = value;
                // Only items present when Path is assigned get a path, each as parent>Item n, e.g.
                // root>Item 2.
                Children.ToList().ForEach(x => x.Path = $"{value}>{x.Name}");
            }
        }

        public ObservableCollection<SetCollectionValueViewModel> Children { get; }

        public ICommand AddItem { get; set; }

        public ICommand DeleteItem { get; set; }

        public object ToJSon()
        {
            // An empty list, or one whose values are all null, yields null rather than an empty
            // array.
            if (!Children.Any() || Children.All(c => c.Value == null))
                return null;

            // Items that serialize to null or empty are dropped, so values 1, null, 2 give [1,2].
            var isValidChild = Children.Select(c => c.ToJSon()).Where(c => !string.IsNullOrEmpty(c));
            string finalValue = string.Join(",", isValidChild);

            // Wrap output in [] to make it a valid JSON array
            string json = "[" + finalValue + "]";

            if (JsonExpression.IsJsonWithExpression(json))
                return new JsonExpression(json, scopedData);

            return json;
        }

        private void AddChild()
        {
            // New items start with a null value and take Index Count + 1, which keeps indices
            // 1-based and contiguous.
            Children.Add(
                new SetCollectionValueViewModel(
                    typeFactory.CreateTypeProperty(new TypePropertyDetail("Item", collectionType, AccessType.ReadWrite)),
                    null, Children.Count + 1, scopedData, controller));
        }

        private void PopulateCollectionFromJSON(ScopedData scopedData, JsonElement json)
        {
            foreach (var item in json.EnumerateArray())
            {
                // Objects may be expression wrappers. Any other element is passed as its
                // JsonElement text, which for a JSON string is the unquoted string.
                if (item.ValueKind == JsonValueKind.Object)
                    AddItemFromExpression(scopedData, item);
                else
                    Children.Add(new SetCollectionValueViewModel(
                        typeFactory.CreateTypeProperty(new TypePropertyDetail("Item", collectionType, AccessType.ReadWrite)),
                        item.ToString(), Children.Count + 1, scopedData, controller));
            }
        }

        private void AddItemFromExpression(ScopedData scopedData, JsonElement item)
        {
            object resolvedValue;
            // The wrapper is recognized only as an object with exactly one property,
            // BeltaroExpression, whose value is not null. Any other object keeps its raw JSON
            // text.
            if (item.EnumerateObject().Count() == 1 && item.TryGetProperty("BeltaroExpression", out var beltaroExpressionProp) && beltaroExpressionProp.ValueKind != JsonValueKind.Null)
                resolvedValue = CSharpExpression.Create(beltaroExpressionProp.ToString(), scopedData);
            else
                resolvedValue = item.ToString();

            Children.Add(new SetCollectionValueViewModel(
                typeFactory.CreateTypeProperty(new TypePropertyDetail("Item", collectionType, AccessType.ReadWrite)),
                resolvedValue, Children.Count + 1, scopedData, controller));
        }

        private void DeleteChild(int index)
        {
            // The command parameter is the 1-based Index, hence the minus one. The remaining items
            // are renumbered so Index and Name stay contiguous: deleting Item 2 of three leaves
            // Item 1 and Item 2.
            Children.RemoveAt(index - 1);

            var count = 1;
            foreach (var child in Children)
            {
                child.Index = count++;
            }
        }
    }
}
