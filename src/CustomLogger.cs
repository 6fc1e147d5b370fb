/*
 * Records a log entry either by posting it to a remote endpoint or by appending it to a local text
 * file. CreateLog is the only public entry point. It drops empty calls, then takes the remote path
 * when Methods.IsAzureHosted is true, when the DEV_MODE variable equals "1", or when the caller
 * passes pIsOnline; otherwise it blocks on writeLog. writeLog builds a path under the
 * application's base directory, writes a timestamped header, the message and up to six levels of
 * exception detail, and swallows any failure so the write does not throw back to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using Wrapper;

namespace Logging
{
    public class CustomLogger
    {
        /// <summary>
        /// Body of the remote post; Exception carries the exception's full ToString text rather
        /// than the object itself.
        /// </summary>
        public class CustomLog
        {
            public DateTime Date { get; set; }
            public String Message { get; set; }
            public String Exception { get; set; }
            public int VenueId { get; set; }
            public LordaliaLogType LogType { get; set; }
        }

        /// <summary>
        /// Returns without logging when there is no exception and the message is null, empty or
        /// whitespace; an exception alone is enough to produce an entry.
        /// </summary>
        public static void CreateLog(int pVenueID, LordaliaLogType pLogType, object pMessage, Exception pException = null, Boolean pIsOnline = false)
        {
            if (pException == null && (pMessage == null || String.IsNullOrEmpty(pMessage.ToString().Trim())))
            {
                return;
            }

            if (Methods.IsAzureHosted() || AzurePortal.HostedServices.GetEnvironmentVariable(AzurePortal.HostedServices.ConnType.DEV_MODE) == "1" || pIsOnline)
            {
                String message;
                try
                {
                    // If pMessage is null, ToString throws and the catch falls back to an empty
                    // message, so an exception-only entry still goes out, without the assembly
                    // prefix. If GetEntryAssembly returns null, the same catch keeps the message
                    // but drops the prefix.
                    message = "Entry Assembly - (" + System.Reflection.Assembly.GetEntryAssembly().GetName().Name + ") " + pMessage.ToString();
                }
                catch
                {
                    message = (pMessage == null ? null : pMessage.ToString()) ?? String.Empty;
                }

                // Date is local time rather than UTC, so the stored timestamp follows the server's
                // time zone.
                CustomLog log = new CustomLog() { Message = message, Date = DateTime.Now, Exception = pException == null ? null : pException.ToString(), VenueId = pVenueID, LogType = pLogType };
                try
                {
                    // An exception thrown while starting the post is discarded, so a failed remote
                    // call does not reach the caller.
                    new CommunicationWrapper(APIs.AzureWebApp).PostAsync<Boolean>("/logs/Create", log);
                }
                catch {}
            }
            else
            {
                // Blocks until the file write completes; writeLog catches its own errors, so this
                // wait does not rethrow them.
                writeLog(pVenueID, pMessage == null ? null : pMessage.ToString(), pException, pLogType).Wait();
            }
        }

        private static async Task writeLog(int pVenueID, String pMessage, Exception pException, LordaliaLogType pLogType)
        {
            try
            {
                if (String.IsNullOrEmpty(pMessage) && pException == null) { return; }
                // A whitespace-only message ends the call unless an exception is supplied.
                if (pException == null && !String.IsNullOrEmpty(pMessage) && pMessage.Trim() == "") { return; }

                // Both API log types get the same prefix.
                if (pLogType == LordaliaLogType.Guest_API || pLogType == LordaliaLogType.Share_API)
                {
                    pMessage = "Guest API URL -- " + pMessage;
                }

                String FilePath = AppDomain.CurrentDomain.BaseDirectory + "Logs";


                // Only the first address the host name resolves to is compared; the result chooses
                // both the base folder and the file naming below.
                var xIsHomeT4 = Dns.GetHostByName(Dns.GetHostName()).AddressList[0].ToString() == "192.168.0.227";

                if (Methods.IsLordaliaPC() & xIsHomeT4)
                {
                    FilePath = AppDomain.CurrentDomain.BaseDirectory + "..\\Logs";
                }

                // Creates the Logs folder on first use, because opening the file in Append mode
                // creates the file but not a missing folder.
                if (!Directory.Exists(FilePath)){
                    Directory.CreateDirectory(FilePath);
                }
                // The enum value's name becomes part of the path. With xIsHomeT4 true, type
                // Guest_API and venue 12 give Logs\Guest_API\12.txt, one file per venue. Otherwise
                // the same call gives Logs\Guest_API- followed by the two-digit month and
                // four-digit year and .log, one file per type per month shared by all venues.
                FilePath = FilePath + "\\" + pLogType;

                if (xIsHomeT4)
                {
                    if (!Directory.Exists(FilePath)){
                        Directory.CreateDirectory(FilePath);
                    }

                    FilePath = FilePath + "\\" + pVenueID + ".txt";
                }
                else
                {
                    FilePath = FilePath + "-" + DateTime.Now.ToString("MM") + DateTime.Now.ToString("yyyy") + ".log";
                }

                // The header is the local time in the current culture's format, followed by " - "
                // and the entry assembly's version when it can be read; any failure while reading
                // the version leaves just the time.
                var LogText = DateTime.Now.ToString();
                try
                {
                    var assembly = System.Reflection.Assembly.GetEntryAssembly();
                    if (assembly != null)
                    {
                        var assemblyLocation = assembly.Location;
                        if (assemblyLocation != null)
                        {
                            var assemblyName = System.Reflection.AssemblyName.GetAssemblyName(assemblyLocation);
                            if (assemblyName != null)
                            {
                                var version = assemblyName.Version;
                                if (version != null)
                                {
                                    LogText += " - " + version;
                                }
                            }
                        }
                    }
                }
                catch {}

                // Append mode opens the file at its end or creates it, and disposing the writer
                // flushes the entry to disk.
                using (FileStream fs = new FileStream(FilePath, FileMode.Append, FileAccess.Write))
                {
                    using (StreamWriter sr = new StreamWriter(fs))
                    {
                        await sr.WriteLineAsync(LogText);

                        if (pException == null)
                        {
                            await sr.WriteLineAsync(pMessage);
                        }
                        else
                        {
                            // With an exception present, an empty message is skipped rather than
                            // written as a blank line.
                            if (!String.IsNullOrEmpty(pMessage)) await sr.WriteLineAsync(pMessage);

                            await sr.WriteLineAsync(pException.Message);
                            await sr.WriteLineAsync(pException.StackTrace);

                            // Each nested level writes that inner exception's message and stack
                            // trace. The chain is followed five levels deep, so the outer
                            // exception and at most five inner ones are written, and anything
                            // deeper is left out.
                            if (pException.InnerException != null)
                            {
                                await sr.WriteLineAsync(pException.InnerException.Message);
                                await sr.WriteLineAsync(pException.InnerException.StackTrace);

                                if (pException.InnerException.InnerException != null)
                                {
                                    await sr.WriteLineAsync(pException.InnerException.InnerException.Message);
                                    await sr.WriteLineAsync(pException.InnerException.InnerException.StackTrace);

                                    if (pException.InnerException.InnerException.InnerException != null)
                                    {
                                        await sr.WriteLineAsync(pException.InnerException.InnerException.InnerException.Message);
                                        await sr.WriteLineAsync(pException.InnerException.InnerException.InnerException.StackTrace);

                                        if (pException.InnerException.InnerException.InnerException.InnerException != null)
                                        {
                                            await sr.WriteLineAsync(pException.InnerException.InnerException.InnerException.InnerException.Message);
                                            await sr.WriteLineAsync(pException.InnerException.InnerException.InnerException.InnerException.StackTrace);

                                            if (pException.InnerException.InnerException.InnerException.InnerException.InnerException != null)
                                            {
                                                await sr.WriteLineAsync(pException.InnerException.InnerException.InnerException.InnerException.InnerException.Message);
                                                await sr.WriteLineAsync(pException.InnerException.InnerException.InnerException.InnerException.InnerException.StackTrace);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The blank line separates this entry from the next one in the same file.
                        await sr.WriteLineAsync();
                    }
                }
            }
            catch { }
        }
    }
}
