/*
 * Parameter description; when IsComplex or IsCollection is set, ConvertToActualType parses values
 * as JSON instead of converting them by type.
 */
using System.Text.Json;
using Lanmeno.Beltaro.Common.Sdk.Extensions;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using System.Collections.Immutable;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

public class Parameter
{
    public string Name { get; set; }
    public string TypeName { get; set; }
    public bool IsComplex { get; set; }
    public bool IsCollection { get; set; }
}
