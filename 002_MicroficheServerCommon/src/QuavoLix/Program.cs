using MicroficheServerCommon;
using System;
using System.Windows.Forms;

namespace QuavoLix
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Exactly two arguments are required; any other count shows the usage box and exits
            // without parsing.
            if (args.Length != 2)
            {
                MessageBox.Show("Usage Input_File, Output_File", "QuavoLix Usage Error", MessageBoxButtons.OK);
                return;
            }
            // ShimParse is created with "MIVOLOR" and given both paths before ProcessData runs.
            var oParse = new ShimParse("MIVOLOR") { Inputfile = args[0], Outputfile = args[1] };
            oParse.ProcessData();
        }
    }
}
