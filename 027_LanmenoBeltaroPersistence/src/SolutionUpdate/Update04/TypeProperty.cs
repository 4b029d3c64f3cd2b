using System.Collections.Immutable;
using System.Text.Json.Nodes;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update04;

// Disable obsolete warnings
#pragma warning disable CS0618

// Allow non-nullable fields to be uninitialized in state types
#pragma warning disable CS8618

internal record TypeProperty(string Name, ITypeReference TypeReference);
