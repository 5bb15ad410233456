/*
 * Runs the built program as a separate mono process in a fresh temp folder and checks its stdout
 * and the record files left behind. Run puts a stubs directory first on PATH and points
 * SERVICES_DIR at a services folder inside the test folder. xUnit makes a new instance per test,
 * so each test gets its own GUID folder, which Dispose removes. Prepare must run before Run,
 * because Run uses that folder as its working directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CmServiceControl.Tests
    {
    public class ProgramTests : IDisposable
        {
        string Folder = Path.Combine(Path.GetTempPath(), "CmServiceControl.Tests", Guid.NewGuid().ToString("N"));

        public void Dispose()
            {
            Directory.Delete(Folder, true);
            }

        // A folder of the test's own holding CmServiceControl.exe and, unless null, its ini.
        void Prepare(string ini)
            {
            // One test may call Prepare several times, so earlier contents, including service
            // records, are wiped each time.
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
            Directory.CreateDirectory(Folder);
            // The assembly that holds Helper.IniFile is copied under the exe name. Prepare adds
            // the [Settings] header, so callers pass only key lines.
            File.Copy(typeof(Helper.IniFile).Assembly.Location, Path.Combine(Folder, "CmServiceControl.exe"));
            if (ini != null)
                File.WriteAllText(Path.Combine(Folder, "CmServiceControl.ini"), "[Settings]\n" + ini);
            }

        // Starts the exe under Mono with stubs/ first on PATH and the services kept in the folder.
        string Run(string arguments)
            {
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one parent directory at a time from the test output folder until a directory
            // containing stubs is found.
            while (!Directory.Exists(Path.Combine(stubs, "stubs")))
                stubs = Path.GetDirectoryName(stubs);
            ProcessStartInfo info = new ProcessStartInfo("mono", "CmServiceControl.exe " + arguments);
            info.WorkingDirectory = Folder;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            // The ':' separator is the Unix PATH form. Putting stubs first means a program there
            // wins over any same-named one later on PATH.
            info.EnvironmentVariables["PATH"] = Path.Combine(stubs, "stubs") + ":" + info.EnvironmentVariables["PATH"];
            info.EnvironmentVariables["SERVICES_DIR"] = Path.Combine(Folder, "services");
            using (Process p = Process.Start(info))
                {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
                }
            }

        [Fact]
        public void NoArgumentPrintsUsage()
            {
            Prepare(null);
            Assert.Equal("Usage: CmServiceControl.exe install\nUsage: CmServiceControl.exe uninstall\n", Run(""));
            }

        [Fact]
        public void InstallThenUninstallRecordsAndDeletesTheService()
            {
            // The quotes in these values are absent from the expected record, so the test expects
            // them to be stripped.
            Prepare("ServiceFileName=CmTest.exe\nServiceName=CmTest\nServiceDisplayName=\"CM\" Test\nServiceDescription=A \"test\" service\n");
            // An empty file is enough; it only has to exist.
            File.WriteAllText(Path.Combine(Folder, "CmTest.exe"), "");
            string record = Path.Combine(Folder, "services", "CmTest");

            Assert.Contains(Path.Combine(Folder, "CmTest.exe") + " is installed and started.", Run("install"));
            Assert.Equal("START=auto\nBINARY_PATH=" + Path.Combine(Folder, "CmTest.exe") + "\nDISPLAY_NAME=CM Test\nSTATE=RUNNING\nDESCRIPTION=A test service\n", File.ReadAllText(record));
            // Repeating install while the record exists, or uninstall after it is gone, is
            // expected to end with exit code 1.
            Assert.EndsWith(" failed with exit code 1.\n", Run("install"));

            Assert.Contains("CmTest is stopped and deleted.", Run("uninstall"));
            Assert.False(File.Exists(record));
            Assert.EndsWith(" failed with exit code 1.\n", Run("uninstall"));
            }

        [Fact]
        public void ErrorPathsPrintTheirMessageAndStop()
            {
            Prepare(null);
            string output = Run("install");
            // With no ini, both messages are expected, so the run goes on with empty settings
            // after reporting the missing file.
            Assert.Contains("CmServiceControl.ini Does NOT exist!!!", output);
            Assert.Contains("Error: ServiceFileName is empty.", output);

            Prepare("ServiceFileName=CmTest.exe\nServiceName=\n");
            Assert.Equal("Error: ServiceName is empty.\n", Run("install"));

            Prepare("ServiceFileName=CmTest.exe\nServiceName=Cm Test\n");
            Assert.Equal("Error: ServiceName contains invalid characters.\n", Run("install"));

            Prepare("ServiceFileName=CmTest.exe\nServiceName=CmTest\n");
            Assert.Equal("Error: Unknown arguments.\n", Run("remove"));
            Assert.Equal("Error: " + Path.Combine(Folder, "CmTest.exe") + " Does NOT exist!!!\n", Run("install"));
            // None of these failing runs may create the services folder.
            Assert.False(Directory.Exists(Path.Combine(Folder, "services")));
            }
        }
    }
