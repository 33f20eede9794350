// Stand-in for the Rhino program, which can't be had here. It registers itself as Rhino's
// installer would and says when it is started; it is no CAD system.
using System;
using Microsoft.Win32;

namespace RhinoStandIn
{
    internal class Rhino
    {
        static int Main(string[] args)
        {
            string strFolder = AppDomain.CurrentDomain.BaseDirectory;
            if (args.Length == 0)
            {
                Console.WriteLine("Rhino started from " + strFolder);
                return 0;
            }
            if (args[0] == "/register")
            {
                foreach (string strVersion in new string[] { "5.0x64", "6.0" })
                {
                    RegistryKey pKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\McNeel\Rhinoceros\" + strVersion + @"\Install");
                    pKey.SetValue("Path", strFolder);
                    pKey.Close();
                }
                return 0;
            }
            return 1;
        }
    }
}
