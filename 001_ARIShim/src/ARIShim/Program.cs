/*
 * Checks for exactly two command-line arguments, passes them as input and output file to a
 * ShimParse built with "ARI", and runs ProcessData. Usage errors and any exception from parsing
 * are shown in message boxes instead of propagating.
 */
using MicroficheServerCommon;
using System;
using System.Windows.Forms;

namespace ARIShim
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                MessageBox.Show("Usage Input_File, Output_File", "ARIShim Usage Error", MessageBoxButtons.OK);
                return;
            }
            try
            {
                // The using block disposes the parser whether ProcessData returns or throws.
                using (var p = new ShimParse("ARI")
                {
                    Inputfile = args[0],
                    Outputfile = args[1]
                })
                {
                    p.ProcessData();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ARI Shim Parse Error");
            }
        }
    }
}
