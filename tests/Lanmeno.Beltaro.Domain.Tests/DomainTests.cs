/*
 * Builds a small solution tree in the constructor and checks domain behaviour against it: the
 * solution holds a folder, the folder holds a process with one function, and the solution holds a
 * string setting. The tests cover name and lookup queries, text search, reference finding on
 * settings, undo of renames and removals, and copying with id remapping. They also cover type
 * import from JSON, JSON schema, XML and XSD samples through the ImportTypes helper at the end.
 * xUnit builds a new instance for each test, so every test gets a fresh tree and can add to it
 * without affecting the others.
 */
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Domain.ReferenceFinding.Items;
using Lanmeno.Beltaro.Domain.Search;
using Lanmeno.Beltaro.Domain.Undo;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.TypeImport.Api;
using Lanmeno.Beltaro.Undo;
using Xunit;

namespace Lanmeno.Beltaro.Domain.Tests;

public class DomainTests
{
    /// <summary>
    /// The nodes are kept as fields so tests can use Assert.Same to check that queries on the tree
    /// return these exact objects, not equal copies.
    /// </summary>
    private readonly Solution solution;
    private readonly Folder folder;
    private readonly Process process;
    private readonly Function function;
    private readonly Setting baseUrl;

    public DomainTests()
    {
        // Services are registered first because the next line already resolves a type reference
        // factory through Resolver.
        TestServices.Register();
        // A compiled reference to System.String serves as the setting's type;
        // ReferenceFindingFindsTheUsesOfASetting reuses it through baseUrl.TypeReference.
        var stringType = Resolver.Get<ITypeReferenceFactory>().CreateCompiled(typeof(string));

        solution = new Solution("Sales");
        folder = new Folder("Orders");
        process = new Process("Import");
        // The function is created against the solution but is attached to the process only below;
        // its name is set after creation.
        function = Function.CreateNew(typeof(UrlFunctionProvider), solution);
        function.Name = "FetchOrders";
        baseUrl = new Setting("BaseUrl", stringType, "https://example.test", false);

        // Attaching in this order gives function.FullName "Sales.Orders.Import.FetchOrders", which
        // is the names of solution, folder, process and function joined by dots.
        solution.Items.Add(folder);
        folder.Items.Add(process);
        process.Functions.Add(function);
        solution.Settings.Add(baseUrl);
    }

    [Fact]
    public void SolutionReadsBackItsItemsByNameFullNameAndId()
    {
        Assert.Equal("Sales.Orders.Import.FetchOrders", function.FullName);
        Assert.Same(solution, function.GetSolution());
        // The process sits under the folder, not directly in the solution, so finding it here
        // shows that AllProcesses descends through folders.
        Assert.Same(process, solution.AllProcesses.Single(p => p.Id == process.Id));
        Assert.Same(folder, solution.AllFolders.Single(f => f.Id == folder.Id));
        Assert.Same(function, process.AllFunctions.Single(f => f.Id == function.Id));
        // Settings live in solution.Settings rather than Items, yet GetDescendantsOfType still
        // reaches them.
        Assert.Same(baseUrl, solution.GetDescendantsOfType<Setting>().Single(s => s.Id == baseUrl.Id));
        // The value holds no {Name} placeholder, so it resolves to itself.
        Assert.Equal("https://example.test", baseUrl.GetResolvedValue());
    }

    [Fact]
    public void SearchFindsFunctionByName()
    {
        // The lowercase query "fetch" matches "FetchOrders", so matching ignores case; Single also
        // proves that no other name or value in the tree contains it.
        var result = new SolutionSearcher(solution).Search("fetch").Single();

        Assert.Same(function, result.Item);
        Assert.Equal("Name", result.PropertyName);
        // The path starts at the folder and leaves out the solution's own name.
        Assert.Equal("Orders.Import.FetchOrders", result.Path);
    }

    [Fact]
    public void ReferenceFindingFindsTheUsesOfASetting()
    {
        // The value refers to BaseUrl by name inside braces; adding it to the solution puts it in
        // the finder's reach.
        var ordersUrl = new Setting("OrdersUrl", baseUrl.TypeReference, "{BaseUrl}/orders", false);
        solution.Settings.Add(ordersUrl);

        // The finder starts from baseUrl and yields each item whose content refers to it; here
        // only ordersUrl does.
        var result = new ItemReferenceFinder(baseUrl).FindReferences().Single();

        Assert.Same(ordersUrl, result.Item);
        // The path is the referring item's name followed by the property that holds the reference.
        Assert.Equal("OrdersUrl.Value", result.Path);
        // Resolution substitutes BaseUrl's value for {BaseUrl}, so "{BaseUrl}/orders" becomes that
        // value followed by "/orders".
        Assert.Equal("https://example.test/orders", ordersUrl.GetResolvedValue());
    }

    [Fact]
    public void UndoOfRenameRestoresTheOldName()
    {
        // The controller listens to the solution's property changes, and the changes of the
        // process two levels down still reach it.
        var undoController = new UndoController(EventAdapter.Create(solution.PropertyChanges));

        undoController.Do(() => process.Name = "ImportAll");
        undoController.Undo();

        Assert.Equal("Import", process.Name);
        // FullName is rebuilt from the current names, so undoing the rename also restores the full
        // name.
        Assert.Equal("Sales.Orders.Import.FetchOrders", function.FullName);
    }

    [Fact]
    public void UndoOfRemoveRestoresTheItemToItsContainer()
    {
        var undoController = new UndoController(EventAdapter.Create(solution.PropertyChanges));

        // Removing from a container's Items is recorded as a change as well, since ItemContainer
        // reports each collection change.
        undoController.Do(() => folder.Items.Remove(process));
        undoController.Undo();

        // Undo puts the process back into the same folder and restores it as that folder's parent.
        Assert.Same(folder, process.Parent);
        Assert.Contains(process, solution.AllProcesses);
    }

    [Fact]
    public void CopyOfSolutionForSaveAsHoldsItsItemsAndSettings()
    {
        var copy = (Solution)solution.Copy();

        var copiedFunction = copy.AllProcesses.Single().AllFunctions.Single();
        Assert.Equal("Sales.Orders.Import.FetchOrders", copiedFunction.FullName);
        // Copied items get new ids…
        Assert.NotEqual(function.Id, copiedFunction.Id);
        var copiedSetting = Assert.Single(copy.Settings);
        // …while a copied setting keeps the id of the setting it was copied from.
        Assert.Equal(baseUrl.Id, copiedSetting.Id);
        Assert.Equal("https://example.test", copiedSetting.GetResolvedValue());
        // The copied setting belongs to the copy, not to the original solution.
        Assert.Same(copy, copiedSetting.GetSolution());
    }

    [Fact]
    public void CopyOfFolderUpdatesAGeneratedTypeThatHoldsListsOfListsOfItself()
    {
        var customer = new CustomType("Customer");
        // The custom type is placed in the folder so that copying the folder copies it too.
        folder.Items.Add(customer);
        var types = process.TypeRegister;
        var builder = types.CreateBuilder();
        // This reference is taken before the type has any properties, so it stands for the type
        // being built; it is used inside it at Rows as a list of lists of that type.
        var node = builder.CreateTypeReference();
        builder.AddProperty(types.CreateTypeProperty(new TypePropertyDetail("Customer", customer.ToTypeReference(), AccessType.Read | AccessType.Write)));
        builder.AddProperty(types.CreateTypeProperty(new TypePropertyDetail("Rows", types.CreateList(types.CreateList(node)), AccessType.Read | AccessType.Write)));
        // Parameters becomes the finished generated type: Customer points to the custom type, and
        // Rows points back to this type through two list levels.
        process.Parameters = builder.CreateTypeReference();

        var copy = (Folder)folder.Copy();

        var parameters = copy.GetDescendantsOfType<Process>().Single().Parameters;
        var copiedCustomer = copy.GetDescendantsOfType<CustomType>().Single();
        // The copied Customer property points to the copied custom type's id, not to the
        // original's, so the id map remaps references inside generated types.
        Assert.Equal(copiedCustomer.Id, parameters.GetProperty("Customer").TypeReference.Id);
        // Unwrapping both list levels reaches the copied Parameters object itself, so the copy
        // rebuilds the cycle instead of pointing back at the original type.
        Assert.Same(parameters, parameters.GetProperty("Rows").TypeReference.GetEnumerableContentType().GetEnumerableContentType());
    }

    [Fact]
    public void JsonSampleImportsAsCustomTypeWithItsProperties()
    {
        var customTypes = ImportTypes("Order", """{ "Number": 12, "Customer": "Ann", "Lines": [ { "Sku": "A1" } ] }""");

        var order = customTypes.Single(t => t.Name == "Order");
        // Properties keep the order of the sample's keys.
        Assert.Equal(["Number", "Customer", "Lines"], order.Properties.Select(p => p.Name));
        // The integer 12 is read as long.
        Assert.Equal(typeof(long), order.Properties[0].TypeReference.GetUnderlyingType());
        var lines = order.Properties[2].TypeReference;
        // The array of objects becomes a list whose content type has the objects' single property.
        Assert.True(lines.IsList);
        Assert.Equal("Sku", Assert.Single(lines.GetEnumerableContentType().GetProperties()).Name);
    }

    [Fact]
    public void EmptySearchGivesEachResultOneMatch()
    {
        var result = new SolutionSearcher(solution).Search("").First();

        // Take(2) lets Single fail when there is more than one match without enumerating all of
        // them.
        var match = Assert.Single(result.Matches.Take(2));
        // An empty query matches at the start of the text.
        Assert.Equal(0, match.MatchIndex);
    }

    [Fact]
    public void XsdElementRepeatedByItsOwnMaxOccursImportsAsList()
    {
        var customTypes = ImportTypes("Order", """
                <xs:schema xmlns:xs="http://www.w3.org/2001/XMLSchema">
                  <xs:element name="Order">
                    <xs:complexType>
                      <xs:sequence>
                        <xs:element name="Number" type="xs:int"/>
                        <xs:element name="Line" maxOccurs="unbounded">
                          <xs:complexType>
                            <xs:sequence>
                              <xs:element name="Sku" type="xs:string"/>
                            </xs:sequence>
                          </xs:complexType>
                        </xs:element>
                      </xs:sequence>
                    </xs:complexType>
                  </xs:element>
                </xs:schema>
                """);

        var line = customTypes.Single(t => t.Name == "Order").Properties.Single(p => p.Name == "Line").TypeReference;
        // maxOccurs="unbounded" on the Line element itself turns its property into a list.
        Assert.True(line.IsList);
        Assert.Equal("Sku", Assert.Single(line.GetEnumerableContentType().GetProperties()).Name);
    }

    [Fact]
    public void XmlElementWithOneChildImportsAsObjectWithItsAttributes()
    {
        var customTypes = ImportTypes("Order", """<Order><Customer Id="7"><Name>Ann</Name></Customer></Order>""");

        var customer = customTypes.Single(t => t.Name == "Order").Properties.Single().TypeReference;
        // With a single Customer occurrence, the property is a plain object, not a list.
        Assert.False(customer.IsList);
        // Child elements come before attributes: Name, then Id.
        Assert.Equal(["Name", "Id"], customer.GetProperties().Select(p => p.Name));
    }

    [Fact]
    public void XsdElementsOfTheSameNameWithOtherInlineTypesImportEachItsOwnType()
    {
        var customTypes = ImportTypes("Order", """
                <xs:schema xmlns:xs="http://www.w3.org/2001/XMLSchema">
                  <xs:element name="Order">
                    <xs:complexType>
                      <xs:sequence>
                        <xs:element name="Customer">
                          <xs:complexType><xs:sequence>
                            <xs:element name="Address"><xs:complexType><xs:sequence><xs:element name="Street" type="xs:string"/></xs:sequence></xs:complexType></xs:element>
                          </xs:sequence></xs:complexType>
                        </xs:element>
                        <xs:element name="Store">
                          <xs:complexType><xs:sequence>
                            <xs:element name="Address"><xs:complexType><xs:sequence><xs:element name="Zip" type="xs:int"/></xs:sequence></xs:complexType></xs:element>
                          </xs:sequence></xs:complexType>
                        </xs:element>
                      </xs:sequence>
                    </xs:complexType>
                  </xs:element>
                </xs:schema>
                """);

        var order = customTypes.Single(t => t.Name == "Order");
        // Maps a property index of Order to the name of the one property of that property's
        // Address type.
        string AddressOf(int property) => order.Properties[property].TypeReference.GetProperty("Address").TypeReference.GetProperties().Single().Name;
        Assert.Equal("Street", AddressOf(0));
        // The two inline Address types are not merged by their shared name; each keeps its own
        // properties.
        Assert.Equal("Zip", AddressOf(1));
    }

    [Fact]
    public void XsdWithTwoSelfReferencingTypesOfTheSameShapeImports()
    {
        var customTypes = ImportTypes("Catalog", """
                <xs:schema xmlns:xs="http://www.w3.org/2001/XMLSchema">
                  <xs:complexType name="Category">
                    <xs:sequence>
                      <xs:element name="Name" type="xs:string"/>
                      <xs:element name="Parent" type="Category" minOccurs="0"/>
                    </xs:sequence>
                  </xs:complexType>
                  <xs:complexType name="Folder">
                    <xs:sequence>
                      <xs:element name="Name" type="xs:string"/>
                      <xs:element name="Parent" type="Folder" minOccurs="0"/>
                    </xs:sequence>
                  </xs:complexType>
                  <xs:element name="Catalog">
                    <xs:complexType>
                      <xs:sequence>
                        <xs:element name="Category" type="Category"/>
                        <xs:element name="Folder" type="Folder"/>
                      </xs:sequence>
                    </xs:complexType>
                  </xs:element>
                </xs:schema>
                """);

        var catalog = customTypes.Single(t => t.Name == "Catalog");
        // Both self-referencing types import despite having the same shape, and each keeps its own
        // property.
        Assert.Equal(["Category", "Folder"], catalog.Properties.Select(p => p.Name));
        // The Category type keeps its Name and its self-referencing Parent.
        Assert.Equal(["Name", "Parent"], catalog.Properties[0].TypeReference.GetProperties().Select(p => p.Name));
    }

    [Fact]
    public void JsonSchemaOfAnArrayOfADefinitionImportsTheDefinitionsProperties()
    {
        var customTypes = ImportTypes("Order", """
                {
                  "$schema": "http://json-schema.org/draft-04/schema#",
                  "type": "array",
                  "items": { "$ref": "#/definitions/Order" },
                  "definitions": {
                    "Order": {
                      "type": "object",
                      "properties": { "Number": { "type": "integer" }, "Customer": { "type": "string" }, "Status": { "$ref": "#/definitions/Status" } }
                    },
                    "Status": { "type": "string" }
                  }
                }
                """);

        // Order is found through the array's items reference, and its Status property is resolved
        // through a second $ref.
        Assert.Equal(["Number", "Customer", "Status"], customTypes.Single(t => t.Name == "Order").Properties.Select(p => p.Name));
        // A definition that is no object is its own type, not an empty complex type.
        Assert.Equal(["Order"], customTypes.Select(t => t.Name));
    }

    /// <summary>
    /// One call imports JSON, JSON schema, XML and XSD alike; the name callback returns each
    /// proposed type name unchanged and ignores its second argument.
    /// </summary>
    private static CustomType[] ImportTypes(string name, string data) =>
        new TypeImporterFactory().Create(name, data, (typeName, allowNameWithoutSeed) => typeName).CreateFromData();
}
