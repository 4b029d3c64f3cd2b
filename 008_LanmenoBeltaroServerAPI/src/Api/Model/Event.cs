/*
 * Plain data holder pairing an event's identifier and name with a process.
 */
namespace Lanmeno.Beltaro.Server.Api.Model
{
    public class Event
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public Process Process { get; set; }
    }
}
