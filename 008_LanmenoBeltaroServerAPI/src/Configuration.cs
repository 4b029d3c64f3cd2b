using System.Configuration;
using System.IO;
using System.Linq;
using Lanmeno.Beltaro.Common.SDK.Helpers;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.Beltaro.Server.API
{
    /// <summary>
    /// Static Configuration class.
    /// </summary>
    public static class Configuration
    {
        /// <summary>
        /// The server's application context, whose data folder is the default ServerDataPath; set
        /// by the server when it is created.
        /// </summary>
        internal static IApplicationContext Context { get; set; }

        /// <summary>
        /// The number of seconds between pings to solution hosts.
        /// Set the SolutionHostPingSeconds appSetting to set a different value.
        /// Default: 60
        /// </summary>
        public static int SolutionHostPingSeconds
        {
            // Nothing is cached here; every read of the property calls GetConfigValue again, with
            // 60 used when the setting is absent.
            get { return ConfigurationHelpers.GetConfigValue(60, "SolutionHostPingSeconds"); }
        }

        /// <summary>
        /// Gets the path where solutions exported from the server are located.
        /// Set the SolutionsPath appSetting to set a different value.
        /// Default: [ServerDataPath]\Solutions
        /// </summary>
        public static string SolutionsPath
        {
            // The global:: prefix is needed because this class is itself named Configuration, so
            // an unqualified Configuration would resolve to this class and not to the SDK one. The
            // default path is rebuilt on every read, so it follows ServerDataPath.
            get { return ConfigurationHelpers.GetConfigValue(Path.Combine(new global::Lanmeno.Beltaro.Common.Sdk.Configuration(Context).ServerDataPath, "Solutions"), "SolutionsPath"); }
        }

        /// <summary>
        /// Gets the path where the metrics database is located.
        /// Set the MetricsDBPath appSetting to set a different value.
        /// Default: [ServerDataPath]\Metrics
        /// </summary>
        public static string MetricsDBPath
        {
            // Same global:: qualification as SolutionsPath. For example, a ServerDataPath of
            // D:\BeltaroData gives D:\BeltaroData\Metrics.
            get { return ConfigurationHelpers.GetConfigValue(Path.Combine(new global::Lanmeno.Beltaro.Common.Sdk.Configuration(Context).ServerDataPath, "Metrics"), "MetricsDBPath"); }
        }

        /// <summary>
        /// The number of seconds that a message has to be sent.
        /// Set the WCFSendTimeoutSeconds appSetting to set a different value.
        /// Default: 60
        /// </summary>
        public static int WCFSendTimeoutSeconds
        {
            get { return ConfigurationHelpers.GetConfigValue(60, "WCFSendTimeoutSeconds"); }
        }

        /// <summary>
        /// The maximum amount of time within the overall message must have been received.
        /// Set the WCFReceiveTimeoutSeconds appSetting to set a different value.
        /// Default: 600
        /// </summary>
        public static int WCFReceiveTimeoutSeconds
        {
            // 600 seconds is ten minutes, ten times the default send timeout.
            get { return ConfigurationHelpers.GetConfigValue(600, "WCFReceiveTimeoutSeconds"); }
        }


        /// <summary>
        /// The maximum size in bytes of a message that can be received from a client or server.
        /// Set the WCFMaxReceivedMessageSizeBytes appSetting to set a different value.
        /// Default: 10485760 (10 MiB)
        /// </summary>
        public static long WCFMaxReceivedMessageSizeBytes
        {
            // The L suffix makes the default a long, matching the property type. 10485760 is 10 ×
            // 1024 × 1024.
            get { return ConfigurationHelpers.GetConfigValue(10485760L, "WCFMaxReceivedMessageSizeBytes"); }
        }

        /// <summary>
        /// The maximum size of strings inside the message.
        /// Set the WCFMaxStringContentLengthCharacters appSetting to set a different value.
        /// Default: 1000000
        /// </summary>
        public static int WCFMaxStringContentLengthCharacters
        {
            // This limit counts characters, not bytes, so it is not directly comparable with
            // WCFMaxReceivedMessageSizeBytes.
            get { return ConfigurationHelpers.GetConfigValue(1000000, "WCFMaxStringContentLengthCharacters"); }
        }

        /// <summary>
        /// The maximum size of a fault that can be returned from a server endpoint.
        /// Set the WCFMaxFaultSizeBytes appSetting to set a different value.
        /// Default: 65536 (64 KiB)
        /// </summary>
        public static int WCFMaxFaultSizeBytes
        {
            // 65536 is 64 × 1024.
            get { return ConfigurationHelpers.GetConfigValue(65536, "WCFMaxFaultSizeBytes"); }
        }
        
        /// <summary>
        /// The maximum number of seconds between start-up of services allowed.
        /// Set the SolutionStartupTimeIntervalSeconds appSetting to set a different value.
        /// Default: 60
        /// </summary>
        public static int SolutionStartupTimeIntervalSeconds
        {
            get { return ConfigurationHelpers.GetConfigValue(60, "SolutionStartupTimeIntervalSeconds"); }
        }
    }
}
