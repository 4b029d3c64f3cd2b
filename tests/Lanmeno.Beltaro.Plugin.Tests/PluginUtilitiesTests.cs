/*
 * Checks the update extension methods on saved service and function data: each call returns new
 * data, so the calls chain, while the object they started from keeps its old values.
 */
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Utilities;
using Xunit;

namespace Lanmeno.Beltaro.Plugin.Tests;

/// <summary>
/// The update extensions that plugin updaters and ReferencesChanged overrides use on saved data.
/// </summary>
public class PluginUtilitiesTests
{
    [Fact]
    public void ServiceDataUpdates_ReturnNewDataAndLeaveTheOriginal()
    {
        var original = new ServiceData { Version = "2020-01-01" };
        original.Properties.Add(new Property("Url", typeof(string), ValueUseOption.Dynamic, "http://localhost"));
        original.Events.Add(new Event { Id = "e1", Name = "Received", DataType = TypeReference.Create(typeof(string)) });
        // The variable is typed as the interface so that the IServiceData extension methods apply.
        IServiceData data = original;

        // The rename keeps the property's value, and UpdateEvent keeps the id e1 while it changes
        // the event's name and data type.
        var updated = data
            .RenameProperty("Url", "Address")
            .UpdateEvent(data.FindEventByName("Received"), "e1", "Arrived", TypeReference.Create(typeof(byte[])), null)
            .UpdateVersion("2021-01-01");

        Assert.Equal("http://localhost", updated.FindPropertyByName("Address").Value);
        Assert.Null(updated.FindPropertyByName("Url"));
        Assert.Equal("Arrived", updated.FindEventById("e1").Name);
        Assert.Equal("2021-01-01", updated.Version);
        Assert.NotNull(data.FindPropertyByName("Url"));
        Assert.Equal("Received", data.FindEventById("e1").Name);
        // The name Other is unused, so the id Url, kept by the renamed property, is what makes
        // AddProperty fail; Assert.Throws requires exactly Exception, not a subtype.
        Assert.Throws<Exception>(() => updated.AddProperty(new Property("Url", "Other", typeof(int), ValueUseOption.Dynamic, 0)));
    }

    [Fact]
    public void FunctionDataUpdates_ReplacePropertiesAndExecutionPaths()
    {
        var data = new FunctionData();
        // The property is hidden so that the test can check that UpdateProperty keeps IsVisible.
        data.Properties.Add(new Property("List", typeof(object), ValueUseOption.Dynamic, null) { IsVisible = false });
        data.ExecutionPaths.Add(new ExecutionPath { Key = "Loop", Name = "Loop", Output = TypeReference.Create(typeof(object)) });
        IFunctionData function = data;

        var list = function.FindPropertyByName("List");
        var loop = function.FindExecutionPathByKey("Loop");
        var updated = function
            .UpdateProperty(list, list.Id, list.Name, TypeReference.CreateList(typeof(int)), "numbers")
            .UpdateExecutionPath(loop, loop.Key, loop.Name, TypeReference.Create(typeof(int)), IterationHint.HighlyIterative);

        // The two-argument Property constructor gives an id equal to the name, so the property is
        // found by the id List.
        var newList = updated.FindPropertyById("List");
        Assert.Equal(TypeReference.CreateList(typeof(int)), newList.TypeReference);
        Assert.Equal("numbers", newList.Value);
        Assert.False(newList.IsVisible);
        Assert.Equal(IterationHint.HighlyIterative, updated.FindExecutionPathByKey("Loop").IterationHint);
        // The original still holds the null value it was created with.
        Assert.Null(function.FindPropertyById("List").Value);
    }
}
