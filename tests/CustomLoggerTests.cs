using System;
using System.IO;
using Infrastructure.Common.Enums;
using Logging;
using Xunit;

namespace Logging.Tests
{
    // One class, so these tests, which share environment variables and log files, never run at the same time.
    public class CustomLoggerTests
    {
        // Built as CustomLogger builds it: the test host's base directory may lack a trailing separator.
        private static readonly String guestLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "Logs", "Guest_API-" + DateTime.Now.ToString("MMyyyy") + ".log");

        public CustomLoggerTests()
        {
            Environment.SetEnvironmentVariable("DEV_MODE", null);
            Environment.SetEnvironmentVariable("WEBSITE_SITE_NAME", null);
            File.Delete(guestLog);
        }

        [Fact]
        public void OfflineEntryIsAppendedToTheMonthlyLogFile()
        {
            CustomLogger.CreateLog(12, LordaliaLogType.Guest_API, "hello");

            var lines = File.ReadAllLines(guestLog);
            Assert.Equal(3, lines.Length);
            Assert.True(DateTime.TryParse(lines[0].Split(new[] { " - " }, StringSplitOptions.None)[0], out _), lines[0]);
            Assert.Equal("Guest API URL -- hello", lines[1]);
            Assert.Equal("", lines[2]);
        }

        [Fact]
        public void ExceptionIsWrittenWithUpToFiveInnerExceptions()
        {
            Exception ex = new Exception("level 6");
            for (int i = 5; i >= 0; i--) ex = new Exception("level " + i, ex);

            CustomLogger.CreateLog(12, LordaliaLogType.Guest_API, "failed", ex);

            var text = File.ReadAllText(guestLog);
            Assert.Contains("Guest API URL -- failed", text);
            for (int i = 0; i <= 5; i++) Assert.Contains("level " + i, text);
            Assert.DoesNotContain("level 6", text);
        }

        [Fact]
        public void BlankEntriesAreDropped()
        {
            CustomLogger.CreateLog(12, LordaliaLogType.Guest_API, "   ");
            CustomLogger.CreateLog(12, LordaliaLogType.Guest_API, " ", new Exception("dropped"));

            Assert.False(File.Exists(guestLog));
        }
    }
}
