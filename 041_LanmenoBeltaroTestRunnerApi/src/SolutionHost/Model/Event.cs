/*
 * A service event paired with the Process describing its parameters.
 */
namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

public class Event
{
    public string Id { get; set; }
    public string Name { get; set; }
    public Process Process { get; set; }
}
