/*
 * Checks two runtime helpers: the context logger must accept null data without throwing, and
 * parameter conversion must read numbers the same way whatever the current culture is.
 */
using System.Globalization;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Runtime.Api;
using Lanmeno.Beltaro.Runtime.API;
using Xunit;

namespace Lanmeno.Beltaro.Runtime.Tests
{
    public class RuntimeApiTests
    {
        [Fact]
        public void AServiceLogWithANullDataItemIsLogged()
        {
            var logger = new ContextLogger("solutionlog", LogLevel.Trace,
                new Dictionary<string, string> { ["s"] = "Service" }, new Dictionary<string, string> { ["e"] = "Event" });

            // An event raised without data, and a service error logged with a missing detail.
            logger.ServiceLog(ServiceLogType.EventFired, "e", (object)null);
            // The test passes only if neither call throws.
            logger.ServiceLog(ServiceLogType.ServiceException, "s", "failed", null);
        }

        [Fact]
        public void AnInvariantNumberIsReadTheSameUnderACommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Under de-DE the comma is the decimal separator, so reading "1.5" as 1.5m shows
                // that conversion uses the invariant culture.
                Assert.Equal(1.5m, ParameterConversionHelper.ConvertToType("1.5", "Amount", typeof(decimal).AssemblyQualifiedName));
            }
            finally
            {
                // CurrentCulture is set for the current thread, so it is restored before other
                // tests can run on that thread.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
