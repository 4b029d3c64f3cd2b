using System.ComponentModel;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain.Results;

/// <summary>
/// Specifies the type of a failure in a folder (e.g. in setup/teardown).
/// </summary>
public enum FailureType
{
    /// <summary>
    /// Failure in one-time setup.
    /// </summary>
    [Description( "One-time setup" )]
    OneTimeSetUp,

    /// <summary>
    /// Failure in one-time teardown.
    /// </summary>
    [Description( "One-time teardown" )]
    OneTimeTearDown,

    /// <summary>
    /// Failure in test setup.
    /// </summary>
    [Description( "Setup" )]
    SetUp,

    /// <summary>
    /// Failure in test teardown.
    /// </summary>
    [Description( "Teardown" )]
    TearDown,

    /// <summary>
    /// Failure in a test.
    /// </summary>
    Test
}
