// Stand-in for the older Mixpanel client API's entities that 011 builds and hands to
// MixpanelClient.Track: MixpanelEntity, TrackingEvent with its TrackingEventProperties, and
// ProfileUpdate with ProfileUpdateOperation. They only hold what 011 puts in; nothing is sent.
// The token, distinct id and time are entries of All under the Mixpanel event keys, so a property
// added under one of those names is a duplicate.

using System.Collections.Generic;

namespace Mixpanel
{
    public abstract class MixpanelEntity
    {
    }

    public class TrackingEvent : MixpanelEntity
    {
        public TrackingEvent(string eventName)
        {
        }

        public TrackingEventProperties Properties { get; set; }
    }

    public class TrackingEventProperties
    {
        public TrackingEventProperties(string token)
        {
            All.Add("token", token);
        }

        public IDictionary<string, object> All { get; } = new Dictionary<string, object>();

        public string DistinctId
        {
            get => (string)All["distinct_id"];
            set => All["distinct_id"] = value;
        }

        public long Time
        {
            get => (long)All["time"];
            set => All["time"] = value;
        }
    }

    public class ProfileUpdate : MixpanelEntity
    {
        public ProfileUpdate(string token, string distinctId, ProfileUpdateOperation operation)
        {
        }

        public IDictionary<string, object> OperationValues { get; } = new Dictionary<string, object>();
    }

    public enum ProfileUpdateOperation
    {
        SetOperation
    }
}
