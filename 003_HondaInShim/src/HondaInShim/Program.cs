/*
 * Runs one parse from the command line. With exactly two arguments, it builds a ShimParse tagged
 * "HondaIn", sets the input and output paths, runs ProcessData, and shows any exception message in
 * a dialog.
 */
using MicroficheServerCommon;
using System;
using System.Windows.Forms;

namespace HondaInShim
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Any other argument count only shows the usage text, and nothing is processed.
            if (args.Length != 2)
            {
                MessageBox.Show("Usage Input_File, Output_File", "HondaInShim Usage Error", MessageBoxButtons.OK);
            }
            else
            {
                try
                {
                    ShimParse t = new ShimParse("HondaIn");
                    t.Inputfile = args[0];
                    t.Outputfile = args[1];
                    using (ShimParse p = t)
                    {
                        p.ProcessData();
                    }
                }
                catch (Exception X)
                {
                    MessageBox.Show(X.Message, "HondaIn Shim Parse Error");
                }
            }
        }
    }
}
