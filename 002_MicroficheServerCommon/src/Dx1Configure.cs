/*
 * Loads the current dealership settings by deserializing JSON from CurrentDealership.txt in the
 * machine-level TEMP directory. If reading or parsing fails, it logs the exception message and
 * returns a new default Dx1ApiConfigure instead of throwing.
 */
using System;
using System.IO;
using Newtonsoft.Json;


namespace MicroficheServerCommon
{
    public static class Dx1Configure
    {
        static string GetFileName()
        {
            // If the machine-level TEMP variable is unset, concatenating null leaves only the
            // relative name "\CurrentDealership.txt".
            return Environment.GetEnvironmentVariable("TEMP", EnvironmentVariableTarget.Machine) + @"\CurrentDealership.txt";
        }
        public static Dx1ApiConfigure GetCurrentDealership()
        {
            try
            {
                Dx1ApiConfigure dlr = JsonConvert.DeserializeObject<Dx1ApiConfigure>(File.ReadAllText(GetFileName()));
                return dlr;

            }
            catch (Exception ex)
            {
                Logs.Write("GetCurrentDealership Error: " + ex.Message);
                return new Dx1ApiConfigure();
            }
        }
    }
}
