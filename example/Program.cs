using System;
using System.Threading;
using AzurePortal;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;
using Logging;

namespace Example
{
    // Logs one entry: Example.exe <venueId> <logType> <message> [online]
    public static class Program
    {
        public static void Main(String[] args)
        {
            Boolean online = args.Length > 3 && args[3] == "online";
            CustomLogger.CreateLog(Int32.Parse(args[0]), (LordaliaLogType)Enum.Parse(typeof(LordaliaLogType), args[1]), args[2], null, online);

            // CreateLog does not wait for the upload, so give it time before the process exits.
            if (online || Methods.IsAzureHosted() || HostedServices.GetEnvironmentVariable(HostedServices.ConnType.DEV_MODE) == "1")
            {
                Thread.Sleep(3000);
            }
        }
    }
}
