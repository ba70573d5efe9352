/*
 * Saves the current dealership settings as JSON to a fixed file in the machine-wide TEMP folder,
 * replacing any earlier copy; Dx1ApiConfigure carries the five string values that get serialized.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace MicroficheServerCommon
{
public static class Caldatra
    {
        private static string GetFileName()
        {
            // Reads the machine-level TEMP variable rather than the current process's, so
            // processes running as different users resolve the same file path.
            var inspectionFileName = Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine) + @"\CurrentDealership.txt";
            return inspectionFileName;
        }
        public static void SetCurrentDealership(Dx1ApiConfigure configure)
        {
            var fileName = GetFileName();
            // Any exception from the delete or the write is swallowed, so a caller gets no signal
            // when the file was not saved.
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                File.WriteAllText(fileName, JsonConvert.SerializeObject(configure));
            }
            catch
            {
                // Probably nobody cares if this file doesn't save
            }
        }

    }
    public class Dx1ApiConfigure
    {
        public string OrganizationId { get; set; }
        public string DealerShipId { get; set; }
        public string Host { get; set; }
        public string Protocol { get; set; }
        public string FicheAuth { get; set; }
    }
}
