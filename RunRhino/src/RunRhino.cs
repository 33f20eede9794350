/*
 * Launches an installed Rhino 5 or 6 by reading its install directory from the local machine
 * registry and starting Rhino.exe there with the runas verb; any other argument count or version
 * ends the program silently.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;

namespace RunRhino
{
    internal class RunRhino
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Exactly one argument is required; none or several end the program without output.
            if (args.Count() != 1)
            {
                return;
            }
            string rhinoVersion = args[0];

            RegistryKey localMachineKey = Registry.LocalMachine;

            string registryKeyName = "";
            if (rhinoVersion == "5")
            {
                registryKeyName = @"SOFTWARE\McNeel\Rhinoceros\5.0x64\Install";
            }
            else if (rhinoVersion == "6")
            {
                registryKeyName = @"SOFTWARE\McNeel\Rhinoceros\6.0\Install";
            }
            else
            {
                return;
            }

            RegistryKey installKey = localMachineKey.OpenSubKey(registryKeyName);
            if (installKey == null)
            {
                // Not installed
                return;
            }
            string directory = installKey.GetValue("Path").ToString();

            var processInfo = new ProcessStartInfo();
            // Plain concatenation, so the registry Path value must already end with a directory
            // separator.
            processInfo.FileName = directory + "Rhino.exe";
            // The runas verb asks the shell to start the program elevated.
            processInfo.Verb = "runas";

            Process.Start(processInfo);
        }
    }
}
