using Microsoft.AspNet.SignalR;

namespace Lanmeno.Beltaro.Server.Core.SignalR {

    /// <summary>
    /// A class consumed by the client to receive events from the server.
    /// </summary>
    public class EventHub : Hub {

        /// <summary>
        /// The hub declares no server methods, so clients only receive calls pushed to it.
        /// </summary>
        public EventHub() {
        }
    }
}
