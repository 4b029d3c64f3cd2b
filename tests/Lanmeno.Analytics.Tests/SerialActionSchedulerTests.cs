using Lanmeno.Analytics;
using Xunit;

namespace Lanmeno.Analytics.Tests
{
    public class SerialActionSchedulerTests
    {
        // The designer's analytics rest on this: an unset queued before a set runs first, and an
        // action that throws (a dropped event) does not stop the ones behind it.
        [Fact]
        public void RunsActionsInQueueOrderPastOneThatThrows()
        {
            var scheduler = new SerialActionScheduler();
            var ran = new List<int>();
            using var done = new ManualResetEventSlim();

            for (var i = 0; i < 50; i++)
            {
                var number = i;
                scheduler.Add(() => ran.Add(number));
                if (i == 10)
                    scheduler.Add(() => throw new InvalidOperationException());
            }
            scheduler.Add(done.Set);

            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(Enumerable.Range(0, 50), ran);
        }
    }
}
