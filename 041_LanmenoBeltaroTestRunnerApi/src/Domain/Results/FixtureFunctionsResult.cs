/*
 * Pairs a fixture's path with the failure from its one-time functions; Succeeded is true exactly
 * when Failure is null.
 */
using Newtonsoft.Json;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain.Results;

public class FixtureFunctionsResult
{
    public FixtureFunctionsResult(string fixtureQualifiedPath, Failure failure)
    {
        this.FixtureQualifiedPath = fixtureQualifiedPath;
        this.Failure = failure;
    }

    public string FixtureQualifiedPath { get; }

    public Failure Failure { get; }

    public bool Succeeded => this.Failure == null;
}
