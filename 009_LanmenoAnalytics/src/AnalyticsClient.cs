/*
 * Sends analytics events and profile updates to Mixpanel under one installation ID. Every call is
 * wrapped in an action and queued on a SerialActionScheduler, so network work runs off the
 * caller's thread, one action at a time, in the order queued. The static constructor sets
 * process-wide Mixpanel options before the first instance exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Lanmeno.Analytics
{
    public sealed class AnalyticsClient
    {
        private readonly string installationId;
        private readonly Mixpanel.MixpanelClient client;
        private readonly SerialActionScheduler scheduler;

        public AnalyticsClient(string token, string installationId)
        {
            this.installationId = installationId;

            client = new Mixpanel.MixpanelClient(token);
            scheduler = new SerialActionScheduler();
        }

        static AnalyticsClient()
        {
            // These settings are global, so they apply to every Mixpanel client in the process,
            // not just this one.
            Mixpanel.MixpanelConfig.Global.SerializeJsonFn = (value) => JsonSerializer.Serialize(value);
            Mixpanel.MixpanelConfig.Global.IpAddressHandling = Mixpanel.MixpanelIpAddressHandling.UseRequestIp;
        }
        
        public void Track(string eventName, params (string, object)[] properties)
        {
            this.TrackEvent(eventName, properties);
        }

        public void SetProfileProperties(params (string, object)[] profileProperties)
        {
            // ToDictionary runs inside the queued action, so duplicate keys throw on the scheduler
            // thread and that update is dropped silently.
            Enqueue(() => client.PeopleSet(installationId, profileProperties.ToDictionary(p => p.Item1, p => p.Item2))); 
        }

        public void SetProfilePropertyLists<T>(params (string, IEnumerable<T>)[] properties)
        {
            // The unset is queued before the set, and the serial scheduler keeps that order. A
            // property given an empty list therefore ends up removed. For example, ("tags", [])
            // and ("langs", ["en"]) unset both, then set only langs.
            Enqueue(() => client.PeopleUnset(installationId, properties.Select(p => p.Item1)));

            Enqueue(() =>
                client.PeopleSet(installationId, properties.Where(p => p.Item2.Any()).ToDictionary(p => p.Item1, p => p.Item2)));
        }


        private void TrackEvent(string eventName, (string, object)[] properties) => 
            Enqueue(() => client.Track(eventName, installationId, properties.Append(("time", DateTimeOffset.Now.ToUnixTimeSeconds())).ToDictionary(p => p.Item1, p => p.Item2)));

        private void Enqueue(Action action) => scheduler.Add(action);      
    }
}
