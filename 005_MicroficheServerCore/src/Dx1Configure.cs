using System;
using System.IO;
using MicroficheServerCore.Models;
using Newtonsoft.Json;

namespace MicroficheServerCore
{
    /// <summary>
    /// Dx1Configure
    /// </summary>
    public static class Dx1Configure
    {
        #region Private Attributes

        /// <summary>
        /// File Name
        /// </summary>
        private const string fileName = "CurrentDealership.txt";

        /// <summary>
        /// Environment Folder
        /// </summary>
        private const string environmentFolder = "TEMP";

        #endregion

        #region Private Method

        /// <summary>
        /// Gets the file name.
        /// </summary>
        /// <returns>File name of the Caldatra configure data file.</returns>
        private static string GetFileName()
        {
            // The folder comes from the machine-level TEMP variable, not the user or process one,
            // so every account running this reads the same file. If that variable is unset, the
            // path falls back to a bare "\CurrentDealership.txt".
            string path = System.Environment.GetEnvironmentVariable(environmentFolder, EnvironmentVariableTarget.Machine) + @"\" + fileName;
            return path;
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Gets the current Caldatra configure data.
        /// </summary>
        /// <returns>Caldatra configure data.</returns>
        public static Dx1ApiConfigure GetCurrentDealership()
        {
            // Read from disk on every call, so edits to the file take effect on the next request
            // without a restart. A missing file or bad JSON throws here to the caller.
            return JsonConvert.DeserializeObject<Dx1ApiConfigure>(File.ReadAllText(GetFileName()));
        }
        #endregion
    }
}
