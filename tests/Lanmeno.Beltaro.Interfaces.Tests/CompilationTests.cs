/*
 * Tests two runtime contracts. The first is ProcessOutcome's success and failure forms, as read
 * through DidSucceed. The second is IServiceContext's LogEvent, which must pass on what Log raises
 * and stop once its handler is removed.
 */
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Xunit;

namespace Lanmeno.Beltaro.Interfaces.Tests;

public class CompilationTests
{
    [Fact]
    public void Process_outcome_reports_success_or_the_failed_function()
    {
        // On success DidSucceed returns true, puts the value in the first out and null in the
        // failure out.
        Assert.True(ProcessOutcome.Success(42).DidSucceed(out var result, out var none));
        Assert.Equal(42, result);
        Assert.Null(none);

        var error = new InvalidOperationException("boom");
        // On failure the value out is discarded. The failure must carry the function name and the
        // very exception that was passed in.
        Assert.False(ProcessOutcome.Failure("Project.Function", error).DidSucceed(out _, out var failure));
        Assert.Equal("Project.Function", failure.FunctionName);
        Assert.Same(error, failure.Error);
    }

    // Implements only ServiceLogOccurred; LogEvent comes from the interface's default bridge.
    private sealed class ServiceContext : IServiceContext
    {
        public Plugin.Runtime.IServiceContext PluginContext => null;
        public IProcessContextFactory ProcessContextFactory => null;
        public event EventHandler<ServiceLogOccurredEventArgs> ServiceLogOccurred;
        public event EventHandler<ComponentLogMessageEventArgs> ServiceLogMessage;
        public void Log(ServiceLogType logType, string id, params object[] data) =>
            ServiceLogOccurred?.Invoke(this, new ServiceLogOccurredEventArgs(logType, id, data));
    }

    [Fact]
    public void Log_event_subscribers_receive_service_logs_until_they_unsubscribe()
    {
        // Declared as the interface type, because LogEvent is not implemented by the class and is
        // only reachable through IServiceContext.
        IServiceContext context = new ServiceContext();
        var received = new List<(string Id, object[] Data)>();
        ServiceLogEvent handler = (_, id, data) => received.Add((id, data));

        context.LogEvent += handler;
        // After the handler is removed, the "later" call must reach no one, so exactly one entry
        // is recorded.
        context.Log(default, "step", "input");
        context.LogEvent -= handler;
        context.Log(default, "later");

        var entry = Assert.Single(received);
        Assert.Equal("step", entry.Id);
        // The params argument arrives as the one-element array ["input"].
        Assert.Equal(["input"], entry.Data);
    }
}
