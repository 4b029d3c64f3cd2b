/*
 * Pushes BELTARO command notifications to every connected SignalR client from one dedicated
 * background thread. The constructor starts that thread, then subscribes one handler to both the
 * server's CommandStarted and CommandCompleted events. The handler turns each command into a
 * string, queues it and signals an auto-reset event. The thread wakes on that signal, drains the
 * queue and sends each string through the EventHub context. Dispose reverses the setup: it
 * unsubscribes, clears the running flag, wakes the thread and waits a bounded time for it to exit.
 */
using Microsoft.AspNet.SignalR;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Lanmeno.Beltaro.Common.SDK.Logging;
using Lanmeno.Beltaro.Server.API;
using Lanmeno.Beltaro.Server.API.Interfaces;

namespace Lanmeno.Beltaro.Server.Core.SignalR
{
    /// <summary>
    /// Raises the events queued in the msgQueue on broadcastThread.
    /// The method sends messages to the SignalR clientss.
    /// </summary>
    internal class EventBroadcaster : IDisposable
    {
        /// <summary>
        /// Upper bound that Dispose waits for the broadcast thread before aborting it.
        /// </summary>
        private static readonly TimeSpan threadJoinInterval = TimeSpan.FromSeconds(2);
        private static readonly Logger logger = LogManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Используется для оповещения broadcastThread о необходимости отправки новых сообщений.
        /// </summary>
        private readonly EventWaitHandle waitHandle;

        /// <summary>
        /// Поток, отправляющий сообщения клиентам SignalR.
        /// </summary>
        private readonly Thread broadcastThread;

        /// <summary>
        /// Очередь, содержащая сообщения для клиентов SignalR.
        /// </summary>
        private ConcurrentQueue<string> messages;

        private Lanmeno.Beltaro.Server.API.Server beltaroServer;

        private bool isRunning;

        /// <param name="beltaroServer">The BELTARO Server that we're to subscribe to to get command notifications.</param>
        public EventBroadcaster(Lanmeno.Beltaro.Server.API.Server beltaroServer)
        {
            if (beltaroServer == null) throw new ArgumentNullException(nameof(beltaroServer));

            // Auto-reset, so several Set calls made before the thread waits collapse into a single
            // wake-up; the drain loop below still sends every queued message.
            this.waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

            this.messages = new ConcurrentQueue<string>();
            this.isRunning = true;
            // Background thread, so it does not keep the process alive if Dispose is never called.
            this.broadcastThread = new Thread(this.SendEvent) { IsBackground = true };
            this.broadcastThread.Start();

            this.beltaroServer = beltaroServer;
            this.beltaroServer.CommandStarted += BeltaroServer_CommandTriggered;
            this.beltaroServer.CommandCompleted += BeltaroServer_CommandTriggered;
        }

        public void Dispose()
        {
            this.beltaroServer.CommandStarted -= BeltaroServer_CommandTriggered;
            this.beltaroServer.CommandCompleted -= BeltaroServer_CommandTriggered;
            this.isRunning = false;
            this.waitHandle.Set();

            if (!this.broadcastThread.Join(threadJoinInterval))
            {
                this.broadcastThread.Abort();
            }
        }

        private void SendEvent()
        {
            do
            {
                // Blocks until a message is queued or Dispose signals; checking the flag right
                // after lets shutdown exit without sending anything.
                this.waitHandle.WaitOne();
                if (!this.isRunning)
                {
                    break;
                }

                // Empties the whole queue on each wake-up; once isRunning is false the loop stops,
                // and a message dequeued at that moment is dropped along with any still queued.
                while (messages.TryDequeue(out string msg) && this.isRunning)
                {
                    try
                    {
                        var hub = GlobalHost.ConnectionManager.GetHubContext<EventHub>();
                        hub.Clients.All.sendCommand(msg);
                    }
                    catch (AggregateException exAll)
                    {
                        // Each inner exception is logged on its own; failures are swallowed so
                        // that one bad send does not end the thread.
                        if (exAll.InnerExceptions != null)
                        {
                            foreach (var ex in exAll.InnerExceptions)
                            {
                                logger.Log(ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Log(ex);
                    }
                }
            } while (this.isRunning);
        }

        private void BeltaroServer_CommandTriggered(ICommand command, IDictionary<string, object> additionalCommandInfo)
        {
            // NonCommand types are never queued or broadcast.
            if (command.Type == CommandType.NonCommand) return;

            string dataValue = EventDataBuilder.GetDataValue(this.beltaroServer, command, additionalCommandInfo);
            this.messages.Enqueue(dataValue);
            this.waitHandle.Set();
        }
    }
}
