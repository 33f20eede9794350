using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class RunRhinoTests
    {
        /// <summary>
        /// Ends in one separator so a program name can be appended directly.
        /// </summary>
        static readonly string m_strFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        static string Mono(string strProgram, string strArgs, string strRegistryPath)
        {
            var processInfo = new ProcessStartInfo("mono", "\"" + m_strFolder + strProgram + "\" " + strArgs);
            processInfo.UseShellExecute = false;
            processInfo.RedirectStandardOutput = true;
            // Mono keeps its emulated registry in this folder, so each test gets a fresh registry.
            processInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = strRegistryPath;
            using (Process pProcess = Process.Start(processInfo))
            {
                // Rhino.exe inherits the output, so this reads until the started Rhino has ended too.
                string strOutput = pProcess.StandardOutput.ReadToEnd();
                pProcess.WaitForExit();
                return strOutput;
            }
        }

        [Fact]
        public void StartsTheRegisteredRhinoOnly()
        {
            string strRegistryPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string strStarted = "Rhino started from " + m_strFolder + Environment.NewLine;
            // Writes the Install keys for 5.0x64 and 6.0 that the later runs read.
            Mono("Rhino.exe", "/register", strRegistryPath);

            Assert.Equal(strStarted, Mono("RunRhino.exe", "6", strRegistryPath));
            Assert.Equal(strStarted, Mono("RunRhino.exe", "5", strRegistryPath));
            // No key exists for 7, nor for an empty argument, and the "-empty" folder holds no
            // keys, so nothing starts.
            Assert.Equal("", Mono("RunRhino.exe", "7", strRegistryPath));
            Assert.Equal("", Mono("RunRhino.exe", "", strRegistryPath));
            Assert.Equal("", Mono("RunRhino.exe", "6", strRegistryPath + "-empty"));
        }
    }
}
