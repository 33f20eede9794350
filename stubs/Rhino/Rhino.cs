// Stand-in for the Rhino program, which can't be had here. It registers itself as Rhino's
// installer would, says when it is started, and runs the export plug-in's command on a .3dm
// document; it is no CAD system.
using System;
using Microsoft.Win32;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using RhinoDataExportPDS;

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

            // Rhino.exe <file.3dm> [display mode]
            RhinoDoc pDoc = RhinoDoc.Open(args[0]);
            pDoc.Views.ActiveView.ActiveViewport.DisplayMode = new DisplayModeDescription(args.Length > 1 ? args[1] : "Shaded");
            Command pCommand = new RhinoDataExportPDSCommand();
            Result result = pCommand.Run(pDoc);
            Console.WriteLine(pCommand.EnglishName + ": " + result);
            return Result.Success == result ? 0 : 1;
        }
    }
}
