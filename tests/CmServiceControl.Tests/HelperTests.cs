/*
 * Unit tests for IniFile lookups and the registry get/set helpers on Helper.Tools. Each test works
 * on its own temp file or registry subkey.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace CmServiceControl.Tests
    {
    public class HelperTests
        {
        [Fact]
        public void IniFileReadsKeyOnlyInItsOwnSection()
            {
            string path = Path.GetTempFileName();
            // Leading and trailing spaces and differing case check trimming and case-insensitive
            // matching. The same key in [Other] with another value shows that a lookup only takes
            // values from the requested section.
            File.WriteAllText(path, "[Other]\nServiceName=Wrong\n\n[ settings ]\n servicename = CmTest \n");
            Helper.IniFile iniFile = new Helper.IniFile(path);
            Assert.Equal("CmTest", iniFile.Read("ServiceName", "Settings"));
            Assert.Equal("Wrong", iniFile.Read("ServiceName", "Other"));
            Assert.Equal("", iniFile.Read("ServiceFileName", "Settings"));
            Assert.Equal("", iniFile.Read("ServiceName", "Missing"));
            File.Delete(path);
            }

        [Fact]
        public void ToolsSetsAndGetsRegistryData()
            {
            // A fresh GUID subkey per run means values left by earlier runs cannot affect the "not
            // found" expectations.
            string subKey = @"Software\CmServiceControl.Tests\" + Guid.NewGuid().ToString("N");
            try
                {
                // Expected codes: -2 when the subkey does not exist, -1 when the subkey exists but
                // the value does not, and "" from the string getter in both cases. The setter
                // returns 0 both when it creates the value and when it overwrites it.
                Assert.Equal(-2, Helper.Tools.GetRegistryDataInt(subKey, "Port"));
                Assert.Equal("", Helper.Tools.GetRegistryDataString(subKey, "Port"));
                Assert.Equal(0, Helper.Tools.SetRegistryDataInt(subKey, "Port", 8080));
                Assert.Equal(0, Helper.Tools.SetRegistryDataInt(subKey, "Port", 8081));
                Assert.Equal(8081, Helper.Tools.GetRegistryDataInt(subKey, "Port"));
                Assert.Equal("8081", Helper.Tools.GetRegistryDataString(subKey, "Port"));
                Assert.Equal(-1, Helper.Tools.GetRegistryDataInt(subKey, "Missing"));
                Assert.Equal("", Helper.Tools.GetRegistryDataString(subKey, "Missing"));
                }
            finally
                {
                // Deletes the whole shared test key, not just this run's subkey. Passing false
                // means no exception is thrown if it is already gone.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\CmServiceControl.Tests", false);
                }
            }
        }
    }
