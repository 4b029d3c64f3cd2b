/*
 * Checks the runtime SDK contexts made by a ContextManager. It covers how plugin service contexts
 * read parameters, how process contexts format and forward function logs, and how process logs
 * reach LogEvent handlers. It also checks that child process contexts keep the parent's execution
 * id, and that a service context forwards both its own logs and its plugin's messages.
 */
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Runtime.Sdk;
using Xunit;

namespace Lanmeno.Beltaro.RuntimeSdk.Tests
{
    public class ContextTests
    {
        [Fact]
        public void AServiceReadsItsParametersFromThePluginServiceContext()
        {
            var pluginContext = new ContextManager().GetPluginServiceContextFactory()
                .Create("service-1", new Dictionary<string, object> { ["Interval"] = 5 });

            // The typed read converts the stored value and returns it through the out parameter.
            Assert.True(pluginContext.TryGetParameterValue("Interval", out int interval));
            Assert.Equal(5, interval);
            // A missing name returns false and leaves the out value at its default, null for
            // string.
            Assert.False(pluginContext.TryGetParameterValue("Missing", out string missing));
            Assert.Null(missing);
        }

        [Fact]
        public void AFunctionLogsThroughItsProcessContextWithDisplayValues()
        {
            // Passing null creates a process context without a parent.
            var processContext = new ContextManager().GetProcessContextFactory().Create(null);
            var messages = new List<ComponentLogMessageEventArgs>();
            processContext.FunctionLogMessage += (_, e) => messages.Add(e);

            // A function context is obtained from the process context by the function's id.
            var functionContext = processContext.GetFunctionContext("function-1");
            // Arguments are formatted as display values: the number stays bare and the string gets
            // quotes.
            functionContext.Log("Read {0} from {1}", 3, "orders");

            // The context for an id is created once and returned again on later calls.
            Assert.Same(functionContext, processContext.GetFunctionContext("function-1"));
            var message = Assert.Single(messages);
            Assert.Equal("function-1", message.ComponentId);
            Assert.Equal("Read 3 from \"orders\"", message.Message);
        }

        [Fact]
        public void AProcessLogReachesALogEventDelegateWithItsDataOrWithoutAGetter()
        {
            var processContext = new ContextManager().GetProcessContextFactory().Create(null);
            var logs = new List<(ProcessLogType, object)>();
            // The delegate form that 024 bridges to ProcessLogOccurred: a null getter means no data.
            processContext.LogEvent += (logType, id, fullName, getData) => logs.Add((logType, getData == null ? "none" : getData()));

            // Logged without a getter, so the handler receives null and records "none".
            processContext.Log(ProcessLogType.ProcessStart, "p", "Shop:Order");
            processContext.Log(ProcessLogType.ProcessReturning, "p", "Shop:Order", () => 3);

            Assert.Equal([(ProcessLogType.ProcessStart, "none"), (ProcessLogType.ProcessReturning, (object)3)], logs);
        }

        [Fact]
        public void AChildProcessContextKeepsItsParentsExecutionId()
        {
            var contextManager = new ContextManager();
            var created = new List<ContextManager.ProcessContextCreatedEventArgs>();
            contextManager.ProcessContextCreated += (_, e) => created.Add(e);
            var factory = contextManager.GetProcessContextFactory();

            var parent = factory.Create(null);
            // The child is created from the parent and must share the parent's execution id.
            var child = factory.Create(parent);

            Assert.Same(parent, child.Parent);
            // Each Create raises ProcessContextCreated, once for the parent and once for the
            // child.
            Assert.Equal(2, created.Count);
            Assert.Equal(created[0].ExecutionId, created[1].ExecutionId);
        }

        [Fact]
        public void AServiceContextForwardsServiceAndPluginLogs()
        {
            var contextManager = new ContextManager();
            string createdServiceId = null;
            contextManager.ServiceContextCreated += (_, e) => createdServiceId = e.ServiceId;
            var pluginContext = contextManager.GetPluginServiceContextFactory().Create("service-1", new Dictionary<string, object>());
            // The service context wraps the plugin context and exposes it as PluginContext.
            var serviceContext = contextManager.GetServiceContext(pluginContext);
            var serviceLogs = new List<(ServiceLogType, string)>();
            var pluginMessages = new List<string>();
            // The hosts subscribe through the delegate form that 024 bridges to ServiceLogOccurred.
            serviceContext.LogEvent += (logType, id, data) => serviceLogs.Add((logType, id));
            serviceContext.ServiceLogMessage += (_, e) => pluginMessages.Add(e.ComponentId + ": " + e.Message);

            serviceContext.Log(ServiceLogType.EventFired, "Timer.Tick");
            // A plugin log reaches the service context's ServiceLogMessage tagged with the service
            // id.
            pluginContext.Log("Polled");

            Assert.Equal("service-1", createdServiceId);
            Assert.Equal([(ServiceLogType.EventFired, "Timer.Tick")], serviceLogs);
            Assert.Equal(["service-1: Polled"], pluginMessages);
            Assert.Same(pluginContext, serviceContext.PluginContext);
        }
    }
}
