/*
 * Holds an event's Id and Name alongside a linked ProcessDescriptor.
 */
namespace Lanmeno.Beltaro.Runtime.SDK.Descriptors
{
    public class EventDescriptor
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public ProcessDescriptor Process { get; set; }
    }
}
