// Stand-in for Mixpanel.MixpanelConfig and Mixpanel.MixpanelIpAddressHandling (mixpanel-csharp), the
// process-wide settings 009 sets once. They are kept but nothing reads them, since nothing is sent.

using System;

namespace Mixpanel
{
    public class MixpanelConfig
    {
        public static MixpanelConfig Global { get; } = new MixpanelConfig();

        public Func<object, string> SerializeJsonFn { get; set; }

        public MixpanelIpAddressHandling IpAddressHandling { get; set; }
    }

    public enum MixpanelIpAddressHandling
    {
        UseRequestIp
    }
}
