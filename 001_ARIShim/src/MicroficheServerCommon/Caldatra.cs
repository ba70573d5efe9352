/*
 * Writes a Dx1ApiConfigure as JSON to CurrentDealership.txt in the machine-level TEMP folder,
 * deleting any existing file first. A failure in either step is swallowed, so callers get no
 * signal when nothing was saved.
 */
using Newtonsoft.Json;
using System.IO;

namespace MicroficheServerCommon
{
    public static class Caldatra
    {
        private static string GetFileName()
        {
            // If the machine TEMP variable is unset, null concatenates as empty, giving the
            // drive-rooted path \CurrentDealership.txt.
            var fileName = System.Environment.GetEnvironmentVariable("TEMP", System.EnvironmentVariableTarget.Machine) + @"\CurrentDealership.txt";
            return fileName;
        }

        public static void SetCurrentDealership(Dx1ApiConfigure configure)
        {
            var fileName = GetFileName();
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
                // We failed to write our configure data, eat & move on
            }
        }
    }

    /// <summary>
    /// Newtonsoft serializes each public property as a JSON field of the same name.
    /// </summary>
    public class Dx1ApiConfigure
    {
        public string OrganizationId { get; set; }
        public string DealerShipId { get; set; }
        public string Host { get; set; }
        public string Protocol { get; set; }
        public string FicheAuth { get; set; }
    }
}
