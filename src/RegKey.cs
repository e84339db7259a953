/*
 * Declares P/Invoke bindings to registry functions in advapi32.dll, plus the access-mask,
 * security-attribute and value-type definitions they take. A key is opened or created under a
 * RegistryHive root into a UIntPtr handle. The delete, set-value and close functions then take
 * that handle. Each function returns a Win32 error code, 0 on success.
 */
namespace 加密大宝包.BLL
{
    using Microsoft.Win32;
    using System;
    using System.Runtime.InteropServices;

    public class RegKey
    {
        /// <summary>
        /// SetLastError is set only on close, create and open, so Marshal.GetLastWin32Error is
        /// meaningful only after those three calls.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint="RegCloseKey", SetLastError=true)]
        public static extern int RegCloseKey(UIntPtr hKey);
        /// <summary>
        /// The RegistryHive value is passed directly as the root key handle. SECURITY_ATTRIBUTES is
        /// a class, so it is marshalled by reference and null may be passed.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint="RegCreateKeyEx", SetLastError=true)]
        public static extern int RegCreateKeyEx(RegistryHive hKey, string lpSubKey, int Reserved, string lpClass, int dwOptions, RegSAM samDesired, SECURITY_ATTRIBUTES lpSecurityAttributes, out UIntPtr phkResult, out int lpdwDisposition);
        [DllImport("advapi32.dll", EntryPoint="RegDeleteKey")]
        public static extern int RegDeleteKey(UIntPtr hKey, string lpSubKey);
        [DllImport("advapi32.dll", EntryPoint="RegDeleteTree")]
        public static extern int RegDeleteTree(UIntPtr hKey, string lpSubkey);
        [DllImport("advapi32.dll", EntryPoint="RegOpenKeyEx", SetLastError=true)]
        public static extern int RegOpenKeyEx(RegistryHive hKey, string lpSubKey, int dwOptions, RegSAM samDesired, out UIntPtr phkResult);
        [DllImport("advapi32.dll", EntryPoint="RegSetValueEx")]
        public static extern int RegSetValueEx(UIntPtr hKey, string lpValueName, int Reserved, RegValueType dwType, byte[] lpData, int cbData);
          
        /// <summary>
        /// Flags lets rights combine with |. Read and Execute share 0x20019, and WOW64_Res equals
        /// WOW64_32Key | WOW64_64Key (0x200 | 0x100).
        /// </summary>
        [Flags]
        public enum RegSAM
        {
            AllAccess = 0xf003f,
            CreateLink = 0x20,
            CreateSubKey = 4,
            Execute = 0x20019,
            EnumerateSubKeys = 8,
            Notify = 0x10,
            QueryValue = 1,
            Read = 0x20019,
            SetValue = 2,
            WOW64_32Key = 0x200,
            WOW64_64Key = 0x100,
            WOW64_Res = 0x300,
            Write = 0x20006
        }

        /// <summary>
        /// Sequential layout keeps the fields in declared order for marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public int bInheritHandle;
        }

        /// <summary>
        /// 注册表单元信息类型
        /// </summary>
        public enum RegValueType
        {
            /// <summary>
            /// Several names share a value: REG_DWORD and REG_DWORD_LITTLE_ENDIAN are both 4, and
            /// REG_QWORD and REG_QWORD_LITTLE_ENDIAN are both 11. Converting such a value back to a
            /// name may return either one.
            /// </summary>
            REG_BINARY = 3,
            REG_DWORD = 4,
            REG_DWORD_BIG_ENDIAN = 5,
            REG_DWORD_LITTLE_ENDIAN = 4,
            REG_EXPAND_SZ = 2,
            REG_FULL_RESOURCE_DESCRIPTOR = 9,
            REG_LINK = 6,
            REG_MULTI_SZ = 7,
            REG_NONE = 0,
            REG_QWORD = 11,
            REG_QWORD_LITTLE_ENDIAN = 11,
            REG_RESOURCE_LIST = 8,
            REG_RESOURCE_REQUIREMENTS_LIST = 10,
            REG_SZ = 1
        }
    }
}
