/*
 * Reads, writes and deletes registry values named by one backslash path whose first part is a root
 * key. OpenKey splits that path into root, subkey path and value name. Each public method then
 * acts on that one value. Binary data goes out and comes in as hex text without separators, and
 * any other value type is read back through Convert.ToString.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ZalroRio
{
    /// <summary>
    /// Registry values by full name as scripts write them (HKCU\Software\...\Name); REG_DWORD comes
    /// back in decimal, REG_BINARY in hex.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("SystematicCOM.Registry")]
    [Guid("E5CB71A2-CC57-439C-8995-0D81D9429A34")]
    [ComDefaultInterface(typeof(IRegistry))]
    public class Registry : IRegistry
    {
        public string RegRead(string name)
        {
            string valueName;
            using (var key = OpenKey(name, false, out valueName))
            {
                // A missing key and a missing value both end in the same ZalroRioException.
                var value = key == null ? null : key.GetValue(valueName);
                if (value == null)
                    throw new ZalroRioException("Registry value not found: " + name);
                var bytes = value as byte[];
                // Example: bytes 0x0A, 0xFF become "0AFF", and a DWORD of 5 becomes "5".
                return bytes != null ? BitConverter.ToString(bytes).Replace("-", string.Empty) : Convert.ToString(value);
            }
        }

        public void RegWrite(string name, string value, string type)
        {
            string valueName;
            using (var key = OpenKey(name, true, out valueName))
            {
                // The type name must match exactly, in upper case. OpenKey has already created any
                // missing keys on the path before an unknown type throws.
                switch (type)
                {
                    case "REG_SZ":
                        key.SetValue(valueName, value, RegistryValueKind.String);
                        break;
                    case "REG_EXPAND_SZ":
                        key.SetValue(valueName, value, RegistryValueKind.ExpandString);
                        break;
                    case "REG_DWORD":
                        // Convert.ToInt32 takes decimal text. Text that is not a number, or that
                        // lies outside Int32, throws here.
                        key.SetValue(valueName, Convert.ToInt32(value), RegistryValueKind.DWord);
                        break;
                    case "REG_BINARY":
                        // Hex text is read two characters at a time, so "0AFF" gives 0x0A, 0xFF.
                        // With an odd length, the integer division drops the last character.
                        key.SetValue(valueName, Enumerable.Range(0, value.Length / 2).Select(i => Convert.ToByte(value.Substring(i * 2, 2), 16)).ToArray(), RegistryValueKind.Binary);
                        break;
                    default:
                        throw new ZalroRioException("Unknown registry value type: " + type);
                }
            }
        }

        public void RegDelete(string name)
        {
            string valueName;
            using (var key = OpenKey(name, true, out valueName))
            {
                // This overload of DeleteValue throws when the value does not exist. OpenKey has
                // opened the key writable, creating it first if it was absent.
                key.DeleteValue(valueName);
            }
        }

        private static RegistryKey OpenKey(string name, bool writable, out string valueName)
        {
            // Example: "HKCU\Software\App\Size" splits into HKCU, Software, App and Size, giving
            // root CurrentUser, path Software\App and value name Size.
            var parts = name.Split('\\');
            RegistryKey root;
            // Root names match case-insensitively, in short or long form.
            switch (parts[0].ToUpperInvariant())
            {
                case "HKCU":
                case "HKEY_CURRENT_USER":
                    root = Microsoft.Win32.Registry.CurrentUser;
                    break;
                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    root = Microsoft.Win32.Registry.LocalMachine;
                    break;
                case "HKCR":
                case "HKEY_CLASSES_ROOT":
                    root = Microsoft.Win32.Registry.ClassesRoot;
                    break;
                case "HKU":
                case "HKEY_USERS":
                    root = Microsoft.Win32.Registry.Users;
                    break;
                case "HKCC":
                case "HKEY_CURRENT_CONFIG":
                    root = Microsoft.Win32.Registry.CurrentConfig;
                    break;
                default:
                    throw new ZalroRioException("Unknown registry root key: " + parts[0]);
            }

            valueName = parts[parts.Length - 1];
            var path = string.Join("\\", parts.Skip(1).Take(parts.Length - 2));
            // Reading opens the key read-only and gives null for a missing key. Writing creates
            // each missing key on the path.
            return writable ? root.CreateSubKey(path) : root.OpenSubKey(path);
        }
    }
}
