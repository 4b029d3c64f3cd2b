/*
 * Supplies the metrics database file name and its size limit in megabytes, read from configuration
 * key MetricsMaxDBSizeMB.
 */
using Lanmeno.Beltaro.Installation.Helpers;

namespace Lanmeno.Beltaro.Runtime.Metrics
{
	public static class Configuration
	{
		public const string MetricsDBFileName = "Metrics.db";

		public static uint MetricsMaxDBSizeMB {
			get {
				uint defaultSize = 100;
				try
				{
					return ConfigurationHelpers.GetConfigValue<uint>(defaultSize, "MetricsMaxDBSizeMB");
				}
				catch
				{
					// Any failure while reading the setting falls back to 100.
					return defaultSize;
				}
			}
		}
	}
}
