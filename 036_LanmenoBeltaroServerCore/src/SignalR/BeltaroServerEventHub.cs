/*
 * Empty SignalR hub; the Authorize attribute restricts connections to authenticated users.
 */
namespace Lanmeno.Beltaro.Server.Core.SignalR
{
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.SignalR;

    [Authorize]
    public class BeltaroServerEventHub : Hub
    {
    }
}
