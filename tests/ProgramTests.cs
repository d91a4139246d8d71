/*
 * Runs the built InstallServices.dll as a separate dotnet process with a fresh temporary folder as
 * its working directory, then checks the exit code, standard output, the log lines and the files
 * under services/. Run deletes the shared log first, so each test reads only the lines of its own
 * run. Machine fills a folder with stubs/machine, and some tests then change that layout before
 * calling Run.
 */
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
        /// <summary>
        /// Tests match this path exactly as it appears in the log, quoted after -u.
        /// </summary>
        private const string Assembly = @"\CydaLix\UpdateACD\CydaLixControlling.exe";
        private const string Framework4 = @"c:\windows\microsoft.net\framework\v4.0.30319";
        /// <summary>
        /// The child process loads the dll from this directory, so LogWriter appends to this same
        /// file.
        /// </summary>
        private static readonly string LogFile = Path.Combine(AppContext.BaseDirectory, "log.txt");

        private static (int ExitCode, string[] Log, string Output) Run(string folder)
        {
            // Clears lines left by an earlier test; File.Delete does nothing when the file is
            // absent.
            File.Delete(LogFile);
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "InstallServices.dll") + "\"")
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process p = Process.Start(start))
            {
                string output = p.StandardOutput.ReadToEnd();
                // Standard error is drained and discarded; only standard output is checked.
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                // A run that logged nothing yields an empty array, so Count returns 0 instead of
                // throwing.
                return (p.ExitCode, File.Exists(LogFile) ? File.ReadAllLines(LogFile) : new string[0], output);
            }
        }

        /// <summary>
        /// A new folder laid out by stubs/machine.
        /// </summary>
        private static string Machine()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            // Goes four levels up from the test output folder to the repository's stubs, and waits
            // so the layout is complete before Run starts.
            Process.Start(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/machine"), "\"" + folder + "\"").WaitForExit();
            return folder;
        }

        private static int Count(string[] log, string message)
        {
            // Counts lines that contain the text anywhere, so an expected prefix also matches
            // lines with more text after it.
            return log.Count(line => line.Contains(message));
        }

        [Fact]
        public void EmptyFolderLogsEachMissingCandidate()
        {
            var run = Run(Directory.CreateTempSubdirectory().FullName);

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(1, Count(run.Log, " Verify if the folder exist: " + Assembly));
        }

        [Fact]
        public void ReinstallsAndStartsTheServiceThroughInstallUtil4()
        {
            string folder = Machine();

            var run = Run(folder);

            Assert.Equal(0, run.ExitCode);
            // The stub ServiceController writes Running into services/NAME when Start succeeds.
            Assert.Equal("Running", File.ReadAllText(Path.Combine(folder, "services", "CydaLixControl")).Trim());
            Assert.Equal(1, Count(run.Log, " uninstall service executed: -u \"" + Assembly + "\""));
            Assert.Equal(1, Count(run.Log, " Install service executed: -u \"" + Assembly + "\""));
            Assert.Equal(1, Count(run.Log, " run service executed: -u \"" + Assembly + "\""));
        }

        [Fact]
        public void InstallUtil2BranchLogsAFailedStartAndGoesOn()
        {
            string folder = Machine();
            string framework2 = Path.Combine(folder, @"c:\windows\microsoft.net\framework\v2.0.50727");
            Directory.Move(Path.Combine(folder, Framework4), framework2);
            File.Move(Path.Combine(folder, Framework4 + @"\installutil.exe"), framework2 + @"\installutil.exe");
            // The assembly file now names OtherService.
            File.WriteAllText(Path.Combine(folder, Assembly), "OtherService\n");

            var run = Run(folder);

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(1, Count(run.Log, " run service error: -u \"" + Assembly + "\""));
            Assert.Equal("Stopped", File.ReadAllText(Path.Combine(folder, "services", "OtherService")).Trim());
        }

        [Fact]
        public void MissingInstallUtil4IsPrintedAndTheFailedStartIsLogged()
        {
            string folder = Machine();
            File.Delete(Path.Combine(folder, Framework4 + @"\installutil.exe"));

            var run = Run(folder);

            Assert.Equal(0, run.ExitCode);
            // Starting a missing executable throws Win32Exception, and its text appears on
            // standard output.
            Assert.Contains("System.ComponentModel.Win32Exception", run.Output);
            // Start fails because the stub ServiceController throws InvalidOperationException when
            // services/NAME does not exist.
            Assert.Equal(1, Count(run.Log, " run service error: -u \"" + Assembly + "\" System.InvalidOperationException"));
        }
    }
}
