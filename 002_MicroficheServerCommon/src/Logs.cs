/*
 * Appends messages, one per line, to Hlsmlog.txt in the machine-level TEMP directory, and can
 * delete that file. Write and Log swallow every exception, so a logging failure never reaches the
 * caller. ClearLog has no such guard, so an exception from File.Delete propagates.
 */
using System;
using System.IO;


namespace MicroficheServerCommon
{
    public static class Logs
    {
        private static string GetLogFileName()
        {
            return Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine) + @"\Hlsmlog.txt";
        }

        public static void ClearLog()
        {
            string fileName = GetLogFileName();
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }

        public static void Write(string logMessage)
        {
            try
            {
                string fileName = GetLogFileName();
                // File.AppendText creates the file if it is missing. The using block closes the
                // file after each message, so nothing stays open between calls.
                using (StreamWriter w = File.AppendText(fileName))
                {
                    Log(logMessage, w);
                }
            }
            catch
            {

            }

        }

        private static void Log(string logMessage, TextWriter txtWriter)
        {
            try
            {
                txtWriter.WriteLine(logMessage);
            }
            catch
            {
            }
        }


    }
}
