using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using App.Logging;
using Xunit;

namespace PatchR.Tests
{
    public class LoggingTests
    {
        // Logger keeps its listeners in static fields and adds one file listener per process:
        // take the file listener back so that a later test can log to its own file.
        private static void RemoveFileListener()
        {
            Logger.Enabled = false;
            typeof(Logger).GetField("_fileTraceEnabled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            List<TraceListener> listeners = (List<TraceListener>)typeof(Logger).GetField("_listeners", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            listeners.RemoveAll(l => l is Messages2.FileTraceListener);
        }

        // PatchR.Execute: Logger.Initialize(tracefilter, tracename, logfile), log, then Logger.Enabled = false at the end.
        [Fact]
        public void Initialize_AsPatchRCallsIt_WritesFilteredLinesToTheLogFileUpToTheLastOne()
        {
            string file = Path.Combine(Path.GetTempPath(), "patchr-log-" + Guid.NewGuid().ToString("N") + ".log");
            try
            {
                Logger.Enabled = false;
                Logger.Initialize("EWI", "PatchR", file);
                Logger.LogInfoAlt("first info line");
                Logger.LogDebug("debug line left out by the filter");
                Logger.LogErrorMessage("last error line");
                Logger.Enabled = false;

                string text = File.ReadAllText(file);
                Assert.Contains("first info line", text);
                Assert.Contains("last error line", text);
                Assert.DoesNotContain("debug line left out by the filter", text);
            }
            finally
            {
                RemoveFileListener();
                File.Delete(file);
            }
        }

        // The letters of the trace filter switch: levels, '-'/'+' toggles, the "all" prefix, the "off" words and '!'.
        [Fact]
        public void FilterRules_SelectLevelsAndSwitchLoggingOnAndOff()
        {
            try
            {
                Logger.Enabled = false;
                Logger.ApplyFilters("EW-W+D");
                Assert.True(Logger.IsTypeEnabled(Logger.LogLevel.Error));
                Assert.False(Logger.IsTypeEnabled(Logger.LogLevel.Warn));
                Assert.True(Logger.IsTypeEnabled(Logger.LogLevel.Debug));
                Assert.False(Logger.IsTypeEnabled(Logger.LogLevel.Info));

                Logger.ApplyFilters("all");
                foreach (Logger.LogLevel level in Enum.GetValues(typeof(Logger.LogLevel)))
                    Assert.True(Logger.IsTypeEnabled(level));
                Assert.False(Logger.Enabled);

                Logger.ApplyFilters("E!");
                Assert.True(Logger.Enabled);

                Logger.ApplyFilters("off");
                Assert.False(Logger.Enabled);
            }
            finally
            {
                Logger.Enabled = false;
            }
        }

        // StartProcess hands on each output line before the process counts as done; WaitUntilDone gives up after its time
        [Fact]
        public void A_started_process_hands_on_all_its_output_and_the_wait_for_it_ends_at_its_time()
        {
            ProcessRunner runner = new ProcessRunner();
            int lines = 0;
            runner.SetOutputHandler((ProcessRunner.OutputLineHandler)delegate (bool data, string line) { if (data) lines++; });

            for (int run = 1; run <= 3; run++)
            {
                Assert.True(runner.StartProcess("/bin/sh", "-c \"seq 1 100000\"", Path.GetTempPath(), true));
                Assert.True(runner.WaitUntilDone(20000));
                Assert.Equal(run * 100000, lines);
            }

            Stopwatch watch = Stopwatch.StartNew();
            Assert.True(runner.StartProcess("/bin/sh", "-c \"sleep 5\"", Path.GetTempPath(), true));
            Assert.False(runner.WaitUntilDone(300));
            Assert.True(watch.ElapsedMilliseconds < 3000);
        }
    }
}
