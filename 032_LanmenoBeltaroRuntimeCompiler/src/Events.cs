using Lanmeno.Beltaro.Runtime.SDK;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// A collection of events.
    /// </summary>
    internal class Events : CodeItemCollection<Event>
    {
    }
}
