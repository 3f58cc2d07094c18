/*
 * Reads and writes the values of an .ini file through the Windows profile API.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Ini
{
    public class IniFile
    {
        private readonly string path;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern bool WritePrivateProfileString(string section, string key, string value, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder value, int size, string filePath);

        public IniFile(string path)
        {
            this.path = path;
        }

        public void IniWriteValue(string section, string key, string value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            WritePrivateProfileString(section, key, value, path);
        }

        /// <summary>
        /// Returns the value of key in section, or "" where nothing is set.
        /// </summary>
        public string IniReadValue(string section, string key)
        {
            StringBuilder value = new StringBuilder(255);
            GetPrivateProfileString(section, key, "", value, value.Capacity, path);
            return value.ToString();
        }
    }
}
