// A stand-in for the Windows registry's Registry.CurrentUser and RegistryKey, built into Ward's
// assembly where the system is not Windows, since .NET's registry throws
// PlatformNotSupportedException there. It holds only what Ward calls, and keeps every value as text
// in one file under the user's home, ~/.ward-registry, a line each: key, name and value, split by
// tabs. So the values last between runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Microsoft.Win32
{
    public static class Registry
    {
        public static readonly RegistryKey CurrentUser = new RegistryKey("HKEY_CURRENT_USER");
    }

    public class RegistryKey
    {
        readonly string path;

        internal RegistryKey(string path)
        {
            this.path = path;
        }

        static string file
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ward-registry"); }
        }

        /// <summary>
        /// Keys are named with backslashes or slashes, as "Software\Maker\Debug\".
        /// </summary>
        public RegistryKey CreateSubKey(string subkey)
        {
            return new RegistryKey(path + "\\" + subkey.Replace('/', '\\').Trim('\\'));
        }

        public object GetValue(string name, object defaultValue = null)
        {
            string value;
            return load().TryGetValue(path + "\t" + name, out value) ? value : defaultValue;
        }

        public void SetValue(string name, object value)
        {
            Dictionary<string, string> values = load();
            values[path + "\t" + name] = Convert.ToString(value, CultureInfo.InvariantCulture);
            File.WriteAllLines(file, values.Select(kv => kv.Key + "\t" + kv.Value));
        }

        static Dictionary<string, string> load()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (File.Exists(file))
                foreach (string line in File.ReadAllLines(file))
                {
                    int split = line.LastIndexOf('\t');
                    if (split > 0)
                        values[line.Substring(0, split)] = line.Substring(split + 1);
                }
            return values;
        }
    }
}
