/*
 * Reads Windows registry keys and values in one of two ways. On a Windows host it uses Advapi32
 * RegOpenKeyExA and RegQueryValueExA; when Wow64.IsWindowsHost is false it uses
 * Microsoft.Win32.Registry. Each public static method chooses between these paths, resolves a root
 * from its name, opens the sub key, queries it and closes the handle it opened. On a 64-bit OS
 * with WOW64 redirection disabled, the native calls add KEY_WOW64_64KEY. The managed helpers
 * reproduce the native results, including byte layout, type names and empty-versus-null returns,
 * so callers get the same shapes on either path. ExistsValueName uses only the managed API.
 */
using System;
using Microsoft.Win32;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;
using Rendavan.Util.Log;
using Telrevex.Util;
using Telrevex.Util.Log;
using Rendavan.Environment;

namespace Rendavan.Gur
{
    /// <summary>
    /// 類Wow64RegistryKey，聲明封裝了Wow64相關API.
    /// </summary>
    /// 
    public class Wow64RegistryKey
    {
        #region widthsize registry API constants
        private static RendavanLogger logger = RendavanLogger.Instance;
        /// <summary>
        /// Predefined root key handles that RegOpenKeyExA accepts in place of an opened key;
        /// TransferKeyName picks one by root name.
        /// </summary>
        private static UIntPtr HKEY_CLASSES_ROOT    = new UIntPtr(0x80000000u);
        private static UIntPtr HKEY_CURRENT_USER    = new UIntPtr(0x80000001u);
        private static UIntPtr HKEY_LOCAL_MACHINE   = new UIntPtr(0x80000002u);
        private static UIntPtr HKEY_USERS           = new UIntPtr(0x80000003u);
        private static UIntPtr HKEY_CURRENT_CONFIG  = new UIntPtr(0x80000005u);

        private const int KEY_QUERY_VALUE   = 0x00000001;
        /// <summary>
        /// KEY_WOW64_64KEY requests the 64-bit registry view; KEY_ALL_WOW64 combines it with query
        /// rights.
        /// </summary>
        private const int KEY_WOW64_64KEY   = 0x00000100;
        private const int KEY_ALL_WOW64     = KEY_QUERY_VALUE|KEY_WOW64_64KEY;//0x00000101
        /// <summary>
        /// RegQueryValueExA returns this when the buffer is too small, and lpcbData then holds the
        /// size it needs.
        /// </summary>
        private const uint ERROR_MORE_DATA  = 234u;
        #endregion
        public Wow64RegistryKey()
        {
        }

        #region widthsize registry API declaration
        /// <summary>
        /// The A suffix means key and value names are passed as ANSI strings. SetLastError is set
        /// only on this import.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        static extern uint RegOpenKeyExA(
            UIntPtr hKey,
            string lpSubKey,
            uint ulOptions,
            int samDesired,
            out IntPtr phkResult);
        [DllImport("Advapi32.dll")]
        static extern uint RegCloseKey(IntPtr hKey);

        [DllImport("Advapi32.dll")]
        static extern uint RegQueryValueExA(
            IntPtr hKey,
            string lpValueName,
            uint lpReserved,
            ref uint lpType,
            byte[] lpData,
            ref int lpcbData);
        #endregion

        #region Private Functions
        /// <summary>
        /// Maps a root name case-insensitively to its handle. Unknown names fall back to
        /// HKEY_CLASSES_ROOT, and a null name throws in ToUpper.
        /// </summary>
        private static UIntPtr TransferKeyName(string keyName)
        {
            switch (keyName.ToUpper())
            {
                case "HKEY_CLASSES_ROOT":
                    return HKEY_CLASSES_ROOT;
                case "HKEY_CURRENT_USER":
                    return HKEY_CURRENT_USER;
                case "HKEY_LOCAL_MACHINE":
                    return HKEY_LOCAL_MACHINE;
                case "HKEY_USERS":
                    return HKEY_USERS;
                case "HKEY_CURRENT_CONFIG":
                    return HKEY_CURRENT_CONFIG;
                default:
                    return HKEY_CLASSES_ROOT;
            }
        }

        /// <summary>
        /// 獲取注冊表鍵所屬級別
        /// </summary>
        /// <param name="keyName">主鍵名</param>
        /// <param name="subKeyName">子鍵名</param>
        private static RegistryLevel GetRegistryValueLevel(string keyName, string subKeyName)
        {
            Hashtable levelTable = EnvironmentManager.RegistryLevelTable;
            StringBuilder tmp = new StringBuilder();
            tmp.Append(keyName).Append("\\").Append(subKeyName);

            // Expects the table to hold string prefixes under int keys 1 to Count. The first
            // prefix that "key\sub" starts with (case-sensitive) wins, and its key becomes the
            // RegistryLevel with that number. For example, a match at key 2 returns
            // (RegistryLevel)2.
            for (int i = 1; i <= levelTable.Count; i++)
            {
                string levelKey = (string)levelTable[i];
                string keySign = tmp.ToString();
                if (keySign.StartsWith(levelKey))
                    return (RegistryLevel)Enum.ToObject(typeof(RegistryLevel), i);
            }
            return RegistryLevel.InvalidLevel;
        }

        /// <summary>
        /// 獲取注冊表值類型
        /// </summary>
        /// <param name="keyName">主鍵名</param>
        /// <param name="subKeyName">子鍵名</param>
        /// <param name="valueName">值名</param>
        private static RegType GetRegValueType(string keyName, string subKeyName, string valueName)
        {
            // Off Windows, the type is inferred from the managed value instead.
            if (!Wow64.IsWindowsHost)
                return GetRegValueTypeByRegistry(keyName, subKeyName, valueName);
            // Only a return code of 0 yields a type, so the default below also covers three cases:
            // a value larger than this 256-byte buffer, a missing value and a failed open.
            byte[] buf = new byte[0x100];
            uint type = 0;
            int keyValueLen = buf.Length;
            UIntPtr hKey = TransferKeyName(keyName);
            IntPtr phKey = IntPtr.Zero;
            int isKeyWOW64 = KEY_QUERY_VALUE;
            RegistryLevel levelCheck = GetRegistryValueLevel(keyName, subKeyName);
            // Adds KEY_WOW64_64KEY only on a 64-bit OS with redirection turned off, so the query
            // sees the 64-bit view; otherwise the default view of the process is used.
            if (Wow64.Is64bitOS && (!Wow64.IsWow64RedirectionEnabled))
                isKeyWOW64 = KEY_ALL_WOW64;

            if (RegOpenKeyExA(hKey, subKeyName, 0, isKeyWOW64, out phKey) == 0u)
            {
                try
                {
                    // Enum.Parse receives the raw type code as a decimal string. Code 4 becomes
                    // the RegType with underlying value 4, even if no named member has that value.
                    if (RegQueryValueExA(phKey, valueName, 0, ref type, buf, ref keyValueLen) == 0u)
                        return (RegType)Enum.Parse(typeof(RegType), type.ToString(), true);
                }
                catch (Exception ee)
                {
                    logger.Logger.Log(Level.WARNING, "RegQueryValueExA exception: " + ee.Message);
                }
                finally
                {
                    RegCloseKey(phKey);
                }
            }
            //讀取失敗時，計算機首選項級別返回UNKNOWN類型，其他返回String類型
            if (levelCheck == RegistryLevel.ComputerPreferences)
                return RegType.UNKNOWN;
            return RegType.STRING;
        }

        /// <summary>
        /// Managed counterpart of TransferKeyName with the same HKEY_CLASSES_ROOT fallback for
        /// unknown names.
        /// </summary>
        private RegistryKey GetRegistryKeyObject(string keyName)
        {
            switch (keyName.ToUpper())
            {
                case "HKEY_CLASSES_ROOT":
                    return Microsoft.Win32.Registry.ClassesRoot;
                case "HKEY_CURRENT_USER":
                    return Microsoft.Win32.Registry.CurrentUser;
                case "HKEY_LOCAL_MACHINE":
                    return Microsoft.Win32.Registry.LocalMachine;
                case "HKEY_USERS":
                    return Microsoft.Win32.Registry.Users;
                case "HKEY_CURRENT_CONFIG":
                    return Microsoft.Win32.Registry.CurrentConfig;
                default:
                    return Microsoft.Win32.Registry.ClassesRoot;
            }
        }
        #endregion
        #region Public Functions
        /// <summary>
        /// 是否存在該鍵
        /// </summary>
        /// <param name="keyName">主鍵名</param>
        /// <param name="subKeyName">子鍵名</param>
        /// <returns>true or false</returns>
        public static bool OpenRegKey(string keyName, string subKeyName)
        {
            if (!Wow64.IsWindowsHost)
                return OpenSubKeyByRegistry(keyName, subKeyName, false) != null;
            UIntPtr hKey = TransferKeyName(keyName);
            IntPtr phKey = IntPtr.Zero;
            int isKeyWOW64 = KEY_QUERY_VALUE;
            if (Wow64.Is64bitOS && (!Wow64.IsWow64RedirectionEnabled))
                isKeyWOW64 = KEY_ALL_WOW64;

            // Success only proves the key opens with query rights, so the handle is closed at once
            // because only existence matters.
            if (RegOpenKeyExA(hKey, subKeyName, 0, isKeyWOW64, out phKey) == 0u)
            {
                RegCloseKey(phKey);
                return true;
            }
            else
            {
                int v = Marshal.GetLastWin32Error();
                return false;
            }
        }
        /// <summary>
        /// 判斷是否存在某個注冊表的值
        /// </summary>
        /// <param name="keyName">主鍵名</param>
        /// <param name="subKeyName">子鍵名</param>
        /// <param name="valueName">值名</param>
        public static bool OpenRegKey(string keyName, string subKeyName, string valueName)
        {
            // On the managed path a value counts as present when GetValue returns non-null.
            if (!Wow64.IsWindowsHost)
                return GetValueByRegistry(keyName, subKeyName, valueName) != null;
            UIntPtr hKey = TransferKeyName(keyName);
            IntPtr phKey = IntPtr.Zero;
            int isKeyWOW64 = KEY_QUERY_VALUE;
            byte[] buf = new byte[0x100];
            uint type = 0x7;
            int keyValueLen = buf.Length;
            if (Wow64.Is64bitOS && (!Wow64.IsWow64RedirectionEnabled))
                isKeyWOW64 = KEY_ALL_WOW64;
            if (RegOpenKeyExA(hKey, subKeyName, 0, isKeyWOW64, out phKey) == 0u)
            {
                try
                {
                    // A null data buffer makes RegQueryValueExA report only the type and size, so
                    // success proves the value exists without copying it. The finally block closes
                    // the key on both returns.
                    if (RegQueryValueExA(phKey, valueName, 0, ref type, null, ref keyValueLen) == 0u)
                        return true;
                    else
                        return false;
                }
                catch (Exception ee)
                {
                    logger.Logger.Log(Level.WARNING, "RegQueryValueExA exception: " + ee.Message);
                }
                finally
                {
                    RegCloseKey(phKey);
                }
            }
            // Reached when the key fails to open or the query throws; both cases report false.
            int v = Marshal.GetLastWin32Error();
            return false;
        }

        /// <summary>
        /// 獲取某注冊表的鍵值
        /// </summary>
        /// <param name="keyName">主鍵名</param>
        /// <param name="subKeyName">子鍵名</param>
        /// <param name="valueName">值名</param>
        /// <param name="expectedType">類型（enum RegType{ REG_BINARY=0x0003, REG_DWORD=0x0004, REG_MULTI_SZ=0x0007, REG_SZ=0x0001}</param>
        public static byte[] QueryRegValue(string keyName, string subKeyName, string valueName, RegType expectedType)
        {
            byte[] retValue = new byte[0];
            byte[] buf = new byte[0x100];
            uint type = 0x7;
            int keyValueLen = buf.Length;
            UIntPtr hKey = TransferKeyName(keyName);
            IntPtr phKey = IntPtr.Zero;
            int isKeyWOW64 = KEY_QUERY_VALUE;
            if (Wow64.Is64bitOS && (!Wow64.IsWow64RedirectionEnabled))
                isKeyWOW64 = KEY_ALL_WOW64;

            // The type check runs before the host check, so both paths enforce it, and it opens
            // the key separately. GetRegValueType falls back to STRING for unreadable values
            // outside ComputerPreferences. So expecting STRING for a missing value passes, and the
            // read below then returns null or an empty array.
            if (expectedType != GetRegValueType(keyName, subKeyName, valueName))
                throw new Exception("The type is not matched");
            if (!Wow64.IsWindowsHost)
                return QueryRegValueByRegistry(keyName, subKeyName, valueName);

            if (RegOpenKeyExA(hKey, subKeyName, 0, isKeyWOW64, out phKey) == 0u)
            {
                try
                {
                    uint rc = RegQueryValueExA(phKey, valueName, 0, ref type, buf, ref keyValueLen);
                    // On ERROR_MORE_DATA, keyValueLen holds the needed size, so the buffer is
                    // reallocated and the value read once more. A 300-byte value, for example,
                    // gets a 300-byte buffer on the second call.
                    if (rc == ERROR_MORE_DATA)
                    {
                        buf = new byte[keyValueLen];
                        rc = RegQueryValueExA(phKey, valueName, 0, ref type, buf, ref keyValueLen);
                    }
                    if (rc == 0u)
                    {
                        // Copies exactly the reported length out of the larger buffer. The method
                        // returns this copy on success and null when the query fails. It returns
                        // the initial empty array when the key cannot be opened or the query
                        // throws.
                        retValue = new byte[keyValueLen];
                        Array.Copy(buf, 0, retValue, 0, keyValueLen);
                    }
                    else
                        retValue = null;
                }
                catch (Exception ee)
                {
                    logger.Logger.Log(Level.WARNING, "RegQueryValueExA exception: " + ee.Message);
                }
                finally
                {
                    RegCloseKey(phKey);
                }
            }

            return retValue;
        }

        public static string QueryRegValueType(string keyName, string subKeyName, string valueName)
        {
            // The managed path reports the CLR type name of the value. That matches the names
            // below for the four mapped kinds but can give others, such as "Int64" for a REG_QWORD
            // value.
            if (!Wow64.IsWindowsHost)
                return GetValueTypeNameByRegistry(keyName, subKeyName, valueName);
            string type = "";
            byte[] retValue = new byte[0];
            byte[] buf = new byte[0x100];
            uint regType = 0;
            int keyValueLen = buf.Length;
            UIntPtr hKey = TransferKeyName(keyName);
            IntPtr phKey = IntPtr.Zero;
            int isKeyWOW64 = KEY_QUERY_VALUE;
            if (Wow64.Is64bitOS && (!Wow64.IsWow64RedirectionEnabled))
                isKeyWOW64 = KEY_ALL_WOW64;

            if (RegOpenKeyExA(hKey, subKeyName, 0, isKeyWOW64, out phKey) == 0u)
            {
                try
                {
                    if (RegQueryValueExA(phKey, valueName, 0, ref regType, buf, ref keyValueLen) == 0u)
                    {
                        // Codes 1, 3, 4 and 7 are REG_SZ, REG_BINARY, REG_DWORD and REG_MULTI_SZ,
                        // mapped to the matching CLR type names. Any other code, a failed open or
                        // query, or a value over 256 bytes gives "".
                        switch (regType)
                        {
                            case 0x0001:
                                type = "String";
                                break;
                            case 0x0003:
                                type = "Byte[]";
                                break;
                            case 0x0004:
                                type = "Int32";
                                break;
                            case 0x0007:
                                type = "String[]";
                                break;
                            default:
                                type = "";
                                break;
                        }
                    }
                }
                catch (Exception ee)
                {
                    logger.Logger.Log(Level.WARNING, "RegQueryValueExA exception: " + ee.Message);
                }
                finally
                {
                    RegCloseKey(phKey);
                }
            }
            return type;
        }

        /// <summary>
        /// Managed-only check that ignores the WOW64 view flag. Value names compare
        /// case-insensitively via ToLower, and a missing sub key gives false.
        /// </summary>
        public bool ExistsValueName(string root, string key, string name)
        {
            RegistryKey rootKey = GetRegistryKeyObject(root);
            RegistryKey subKey = rootKey.OpenSubKey(key);
            if (subKey == null)
                return false;
            string[] names = subKey.GetValueNames();
            if (names != null)
            {
                foreach (string n in names)
                    if (n.ToLower() == name.ToLower())
                        return true;
            }
            return false;
        }
        #endregion

        #region Reads through Microsoft.Win32.Registry where Advapi32 is missing
        /// <summary>
        /// Opens the sub key for reading, or returns null when it is not there.
        /// With keepOpen the caller closes the key; otherwise it is closed here.
        /// </summary>
        private static RegistryKey OpenSubKeyByRegistry(string keyName, string subKeyName, bool keepOpen)
        {
            try
            {
                // GetRegistryKeyObject is an instance method, so a new Wow64RegistryKey is made
                // just to resolve the root.
                RegistryKey key = new Wow64RegistryKey().GetRegistryKeyObject(keyName).OpenSubKey(subKeyName);
                // Without keepOpen the key is closed before it is returned, so such a caller may
                // only test it against null.
                if (key != null && !keepOpen)
                    key.Close();
                return key;
            }
            catch (Exception ee)
            {
                // Exceptions from opening are logged and turned into null, the same result as a
                // missing key.
                logger.Logger.Log(Level.WARNING, "OpenSubKey exception: " + ee.Message);
                return null;
            }
        }

        /// <summary>
        /// The value as Microsoft.Win32.Registry returns it, or null when the key or the value is not there.
        /// </summary>
        private static object GetValueByRegistry(string keyName, string subKeyName, string valueName)
        {
            // Requests the key left open, then closes it in finally once GetValue has run;
            // GetValue returns null for a missing value.
            RegistryKey key = OpenSubKeyByRegistry(keyName, subKeyName, true);
            if (key == null)
                return null;
            try
            {
                return key.GetValue(valueName);
            }
            finally
            {
                key.Close();
            }
        }

        /// <summary>
        /// The names QueryRegValueType gives: String, Byte[], Int32, String[], or "" when the value is not there.
        /// </summary>
        private static string GetValueTypeNameByRegistry(string keyName, string subKeyName, string valueName)
        {
            object value = GetValueByRegistry(keyName, subKeyName, valueName);
            return value == null ? "" : value.GetType().Name;
        }

        /// <summary>
        /// The registry type of the value, with the same answer as GetRegValueType when it can not be read.
        /// </summary>
        private static RegType GetRegValueTypeByRegistry(string keyName, string subKeyName, string valueName)
        {
            object value = GetValueByRegistry(keyName, subKeyName, valueName);
            // Checks follow the CLR type GetValue returns. A missing value, or a type outside
            // these four such as long, falls to the same ComputerPreferences/STRING fallback as
            // the native path.
            if (value is string)
                return RegType.STRING;
            if (value is byte[])
                return RegType.BYTEARRAY;
            if (value is int)
                return RegType.INT32;
            if (value is string[])
                return RegType.STRINGARRAY;
            if (GetRegistryValueLevel(keyName, subKeyName) == RegistryLevel.ComputerPreferences)
                return RegType.UNKNOWN;
            return RegType.STRING;
        }

        /// <summary>
        /// The bytes RegQueryValueExA gives: ANSI string ended by NUL, 4 byte DWORD,
        /// NUL separated strings ended by two NULs, raw bytes.
        /// </summary>
        private static byte[] QueryRegValueByRegistry(string keyName, string subKeyName, string valueName)
        {
            object value = GetValueByRegistry(keyName, subKeyName, valueName);
            // A missing value mirrors the native results: null when the key opens but lacks the
            // value, and an empty array when the key itself cannot be opened.
            if (value == null)
                return OpenSubKeyByRegistry(keyName, subKeyName, false) == null ? new byte[0] : null;
            if (value is byte[])
                return (byte[])value;
            // BitConverter gives the 4 bytes in machine byte order, the layout a native REG_DWORD
            // read returns.
            if (value is int)
                return BitConverter.GetBytes((int)value);
            // Example: {"a","b"} becomes "a\0b\0\0", then is encoded with Encoding.Default.
            if (value is string[])
                return Encoding.Default.GetBytes(String.Join("\0", (string[])value) + "\0\0");
            // Any other value, such as a string or a long, is converted with ToString and given
            // one terminating NUL.
            return Encoding.Default.GetBytes(value.ToString() + "\0");
        }
        #endregion

    }
}
