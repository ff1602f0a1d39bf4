namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Xunit;

    public class BackgroundTests
    {
        private static T[] Take<T>(BlockingCollection<T> items, Int32 count)
            => Enumerable.Range(0, count).Select(_ => items.TryTake(out var item, 5000) ? item : default).ToArray();

        [Fact]
        public void BackgroundQueuesRunItemsInOrderAndSkipFailures()
        {
            var done = new BlockingCollection<Int32>();
            // Item 2 throws; the queue must still go on to 3, so only 1 and 3 arrive.
            var queue = new BackgroundQueue<Int32>(i => done.Add(i == 2 ? throw new InvalidOperationException() : i), "test");
            queue.Start();
            queue.Enqueue(1);
            queue.Enqueue(2);
            queue.Enqueue(3);
            Assert.Equal(new[] { 1, 3 }, Take(done, 2));
            queue.Stop();

            var doneEx = new BlockingCollection<String>();
            var queueEx = new BackgroundQueueEx<String>(doneEx.Add, "test");
            // Items queued before Start wait and run once it starts.
            queueEx.Enqueue("b");
            queueEx.Enqueue("x");
            queueEx.AddToHead("a");
            // The queue is b, x; AddToHead puts a first; RemoveAndEnqueue drops b and adds c at
            // the end, giving a, x, c.
            queueEx.RemoveAndEnqueue("c", s => s == "b");
            queueEx.Start();
            Assert.Equal(new[] { "a", "x", "c" }, Take(doneEx, 3));
            queueEx.Stop();
        }

        [Fact]
        public void BackgroundTaskAndDictionaryRunOnSignal()
        {
            var runs = new BlockingCollection<Int32>();
            using (var task = new BackgroundTask(() => runs.Add(1), "test"))
            {
                task.Start();
                Assert.True(task.IsRunning);
                task.Signal();
                Assert.True(runs.TryTake(out _, 5000));
                // Two delayed signals within the delay give a single run; none follows in the next
                // 300 ms.
                task.SignalDelayed(50);
                task.SignalDelayed(50);
                Assert.True(runs.TryTake(out _, 5000));
                Assert.False(runs.TryTake(out _, 300));
                task.Stop();
                Assert.False(task.IsRunning);
            }

            var removed = new BlockingCollection<String>();
            // Set to null first so the lambda can refer to the dictionary it is passed to.
            BackgroundDictionary<Int32, String> dictionary = null;
            dictionary = new BackgroundDictionary<Int32, String>(() => removed.Add(dictionary.TryRemove(7, out var value) ? value : null), "test");
            dictionary.Start();
            Assert.True(dictionary.TryAdd(7, "seven"));
            Assert.Equal("seven", Take(removed, 1).Single());
            Assert.True(dictionary.TryAdd(8, "eight"));
            // A key already present is refused, as in ConcurrentDictionary.
            Assert.False(dictionary.TryAdd(8, "again"));
            dictionary.Stop();
        }

        [Fact]
        public void BackgroundTaskLoopStoppedInsideALongActionEndsAfterARestart()
        {
            var runs = new BlockingCollection<Int32>();
            using (var release = new ManualResetEventSlim())
            using (var task = new BackgroundTask(() => { runs.Add(1); release.Wait(); }, "test"))
            {
                task.Start();
                task.Signal();
                Assert.True(runs.TryTake(out _, 5000));
                // Stop and Start again while the first run is still blocked; after release and a
                // final Stop, a signal must not run the action.
                task.Stop();
                task.Start();
                release.Set();
                task.Stop();
                task.Signal();
                Assert.False(runs.TryTake(out _, 300));
            }
        }

        [Fact]
        public void EverySecondTickCarriesRemaindersAndRoundsUpAfterAPause()
        {
            // Three raw ticks make one: 5 gives 1 and carries 2; then 2 + 2 = 4 gives 1 and
            // carries 1.
            var tick = new EverySecondTick(3);
            var ticks = 5;
            Assert.True(tick.UpdateTicks(ref ticks));
            Assert.Equal(1, ticks);
            ticks = 2;
            Assert.True(tick.UpdateTicks(ref ticks));
            Assert.Equal(1, ticks);

            // After a 600 ms pause a single -1 still gives -1 instead of being swallowed by the
            // remainder.
            Thread.Sleep(600);
            ticks = -1;
            Assert.True(tick.UpdateTicks(ref ticks));
            Assert.Equal(-1, ticks);
        }

        [Fact]
        public void LockWithTimeoutAndRunSingleDoNotWaitForABusyLock()
        {
            var lockWithTimeout = new LockWithTimeout();
            var runSingle = new RunSingle();
            using (var inside = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                // Holds both the lock and RunSingle until release is set, so the checks below find
                // them busy.
                var holder = Task.Run(() => lockWithTimeout.TryExecute(1000, () => runSingle.Execute(() => { inside.Set(); release.Wait(); })));
                Assert.True(inside.Wait(5000));

                var ran = false;
                // A busy lock is given up after 50 ms: false, and the action never runs.
                Assert.False(lockWithTimeout.TryExecute(50, () => ran = true));
                // RunSingle returns at once without running while another action is inside.
                runSingle.Execute(() => ran = true);
                Assert.False(ran);

                release.Set();
                Assert.True(holder.Result);
            }
            // An action that throws still counts as run: true comes back and the exception does
            // not reach the caller.
            Assert.True(lockWithTimeout.TryExecute(50, () => throw new InvalidOperationException()));
            var after = false;
            // Once free, RunSingle runs the action on the caller's thread before returning.
            runSingle.Execute(() => after = true, 0);
            Assert.True(after);
        }

        [Fact]
        public void TimeElapsedMeasuresStepsFromTheLastOne()
        {
            var timeElapsed = new TimeElapsed();
            Thread.Sleep(30);
            timeElapsed.AddStep("first");
            // A step measures from construction, so at least the 30 ms slept.
            Assert.InRange(timeElapsed.TotalMilliseconds, 30, 5000);
            timeElapsed.Start();
            // Start resets the base, so the total falls back under the 30 ms of the sleep.
            Assert.InRange(timeElapsed.TotalMilliseconds, 0, 29);
            timeElapsed.TraceSteps();
        }
    }
}
