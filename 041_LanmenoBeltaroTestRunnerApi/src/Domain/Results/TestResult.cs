/*
 * Holds one test's outcome, timing and failures; a result built from just a path starts as
 * NotYetRun.
 */
using Newtonsoft.Json;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain.Results;

public class TestResult
{
    public TestResult(string qualifiedPath, TestOutcome outcome)
    {
        this.QualifiedPath = qualifiedPath;
        this.Outcome = outcome;
        this.Failures = new List<Failure>();
    }

    public TestResult(string qualifiedPath) : this(qualifiedPath, TestOutcome.NotYetRun)
    {
    }

    public string QualifiedPath { get; }

    public TestOutcome Outcome { get; internal set; }

    public TimeSpan RunTestDuration { get; internal set; }

    /// <summary>
    /// The list is mutable and public, so callers add failures to it directly; it is never null.
    /// </summary>
    public List<Failure> Failures { get; }
}
