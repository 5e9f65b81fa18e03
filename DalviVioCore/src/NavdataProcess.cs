/*
 * Runs the external navdatareader tool to build navdata.sqlite in the program directory, blocking
 * until the tool exits. The object parameter is cast to Settings, whose NavdataImported flag is
 * saved only on a zero exit code. Progress lines from stdout and stderr are parsed into the static
 * Completion string, and NavdataReady becomes true on any exit. If the executable is missing,
 * nothing runs and neither static changes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using DalviVio.Core.Model;

namespace DalviVio.Core
{
    public class NavdataProcess
    {
        /// <summary>
        /// Set to true from the Exited handler, which runs on another thread; nothing in this class
        /// sets it back to false.
        /// </summary>
        public static bool NavdataReady = false;
        /// <summary>
        /// Holds the last percentage seen in the tool's output as text such as "42%". It is reset
        /// to "0%" before each start.
        /// </summary>
        public static string Completion = "0%";

        public static void ImportNavdata(object settings)
        {
            string path = Class.Util.Program.GetDirectory();
            try
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo();
                if (File.Exists(path + "\\navdatareader\\navdatareader.exe")){
                    
                    try
                    {
                        // A failure to change permissions is ignored, and the tool is started
                        // anyway.
                        GrantAccess(path + "\\navdatareader\\navdatareader.exe");
                    }
                    catch (Exception)
                    {
                    }
                    
                    Settings setting = (Settings)settings;
                    Process process = new Process();
                    processStartInfo.FileName = path + "\\navdatareader\\navdatareader.exe";
                    // Paths are quoted so spaces survive. The -b argument is added only when
                    // Msfs.BaseFolderPath is non-empty.
                    string arg = "-f MSFS -o \"" + path + "\\navdata.sqlite\"";
                    if (Util.Msfs.BaseFolderPath != "")
                    {
                        arg += " -b \"" + Util.Msfs.BaseFolderPath + "\"";

                    }
                    processStartInfo.Arguments = arg;                  
                    processStartInfo.Verb = "runas";
                    // Both streams go to OutputHandler. The asynchronous reads started after Start
                    // also keep the pipes from filling and stalling the tool.
                    processStartInfo.RedirectStandardError = true;
                    processStartInfo.RedirectStandardOutput = true;
                    processStartInfo.UseShellExecute = false;
                    processStartInfo.CreateNoWindow = true;

                    process.StartInfo = processStartInfo;
                    // Exited is raised only when EnableRaisingEvents is true.
                    process.EnableRaisingEvents = true;
                    // Exited fires on any exit, including a failed run, so the flag is set only
                    // when the tool succeeded.
                    process.Exited += new EventHandler((object sender, EventArgs e) =>
                    {
                        if (process.ExitCode == 0)
                        {
                            setting.NavdataImported = true;
                            setting.Save();
                        }
                        NavdataReady = true;
                    });
                    process.OutputDataReceived += new DataReceivedEventHandler(OutputHandler);
                    process.ErrorDataReceived += new DataReceivedEventHandler(OutputHandler);
                    Completion = "0%";
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // The parameterless WaitForExit also waits for the redirected asynchronous
                    // output to finish.
                    process.WaitForExit();
                }
            }
            catch (Exception exception)
            {

            }
            
        }

        /// <summary>
        /// Adds an allow rule giving the world SID read-and-execute, with object and container
        /// inheritance. The rule is read and written back through DirectoryInfo access control.
        /// </summary>
        private static void GrantAccess(string fullPath)
        {
            DirectoryInfo dInfo = new DirectoryInfo(fullPath);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.ReadAndExecute, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
            dInfo.SetAccessControl(dSecurity);
        }

        public static void OutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                // Matches lines such as "INFO Loading (42 %)": text after INFO with no '(' before
                // it, then a bracketed number and percent sign. Group 1 holds "42". Lines that
                // don't match leave Completion unchanged.
                Regex r = new Regex(@"INFO[^\(]+\((\d+)\s+%\)");
                Match m = r.Match(outLine.Data);
                if (m.Success)
                {
                    Completion = m.Groups[1].Value + "%";
                }
            }
        }
    }
}
