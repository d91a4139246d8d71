using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace InstallServices
{
    /// <summary>
    /// Runs the built program in a folder of its own. The tests stay in this one class, which xunit
    /// runs one test at a time, since they share the log beside the program.
    /// </summary>
    public class ProgramTests
    {
        private const string Assembly = @"\CydaLix\UpdateACD\CydaLixControlling.exe";
        private static readonly string LogFile = Path.Combine(AppContext.BaseDirectory, "log.txt");

        private static int Run(string folder, out string[] log)
        {
            File.Delete(LogFile);
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "InstallServices.dll") + "\"")
            {
                WorkingDirectory = folder
            };
            using (Process p = Process.Start(start))
            {
                p.WaitForExit();
                log = File.Exists(LogFile) ? File.ReadAllLines(LogFile) : new string[0];
                return p.ExitCode;
            }
        }

        [Fact]
        public void EmptyFolderLogsEachMissingCandidate()
        {
            int exitCode = Run(Directory.CreateTempSubdirectory().FullName, out string[] log);

            Assert.Equal(0, exitCode);
            Assert.Equal(4, log.Count(line => line.EndsWith(" Verify if the folder exist: " + Assembly)));
        }
    }
}
