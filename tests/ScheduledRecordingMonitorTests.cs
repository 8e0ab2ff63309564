/*
 * Tests the schedule monitor add-in. Each test writes a two-event recording schedule file, points
 * MEDIACENTER_SCHEDULE at it and runs Launch on a background thread. It then polls the CurrentUser
 * key that the monitor writes. The check value under CheckPlugIn decides whether the monitor
 * writes anything.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace AddIns.Tests
{
    public class ScheduledRecordingMonitorTests : IDisposable
    {
        private const string Events = @"SOFTWARE\CALREBEX\ScheduleRecordingEvent";
        private const string TvMode = "{A2EAE80C-3A64-49d4-91B8-B0E0BBE22FEC}";
        /// <summary>
        /// The expected value suffix holds the first event's start and end times, written as UTC
        /// file times after underscores. The value for event 1 in state 1 is "1" followed by this
        /// suffix.
        /// </summary>
        private static readonly string Entry = "_" + new DateTime(2026, 12, 20, 19, 0, 0, DateTimeKind.Utc).ToFileTimeUtc()
            + "_" + new DateTime(2026, 12, 20, 20, 0, 0, DateTimeKind.Utc).ToFileTimeUtc();

        private readonly string schedule = Path.GetTempFileName();
        private Thread monitor;

        /// <summary>
        /// The schedule starts with event 1 in state 1 and event 2 in state 2.
        /// </summary>
        public ScheduledRecordingMonitorTests()
        {
            TestRegistry.Reset();
            Environment.SetEnvironmentVariable("MEDIACENTER_SCHEDULE", schedule);
            WriteSchedule(1);
        }

        public void Dispose()
        {
            // The monitor thread is aborted and joined before the schedule file is deleted and the
            // next test resets the registry.
            if (monitor != null)
            {
                monitor.Abort();
                monitor.Join();
            }
            Environment.SetEnvironmentVariable("MEDIACENTER_SCHEDULE", null);
            File.Delete(schedule);
        }

        [Fact]
        public void InTvModeMirrorsEventsInStateOneAndRewritesThemWhenTheirStateChanges()
        {
            TestRegistry.Set(Registry.LocalMachine, TestRegistry.CheckPlugIn, "check", TvMode);
            StartMonitor();

            RegistryKey events = WaitForEvents(key => key.GetValue("1") != null);
            Assert.Equal("1" + Entry, events.GetValue("1"));
            // Event 2 is in state 2, so it is not mirrored.
            Assert.Null(events.GetValue("2"));

            // Changing event 1's state to 2 must rewrite its value. The wait ends once the value
            // differs from the first one.
            WriteSchedule(2);
            events = WaitForEvents(key => !("1" + Entry).Equals(key.GetValue("1")));
            Assert.Equal("2" + Entry, events.GetValue("1"));
        }

        [Fact]
        public void OutOfTvModeWritesNothingUntilTvModeStarts()
        {
            TestRegistry.Set(Registry.LocalMachine, TestRegistry.CheckPlugIn, "check", "{00000000-0000-0000-0000-000000000000}");
            StartMonitor();

            // Gives the monitor time to run while out of TV mode, and then checks that its key
            // holds no values.
            Thread.Sleep(1500);
            Assert.Empty(WaitForEvents(key => true).GetValueNames());

            TestRegistry.Set(Registry.LocalMachine, TestRegistry.CheckPlugIn, "check", TvMode);
            Assert.Equal("1" + Entry, WaitForEvents(key => key.GetValue("1") != null).GetValue("1"));
        }

        [Fact]
        public void StartReturnsWithoutASchedule()
        {
            // With the variable cleared, EventSchedule has no file to read. Launch must still end
            // within five seconds.
            Environment.SetEnvironmentVariable("MEDIACENTER_SCHEDULE", null);
            StartMonitor();

            Assert.True(monitor.Join(5000));
        }

        private void WriteSchedule(int firstState)
        {
            File.WriteAllLines(schedule, new[]
            {
                "1 " + firstState + " 2026-12-20T19:00:00Z 2026-12-20T20:00:00Z",
                "2 2 2026-12-21T21:00:00Z 2026-12-21T22:00:00Z",
            });
        }

        private void StartMonitor()
        {
            monitor = new Thread(() => new ScheduledRecordingMonitor.MyAddIn().Launch(TestRegistry.Host()));
            // Background, so a monitor that keeps running cannot keep the test process alive.
            monitor.IsBackground = true;
            monitor.Start();
        }

        /// <summary>
        /// Waits for the monitor's key; it is left open, since closing it would close the
        /// monitor's own key of that path.
        /// </summary>
        private static RegistryKey WaitForEvents(Func<RegistryKey, bool> done)
        {
            RegistryKey key = null;
            // Polls for about five seconds at most: 50 tries, 100 ms apart. The key is opened once
            // and then reused. If the condition never holds, the last state is returned for the
            // asserts to reject.
            for (int i = 0; i < 50 && (key == null || !done(key)); i++)
            {
                Thread.Sleep(100);
                key = key ?? Registry.CurrentUser.OpenSubKey(Events);
            }
            return key;
        }
    }
}
