/*
 * Tests CustomLogger.CreateLog. Offline, it appends each entry to a monthly file in the Logs
 * folder under the base directory. When pIsOnline is true or DEV_MODE is "1", it posts the entry
 * as JSON to /logs/Create instead. The constructor runs before every test; it clears the hosting
 * variables and deletes the log file so that each test starts offline with no file. The online
 * tests run CreateLog through ReceivePost, which catches the single request on a loopback listener
 * and returns its body.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Logging;
using Newtonsoft.Json.Linq;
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
            // An entry is three lines: a header whose text before " - " parses as a date, the
            // message after a "Guest API URL -- " prefix, and a blank line that closes the entry.
            Assert.Equal(3, lines.Length);
            Assert.True(DateTime.TryParse(lines[0].Split(new[] { " - " }, StringSplitOptions.None)[0], out _), lines[0]);
            Assert.Equal("Guest API URL -- hello", lines[1]);
            Assert.Equal("", lines[2]);
        }

        [Fact]
        public void ExceptionIsWrittenWithUpToFiveInnerExceptions()
        {
            Exception ex = new Exception("level 6");
            // Level 0 ends up outermost, so levels 1 to 6 are its six inner exceptions; only the
            // first five, levels 1 to 5, should be written.
            for (int i = 5; i >= 0; i--) ex = new Exception("level " + i, ex);

            CustomLogger.CreateLog(12, LordaliaLogType.Guest_API, "failed", ex);

            var text = File.ReadAllText(guestLog);
            Assert.Contains("Guest API URL -- failed", text);
            for (int i = 0; i <= 5; i++) Assert.Contains("level " + i, text);
            Assert.DoesNotContain("level 6", text);
        }

        [Fact]
        public void BlankEntriesAreDroppedButAnExceptionWithoutMessageIsWritten()
        {
            // A message that is blank or null, with no exception, writes nothing, and the file is
            // not even created.
            CustomLogger.CreateLog(12, LordaliaLogType.Guest_API, "   ");
            CustomLogger.CreateLog(12, LordaliaLogType.Guest_API, null);
            Assert.False(File.Exists(guestLog));

            // Once an exception is given, a null message still produces an entry.
            CustomLogger.CreateLog(12, LordaliaLogType.Guest_API, null, new Exception("no message"));
            Assert.Contains("no message", File.ReadAllText(guestLog));
        }

        [Fact]
        public async Task OnlineEntryIsPostedToTheWebService()
        {
            // pIsOnline sends the entry online even though DEV_MODE is unset.
            var body = await ReceivePost(() => CustomLogger.CreateLog(7, LordaliaLogType.Share_API, "hello", new Exception("boom"), pIsOnline: true));

            Assert.Equal(7, (int)body["VenueId"]);
            Assert.Equal((int)LordaliaLogType.Share_API, (int)body["LogType"]);
            // The test only checks that Message ends with the given text, since the posted message
            // may carry a prefix.
            Assert.EndsWith("hello", (String)body["Message"]);
            // The exception is posted as its ToString text, which begins with the type name and
            // the message.
            Assert.StartsWith("System.Exception: boom", (String)body["Exception"]);
        }

        [Fact]
        public async Task DevModeSendsEntriesOnlineInsteadOfToAFile()
        {
            Environment.SetEnvironmentVariable("DEV_MODE", "1");

            var body = await ReceivePost(() => CustomLogger.CreateLog(12, LordaliaLogType.Guest_API, "dev"));

            Assert.EndsWith("dev", (String)body["Message"]);
            // In dev mode the entry is not also written to the file.
            Assert.False(File.Exists(guestLog));
        }

        // Points the AzureWebApp setting at a loopback listener, runs the call and returns the JSON it posted to /logs/Create.
        private static async Task<JObject> ReceivePost(Action call)
        {
            // Port 0 lets the system choose a free port. The TcpListener is then stopped so that
            // the HttpListener can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var prefix = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            Environment.SetEnvironmentVariable("AzureWebApp", prefix);
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            try
            {
                // CreateLog returns without waiting for the upload. The listener was started
                // first, so it holds the incoming request until GetContextAsync takes it.
                call();
                var received = listener.GetContextAsync();
                // If no request arrives within ten seconds, the test fails instead of hanging.
                Assert.Same(received, await Task.WhenAny(received, Task.Delay(10000)));
                var context = received.Result;
                Assert.Equal("POST", context.Request.HttpMethod);
                Assert.Equal("/logs/Create", context.Request.Url.AbsolutePath);
                String json;
                using (var reader = new StreamReader(context.Request.InputStream)) json = reader.ReadToEnd();
                // Closing the response sends the default 200 status with an empty body.
                context.Response.Close();
                return JObject.Parse(json);
            }
            finally
            {
                // The finally block stops the listener and frees the port, even when an assertion
                // fails.
                listener.Stop();
            }
        }
    }
}
