using System;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Hosting;
using Lanmeno.Beltaro.Server.Api;
using Lanmeno.Beltaro.Server.Api.Interfaces;

namespace Lanmeno.Beltaro.Server.Core.SignalR
{
    /// <summary>
    /// Broadcasts server command events to SignalR clients.
    /// </summary>
    public sealed class SignalREventBroadcaster : BackgroundService
    {
        /// <summary>
        /// Runs one long-lived loop that drains a queue of serialized events and sends each to all
        /// clients in arrival order.
        /// </summary>
        private readonly Api.Server beltaroServer;
        private readonly IHubContext<BeltaroServerEventHub> hubContext;
        private readonly ConcurrentQueue<string> messages;
        private readonly EventWaitHandle waitHandle;

        public SignalREventBroadcaster(Api.Server beltaroServer, IHubContext<BeltaroServerEventHub> hubContext)
        {
            this.beltaroServer = beltaroServer;
            this.hubContext = hubContext;

            messages = new ConcurrentQueue<string>();

            // The handler is attached in the constructor, so events raised before ExecuteAsync
            // starts are queued and sent once the loop runs.
            this.beltaroServer.CommandStatusChange += CommandStatusChange;

            // AutoReset means one Set wakes one wait; the queue is always drained fully after
            // waking, so several Sets before a wait lose no messages.
            waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        }

        public override void Dispose()
        {
            base.Dispose();

            // Setting the handle wakes a loop blocked in WaitOne so it can see cancellation and
            // exit.
            beltaroServer.CommandStatusChange -= CommandStatusChange;
            waitHandle.Set();
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Stopping the host must wake a loop blocked in WaitOne as well, or the host waits
            // out its whole shutdown timeout before Dispose sets the handle.
            stoppingToken.Register(() => waitHandle.Set());

            // LongRunning gives the loop its own thread because WaitOne blocks synchronously.
            return Task.Factory.StartNew(
                () => ProcessEventMessages(stoppingToken).GetAwaiter().GetResult(),
                stoppingToken,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Default
            );
        }

        private async Task ProcessEventMessages(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                SendPendingMessages(stoppingToken).GetAwaiter().GetResult();

                // Waits after draining, so a message enqueued between the drain and this wait
                // still wakes the loop because the handle stays signalled.
                waitHandle.WaitOne();
            }
        }

        private async Task SendPendingMessages(CancellationToken stoppingToken)
        {
            while (messages.TryDequeue(out var message))
            {
                await hubContext.Clients.All.SendAsync("eventReceived", message, stoppingToken);
            }
        }

        private void CommandStatusChange(ICommand command, System.Collections.Generic.IDictionary<string, object> additionalCommandInfo)
        {
            // Serialization runs on the thread raising the event, so an exception from
            // EventDataBuilder reaches the raiser and nothing is queued. The names are camel-cased
            // (data.solutionName, status, type, message) as the designer reads them.
            var message = JsonSerializer.Serialize(EventDataBuilder.GetDataObject(beltaroServer, command, additionalCommandInfo), new JsonSerializerOptions(JsonSerializerDefaults.Web));

            messages.Enqueue(message);
            waitHandle.Set();
        }
    }
}
