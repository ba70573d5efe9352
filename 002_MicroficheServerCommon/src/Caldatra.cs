/*
 * Serializes a Dx1ApiConfigure to JSON and writes it to CurrentDealership.txt in the machine-level
 * TEMP directory, replacing any earlier file and swallowing every exception.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace MicroficheServerCommon
{
    public static class Caldatra
    {
        public static void SetCurrentDealership(Dx1ApiConfigure configure) 
        {
            var temp = GetFileName();
            // Any failure in the delete, the serialization or the write ends here without a
            // signal, so callers cannot tell whether the file was written.
            try
            {
                if (File.Exists(temp))
                {
                    File.Delete(temp);
                }
                File.WriteAllText(temp, JsonConvert.SerializeObject(configure));
            }
            catch { // ignore
                }
        }
        private static string GetFileName()
        {
            // If the machine TEMP variable is unset, null concatenates as nothing and the path
            // becomes just \CurrentDealership.txt on the current drive.
            var temp = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine) + @"\CurrentDealership.txt";
            return temp;
        }
    }

    public class Dx1ApiConfigure
    {
        public string OrganizationId { get; set; }
        public string DealerShipId { get; set; }
        public string Host { get; set; }
        public string Protocol { get; set; }
        public string FicheAuth { get; set; }

        public Dx1ApiConfigure()
        {
            // constructor needed for JSON deserialization
        }
    }
}
