using System;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain.Events;

/// <summary>
/// Event arguments for when a fixture function has finished execution.
/// </summary>
public class FixtureFunctionCompletedEventArgs : EventArgs
{
    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public FixtureFunctionCompletedEventArgs( string name )
    {
        // The name is stored as passed, with no validation; null or empty names reach event
        // handlers unchanged.
        Name = name;
    }

    /// <summary>
    /// The function name.
    /// </summary>
    public string Name { get; }
}
