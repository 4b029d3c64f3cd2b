/*
 * Keeps JSON-serialized Execution records in a local private MSMQ queue, reached through one
 * lazily created instance. The constructor sets up a retry timer and tries to create or open the
 * queue. While the queue field is null, sends are dropped and receives report nothing, and the
 * timer retries with growing intervals. A queue error during Send, or a non-timeout queue error
 * during TryReceive, disposes the queue and restarts the retry cycle before rethrowing, so the
 * timer is the only path back to a working queue.
 */
using Lanmeno.Beltaro.Common.SDK.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Messaging;

namespace Lanmeno.Beltaro.Common.SDK.Metrics
{
    public class MetricsQueue
    {
        private static readonly Logger logger = LogManager.Instance.GetCurrentClassLogger();

        private const string QueuePath = @".\PRIVATE$\linxmetrics";
        /// <summary>
        /// Backoff steps; after the last one the timer keeps retrying once a day.
        /// </summary>
        private static readonly TimeSpan[] retryIntervals = new TimeSpan[] {
            TimeSpan.FromMinutes(5),
            TimeSpan.FromHours(1),
            TimeSpan.FromDays(1)
        };

        private MessageQueue messageQueue;
        /// <summary>
        /// Index into retryIntervals for the current retry cycle; reset to 0 by StartRetryTimer.
        /// </summary>
        private int retryIntervalIndex;
        private System.Timers.Timer retryTimer;

        private static MetricsQueue instance;

        private MetricsQueue()
        {
            // The timer must exist before the first initialization attempt, because a failure
            // starts it at once.
            InitializeRetryTimer();
            if (!InitializeMessageQueue())
            {
                StartRetryTimer();
            }
        }

        public static MetricsQueue Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MetricsQueue();
                }
                return instance;
            }
        }

        private bool IsQueueAvailable
        {
            get
            {
                return messageQueue != null;
            }
        }

        public void Send(Execution execution)
        {
            // With no queue, the record is silently discarded instead of raising an error.
            if (!IsQueueAvailable) return;
            try
            {
                var executionText = JsonConvert.SerializeObject(execution);
                messageQueue.Send(executionText);
            }
            catch
            {
                ResetMessageQueueAndStartRetryTimer();
                throw;
            }
        }

        public bool TryReceive(out Execution execution, TimeSpan timeout)
        {
            if (!IsQueueAvailable)
            {
                execution = null;
                return false;
            }
            try
            {
                // The message body is the JSON string written by Send, read back through the
                // string-typed XmlMessageFormatter.
                var message = messageQueue.Receive(timeout);
                execution = JsonConvert.DeserializeObject<Execution>(message.Body.ToString());
                return true;
            }
            catch (MessageQueueException e)
            {
                // A timeout only means the queue was empty, so the queue is kept; any other
                // exception, such as a JSON error, passes through without a reset.
                if (e.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
                {
                    execution = null;
                    return false;
                }
                else
                {
                    ResetMessageQueueAndStartRetryTimer();
                    throw;
                }
            }
        }

        private void ResetMessageQueueAndStartRetryTimer()
        {
            if (messageQueue != null)
            {
                messageQueue.Dispose();
                messageQueue = null;
            }
            StartRetryTimer();
        }

        private void StartRetryTimer()
        {
            // Returning here keeps a running backoff from being reset to the five-minute step.
            if (retryTimer.Enabled) return;
            retryIntervalIndex = 0;
            retryTimer.Interval = retryIntervals[retryIntervalIndex].TotalMilliseconds;
            retryTimer.Enabled = true;
        }

        private void InitializeRetryTimer()
        {
            retryTimer = new System.Timers.Timer();
            retryTimer.Elapsed += (sender, args) =>
            {
                if (InitializeMessageQueue())
                {
                    retryTimer.Enabled = false;
                }
                else
                {
                    // Trace: the first failure moves the index to 1 and waits one hour, the next
                    // to 2 and waits one day, and later failures stay clamped at index 2.
                    var retryInterval = retryIntervals[Math.Min(++retryIntervalIndex, retryIntervals.Length - 1)];
                    logger.Log(LogLevel.Information, "Retrying metrics queue initialization in {0} seconds.", retryInterval.TotalSeconds);
                    retryTimer.Interval = retryInterval.TotalMilliseconds;
                }
            };
        }

        private bool InitializeMessageQueue()
        {
            try
            {
                // Creates the queue and grants Everyone read and write; an existing queue throws
                // QueueExists, which is treated as success below.
                MessageQueue.Create(QueuePath).SetPermissions("Everyone", MessageQueueAccessRights.GenericRead | MessageQueueAccessRights.GenericWrite);
            }
            catch (MessageQueueException e)
            {
                if (e.MessageQueueErrorCode != MessageQueueErrorCode.QueueExists)
                {
                    LogInitializationFailedError(e);
                    return false;
                }
                logger.Log(LogLevel.Trace, "Queue [{0}] already exists.", QueuePath);
            }
            catch (Exception e)
            {
                LogInitializationFailedError(e);
                return false;
            }

            messageQueue = new MessageQueue(QueuePath);
            // Send and TryReceive both rely on the body being a string.
            messageQueue.Formatter = new XmlMessageFormatter(new Type[] { typeof(string) });
            logger.Log(LogLevel.Trace, "Metrics queue initialized.");
            return true;
        }

        private static void LogInitializationFailedError(Exception exception)
        {
            logger.Log(LogLevel.Error, "Initializing metrics queue failed with {0}. Metrics recording will be disabled.", exception.Message);
        }
    }
}
