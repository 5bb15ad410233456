/*
 * Installs or uninstalls a Windows service by running sc.exe and net.exe, taking the service's
 * file, name, display name and description from an INI file beside the executable. Main loads
 * these settings into shared static fields, validates them, then dispatches on the first argument
 * to InstallService or UninstallService. Each step runs a hidden child process and waits for it,
 * so the steps happen strictly in sequence.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;

namespace CmServiceControl
    {
    class Program
        {
        /// <summary>
        /// Filled by ReadSettings; if the INI file is missing they stay empty, and Main then
        /// reports an empty ServiceFileName.
        /// </summary>
        static string ServiceFileName = "";
        static string ServiceName = "";
        static string ServiceDisplayName = "";
        static string ServiceDescription = "";
        
        /// <summary>
        /// Sends each message to trace listeners with a prefix, and to the console without one.
        /// </summary>
        static void DebugMessageWriteLine(string message)
            {
            Trace.WriteLine("[CM][CmServiceControl] " + message);
            Console.WriteLine(message);
            }

        /// <summary>
        /// Looks for CmServiceControl.ini in the entry assembly's directory, not the working
        /// directory, and reads all four values from its Settings section.
        /// </summary>
        static void ReadSettings()
        {
            string currentDirectory = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string iniFullPath = currentDirectory + System.IO.Path.DirectorySeparatorChar + "CmServiceControl.ini";
            if (!File.Exists(iniFullPath))
            {
                DebugMessageWriteLine("Error: " + iniFullPath + " Does NOT exist!!!");
                return;
            }

            Helper.IniFile iniFile = new Helper.IniFile(iniFullPath);
            ServiceFileName = iniFile.Read("ServiceFileName", "Settings");
            ServiceName = iniFile.Read("ServiceName", "Settings");
            ServiceDisplayName = iniFile.Read("ServiceDisplayName", "Settings");
            ServiceDescription = iniFile.Read("ServiceDescription", "Settings");
        }

            static void Main(string[] args)
            {
            if(args!=null)
                {
                // Any non-empty argument list loads and checks the settings before the command is
                // examined, so even an unknown command needs a valid INI file.
                if (args.Length > 0)
                    {
                    ReadSettings();

                    if (ServiceFileName == "")
                        {
                        DebugMessageWriteLine("Error: ServiceFileName is empty.");
                        return;
                        }

                    if (ServiceName == "")
                        {
                        DebugMessageWriteLine("Error: ServiceName is empty.");
                        return;
                        }

                    // The name is concatenated unquoted into the sc.exe and net.exe command lines,
                    // so a space, tab or quote would split or break the argument.
                    if (ServiceName != null && ServiceName.IndexOfAny(new char[] { ' ', '\t', '"' }) >= 0)
                        {
                        DebugMessageWriteLine("Error: ServiceName contains invalid characters.");
                        return;
                        }

                    if (args[0] == "install")
                        InstallService();
                    else
                    if (args[0] == "uninstall")
                        UninstallService();
                    else
                        DebugMessageWriteLine("Error: Unknown arguments.");
                    }
                else
                    {
                    DebugMessageWriteLine("Usage: CmServiceControl.exe install");
                    DebugMessageWriteLine("Usage: CmServiceControl.exe uninstall");
                    }
                }
            }

        /// <summary>
        /// Removes every double quote so a value can be wrapped in quotes on a command line without
        /// ending the quoted span early; null passes through unchanged.
        /// </summary>
        static string StripQuotes(string value)
            {
            if (value == null)
                return value;

            return value.Replace("\"", "");
            }

        static void InstallService()
            {
            string currentDirectory = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string servicePath = currentDirectory + System.IO.Path.DirectorySeparatorChar + ServiceFileName;
            // The service binary must sit beside this executable; nothing is registered if it is
            // missing.
            if (!File.Exists(servicePath))
                {
                DebugMessageWriteLine("Error: " + servicePath + " Does NOT exist!!!");
                return;
                }

            ProcessStartInfo pInfo = new ProcessStartInfo();

            // For ServiceName svc and a binary at C:\app\svc.exe this yields: create svc
            // start=auto binPath="C:\app\svc.exe" DisplayName="..." with the display name inside
            // the quotes.
            pInfo.Arguments = "create " + ServiceName + " start=auto binPath=\"" + StripQuotes(servicePath) + "\" DisplayName=\"" + StripQuotes(ServiceDisplayName) + "\"";
            pInfo.FileName = "sc.exe";
            pInfo.WindowStyle = ProcessWindowStyle.Hidden;
            pInfo.CreateNoWindow = true;
            using (Process p = Process.Start(pInfo))
                {
                // Waiting makes the exit code available and ensures the service exists before its
                // description is set; a nonzero code stops the install.
                p.WaitForExit();
                int exitCode = p.ExitCode;
                if (exitCode != 0)
                    {
                    DebugMessageWriteLine("Error: " + pInfo.FileName + " " + pInfo.Arguments + " failed with exit code " + exitCode + ".");
                    return;
                    }
                }

            pInfo = new ProcessStartInfo();
            pInfo.Arguments = "description " + ServiceName + " \"" + StripQuotes(ServiceDescription) + "\"";
            pInfo.FileName = "sc.exe";
            pInfo.WindowStyle = ProcessWindowStyle.Hidden;
            pInfo.CreateNoWindow = true;
            using (Process p = Process.Start(pInfo))
                {
                p.WaitForExit();
                int exitCode = p.ExitCode;
                if (exitCode != 0)
                    {
                    DebugMessageWriteLine("Error: " + pInfo.FileName + " " + pInfo.Arguments + " failed with exit code " + exitCode + ".");
                    return;
                    }
                }

            // Reuses the description's ProcessStartInfo, so every field is reassigned here; the
            // start runs only after both create and description succeeded.
            pInfo.Arguments = "start " + ServiceName;
            pInfo.FileName = "net.exe";
            pInfo.WindowStyle = ProcessWindowStyle.Hidden;
            pInfo.CreateNoWindow = true;
            using (Process p = Process.Start(pInfo))
                {
                p.WaitForExit();
                int exitCode = p.ExitCode;
                if (exitCode != 0)
                    {
                    DebugMessageWriteLine("Error: " + pInfo.FileName + " " + pInfo.Arguments + " failed with exit code " + exitCode + ".");
                    return;
                    }
                }

            DebugMessageWriteLine(servicePath + " is installed and started.");
            }

        static void UninstallService()
            {
            ProcessStartInfo pInfo = new ProcessStartInfo();

            // The stop's exit code is ignored, so deletion is attempted even when the service was
            // not running or could not be stopped.
            pInfo.Arguments = "stop " + ServiceName;
            pInfo.FileName = "net.exe";
            pInfo.WindowStyle = ProcessWindowStyle.Hidden;
            pInfo.CreateNoWindow = true;
            using (Process p = Process.Start(pInfo))
                {
                p.WaitForExit();
                }

            pInfo = new ProcessStartInfo();
            pInfo.Arguments = "delete " + ServiceName;
            pInfo.FileName = "sc.exe";
            pInfo.WindowStyle = ProcessWindowStyle.Hidden;
            pInfo.CreateNoWindow = true;
            using (Process p = Process.Start(pInfo))
                {
                // Only the delete result decides whether success is reported.
                p.WaitForExit();
                int exitCode = p.ExitCode;
                if (exitCode != 0)
                    {
                    DebugMessageWriteLine("Error: " + pInfo.FileName + " " + pInfo.Arguments + " failed with exit code " + exitCode + ".");
                    return;
                    }
                }

            DebugMessageWriteLine(ServiceName + " is stopped and deleted.");
            }

        }
    }
