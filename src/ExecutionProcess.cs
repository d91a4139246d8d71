/*
 * Reinstalls and starts the CydaLixControl Windows service from each CydaLix\UpdateACD folder
 * found under Program Files or under the Spanish folder names. All of the work runs in the
 * ExecutionProcess constructor. It builds the candidate folders, and for each distinct folder that
 * exists it runs installutil with -u on CydaLixControlling.exe, waits one second, and runs
 * installutil again to install it. It then asks the service controller to start the service.
 * RunInstallUtil reads installutil's output to the end, so each call returns only after that
 * stream closes.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.IO;


namespace InstallServices
{
    class ExecutionProcess
    {
       /// <summary>
       /// Each message is passed to a new LogWriter, and this field holds only the most recent
       /// instance.
       /// </summary>
       public LogWriter logw;
       /// <summary>
       /// Constructing the object performs the whole reinstall sequence; there is no separate
       /// method to call.
       /// </summary>
       public ExecutionProcess()
       {
           
           // Each candidate gets the same CydaLix\UpdateACD suffix. For "C:\Program Files
           // (x86)\CydaLix\UpdateACD\", index 1 gives "C:\Archivos de programa\CydaLix\UpdateACD\",
           // index 2 gives "C:\Archivos de programa (x86)\CydaLix\UpdateACD\", and index 3 gives
           // "C:\Program Files\CydaLix\UpdateACD\".
           string path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\CydaLix\UpdateACD\";
           // Four candidates: the folder as reported, then three rewrites of "Program Files" that
           // cover other folder names.
           string[] directoryArray = new string[4];
           directoryArray[0] = path; // Orginal
           directoryArray[1] = path.Replace("Program Files (x86)", "Archivos de programa");
           directoryArray[2] = path.Replace("Program Files", "Archivos de programa");
           directoryArray[3] = path.Replace(" (x86)", "");
           int directoryLenght = directoryArray.Length;

           // When a Replace finds no match, its entry equals an earlier one and is skipped, so each
           // folder is processed once in a single run.
           for (int i = 0; i < directoryLenght; i++)
           {
               // Array.IndexOf returns the first match, so a lower index means a duplicate. For
               // "C:\Program Files\CydaLix\UpdateACD\", entries 1 and 3 equal entry 0, so only
               // indexes 0 and 2 are processed.
               if (Array.IndexOf(directoryArray, directoryArray[i]) < i)
               {
                   continue;
               }
               if (System.IO.Directory.Exists(directoryArray[i]))
               {
                   logw = new LogWriter("Folder exist: " + directoryArray[i]);


                   //installUtil v 4.0.30319
                   string framework4Folder = @"c:\windows\microsoft.net\framework\v4.0.30319";
                   string framework2Folder = @"c:\windows\microsoft.net\framework\v2.0.50727";
                   string installUtilPath;
                   // The v4.0.30319 installutil is used when its folder exists. Otherwise the
                   // v2.0.50727 path is used without checking that it exists.
                   if (System.IO.Directory.Exists(framework4Folder))
                   {
                       installUtilPath = framework4Folder + @"\installutil.exe";

                       try
                       {
                           logw = new LogWriter("Folder exist: " + framework4Folder);
                           // Uninstall CydaLix Agent
                           if (RunInstallUtil(installUtilPath, @"-u " + '"' + directoryArray[i] + "CydaLixControlling.exe" + '"'))
                           {
                               logw = new LogWriter("uninstall service executed: -u " + '"' + directoryArray[i] + "CydaLixControlling.exe" + '"');
                           }
                           // Gives the removal a second to settle before the install runs.
                           Thread.Sleep(1000);
                       }
                       catch (Exception em)
                       {
                           logw = new LogWriter("uninstall service error: -u " + '"' + directoryArray[i] + "CydaLixControlling.exe" + '"' + em);
                       }
                       try
                       {
                           // Install the services
                           if (RunInstallUtil(installUtilPath, "\"" + directoryArray[i] + "CydaLixControlling.exe" + "\""))
                           {
                               logw = new LogWriter("Install service executed: -u " + '"' + directoryArray[i] + "CydaLixControlling.exe" + '"');
                           }
                       }
                       catch (Exception)
                       {
                           
                       }
                       


                       // "CydaLixControl" must match the service name that CydaLixControling.exe
                       // registers. A failed start is logged and the loop goes on to the next folder.
                       try
                       {
                           using ServiceController sc = new ServiceController("CydaLixControl");
                           // Start only sends the start request and does not wait for the Running
                           // state. It throws if the service is not registered or is already
                           // running.
                           sc.Start();
                           logw = new LogWriter("run service executed: -u " + '"' + directoryArray[i] + "CydaLixControlling.exe" + '"');
                       }
                       catch (Exception err)
                       {
                           logw = new LogWriter("run service error: -u " + '"' + directoryArray[i] + "CydaLixControlling.exe" + '"' + " " + err);
                       }

                   }

                   else
                   {
                       // If this file is missing, RunInstallUtil catches the start failure and
                       // returns false, so nothing is logged for that step. The service start is
                       // still attempted.
                       installUtilPath = framework2Folder + @"\installutil.exe";

                       try
                       {
                           logw = new LogWriter("Folder exist: " + framework2Folder);
                           // Uninstall CydaLix Agent
                           if (RunInstallUtil(installUtilPath, @"-u " + '"' + directoryArray[i] + "CydaLixControlling.exe" + '"'))
                           {
                               logw = new LogWriter("uninstall service executed: -u " + '"' + directoryArray[i] + "CydaLixControlling.exe" + '"');
                           }
                       }
                       catch (Exception )
                       {
                           
                       
                       }

                       // In this branch the pause runs outside the try, so it happens even if the
                       // uninstall block throws.
                       Thread.Sleep(1000);

                       try
                       {
                           // Install the services
                           if (RunInstallUtil(installUtilPath, "\"" + directoryArray[i] + "CydaLixControlling.exe" + "\""))
                           {
                               logw = new LogWriter("Install service executed: -u " + '"' + directoryArray[i] + "CydaLixControlling.exe" + '"');
                           }

                       }
                       catch (Exception )
                       {
                           
                          
                       }

                       try
                       {
                           using ServiceController sc = new ServiceController("CydaLixControl");
                           // This is the same start step as in the v4 branch.
                           sc.Start();
                           logw = new LogWriter("run service executed: -u " + '"' + directoryArray[i] + "CydaLixControlling.exe" + '"');
                       }
                       catch (Exception err)
                       {
                           
                           logw = new LogWriter("run service error: -u " + '"' + directoryArray[i] + "CydaLixControlling.exe" + '"' +" "+ err);


                       }
                      

                   }
                   
               }
               else
               {
                   // A missing folder is only logged. The loop then checks the next candidate.
                   logw = new LogWriter("Verify if the folder exist: " + directoryArray[i] + "CydaLixControlling.exe");
               }              
           }

       
       }

       /// <summary>
       /// Runs the installutil at installUtilPath with arguments. Returns true once the process has started,
       /// whatever its exit code.
       /// </summary>
       public bool RunInstallUtil(string installUtilPath, string arguments)
       {
           bool found = false;
          
           try
           
           {

               using Process p = new Process();
               // The FileName and Arguments given here are replaced a few lines below. Only
               // RedirectStandardOutput and UseShellExecute from this initializer still apply.
               // UseShellExecute must be false for redirection to work.
               p.StartInfo = new ProcessStartInfo("cmd", @"/c start " + '"' + "GDG2                                                                                                                                                                                                                                                         " + '"' + " cmd /k " + '"' + installUtilPath + "&TITLE GDG" + '"')           
               
               {
                   RedirectStandardOutput = true,
                   UseShellExecute = false
               };

               p.StartInfo.FileName = installUtilPath;
               p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

               // The caller's string is passed through unchanged, so any quoting has to be done by
               // the caller.
               p.StartInfo.Arguments = arguments;
               p.Start();
               // This is set right after a successful Start and before any output is read. An
               // installutil failure that still exits normally is therefore reported as success.
               found = true;

               string output = "";
               // Reading until EndOfStream blocks until installutil closes its output. This makes
               // the uninstall finish before the install begins, and it keeps the redirected pipe
               // from filling up.
               while (!p.StandardOutput.EndOfStream)
               {
                   output += p.StandardOutput.ReadLine();
               }
           }
           catch(Exception e)
           {
               // A failure to launch, for example a missing installutil.exe, ends up here. It is
               // written to the console and not to LogWriter.
               Console.WriteLine(e);
               found = false;
           }
           return found;

       }
    }
}
