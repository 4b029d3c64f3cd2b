using System.Text.Json;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Xunit;

namespace Lanmeno.Beltaro.Interfaces.Tests;

public class PluginContractTests
{
    [Fact]
    public void Runtime_characteristics_compare_by_value_and_read_the_persisted_form()
    {
        // Persistence leaves out characteristics equal to Default and writes { "IsTerminating": true } for a return.
        Assert.Equal(RuntimeCharacteristics.Default, new RuntimeCharacteristics());

        var read = JsonSerializer.Deserialize<RuntimeCharacteristics>("{\"IsTerminating\":true}");

        Assert.True(read.IsTerminating);
        Assert.Equal(ExecutionPathExecution.Always, read.ExecutionPathExecution);
        Assert.NotEqual(RuntimeCharacteristics.Default, read);
    }
}
