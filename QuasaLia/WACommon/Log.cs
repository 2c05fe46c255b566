/*
 * Records failures as text: an exception becomes its ToString() text, with type, message and stack
 * trace, and is appended to the site's error log with the local time.
 */
using System;
using System.IO;
using System.Web;

namespace QuasaLia.WACommon.Log
{
    public static class Logger
    {
        public static void WriteErrorLog(Exception ex)
        {
            WriteErrorLog(ex.ToString());
        }

        // Appends the message with the time to the site's App_Data/error.log.
        public static void WriteErrorLog(string message)
        {
            File.AppendAllText(Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "error.log"),
                DateTime.Now + " " + message + Environment.NewLine);
        }
    }
}
