/*
 * Pairs a RemoteProject with a RemoteService through two settable properties.
 */
using Lanmeno.Beltaro.SolutionHost.Interfaces;

namespace Lanmeno.Beltaro.SolutionHost.API.Helpers
{
    internal class ServiceInfo
    {
        public RemoteProject Project { get; set; }
        public RemoteService Service { get; set; }
    }
}
