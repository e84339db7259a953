/*
 * Drives the RegKey wrapper through creating, writing, reopening and deleting a uniquely named
 * key. The value it writes shows up as a file under a registry folder beneath the current
 * directory.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Xunit;
using 加密大宝包.BLL;

namespace Security.Tests
{
    public class RegKeyTests
    {
        [Fact]
        public void CreateSetOpenDeleteKey()
        {
            string name = "SecurityTests" + Guid.NewGuid().ToString("N");
            string parent = @"Software\" + name;
            string sub = parent + @"\Settings";
            UIntPtr hive = (UIntPtr)0x80000001u;
            UIntPtr key;
            int disposition;

            Assert.Equal(0, RegKey.RegCreateKeyEx(RegistryHive.CurrentUser, sub, 0, null, 0,
                RegKey.RegSAM.AllAccess, null, out key, out disposition));
            // The key name is new on every run, so the disposition must be 1.
            Assert.Equal(1, disposition);
            Byte[] data = Encoding.Unicode.GetBytes("value\0");
            Assert.Equal(0, RegKey.RegSetValueEx(key, "Name", 0, RegKey.RegValueType.REG_SZ, data, data.Length));
            // The hive folder 2147483649 is the decimal form of 0x80000001, and it is followed by
            // the key path and then the value name.
            string valueFile = Path.Combine("registry", "2147483649", "Software", name, "Settings", "Name");
            Assert.Equal(data, File.ReadAllBytes(valueFile));
            Assert.Equal(0, RegKey.RegCloseKey(key));

            Assert.Equal(0, RegKey.RegOpenKeyEx(RegistryHive.CurrentUser, sub, 0, RegKey.RegSAM.Read, out key));
            RegKey.RegCloseKey(key);
            // Deleting the parent while it still has the Settings subkey gives 5 and not 0, which
            // is why RegDeleteTree removes it next.
            Assert.Equal(5, RegKey.RegDeleteKey(hive, parent));
            Assert.Equal(0, RegKey.RegDeleteTree(hive, parent));
            // After the tree delete, opening the subkey gives 2.
            Assert.Equal(2, RegKey.RegOpenKeyEx(RegistryHive.CurrentUser, sub, 0, RegKey.RegSAM.Read, out key));
        }
    }
}
