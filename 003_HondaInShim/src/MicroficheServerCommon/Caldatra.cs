/*
 * Saves a Dx1ApiConfigure as JSON to CurrentDealership.txt in the machine-level TEMP directory,
 * deleting any earlier copy first; SetCurrentDealership reports no failure to its caller.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace MicroficheServerCommon
{
    public static class Caldatra
    {
        private static string GetFileName()
        {
            // TEMP is read from machine scope, not from the process; if it is unset, the path
            // becomes just "\CurrentDealership.txt".
            string s = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine) + "\\CurrentDealership.txt";
            return s;
        }

        public static void SetCurrentDealership(Dx1ApiConfigure configure)
        {
            string s = GetFileName();
            try
            {
                if (File.Exists(s))
                {
                    File.Delete(s);
                }
                File.WriteAllText(s, JsonConvert.SerializeObject(configure));
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Its five string properties become the fields of the serialized JSON object.
    /// </summary>
    public class Dx1ApiConfigure
    {
        public string OrganizationId { set; get; }
        public string DealerShipId { set; get; }
        public string Host { set; get; }
        public string Protocol { set; get; }
        public string FicheAuth { set; get; }
    }
}
