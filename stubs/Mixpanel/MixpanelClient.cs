// Stand-in for Mixpanel.MixpanelClient, the client of the Mixpanel analytics service, which is not
// here. Calls are accepted and dropped: no network, and every send answers false ("not sent").
// The token constructor, Track(event, distinctId, properties), PeopleSet and PeopleUnset are the
// mixpanel-csharp members 009 calls; GetCurrentClient, ToEpochTime and Track(MixpanelEntity) are the
// older client API 011 calls.

using System;
using System.Collections.Generic;

namespace Mixpanel
{
    public class MixpanelClient
    {
        private static readonly MixpanelClient current = new MixpanelClient(null);

        public MixpanelClient(string token)
        {
        }

        public static MixpanelClient GetCurrentClient() => current;

        /// <summary>
        /// Whole seconds since 1970-01-01 UTC; a local time is converted to UTC first.
        /// </summary>
        public static long ToEpochTime(DateTime time) => new DateTimeOffset(time).ToUnixTimeSeconds();

        public bool Track(string @event, object distinctId, object properties) => false;

        public bool Track(MixpanelEntity entity) => false;

        public bool PeopleSet(object distinctId, object properties) => false;

        public bool PeopleUnset(object distinctId, IEnumerable<string> propertyNames) => false;
    }
}
