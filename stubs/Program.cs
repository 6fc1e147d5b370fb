// Stand-in for the logging web service's log endpoint (POST /logs/Create), which is not
// available here. Usage: LogService.exe http://127.0.0.1:5080/
using System;
using System.IO;
using System.Net;
using System.Text;
using Logging;
using Newtonsoft.Json;

namespace LogService
{
    public static class Program
    {
        public static void Main(String[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/logs/Create")
                {
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        var log = JsonConvert.DeserializeObject<CustomLogger.CustomLog>(reader.ReadToEnd());
                        Console.WriteLine("{0} venue {1} {2}: {3}", log.Date, log.VenueId, log.LogType, log.Message);
                        if (log.Exception != null) Console.WriteLine(log.Exception);
                    }
                    var bytes = Encoding.UTF8.GetBytes("true");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }
    }
}
