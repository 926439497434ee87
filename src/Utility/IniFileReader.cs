/*
 * Finds one key's value by reading the whole INI file again on every call and tracking the current
 * [section] header line by line. Names compare case-insensitively, and the first match wins.
 */
using System;
using System.IO;

namespace Utility
{
    /// <summary>
    /// INI 文件读取
    /// </summary>
    public class IniFileReader
    {
        /// <summary>
        /// 读取指定节中的键值，找不到时返回空字符串
        /// </summary>
        public static string ReadKey(string fileName, string section, string key)
        {
            if (!File.Exists(fileName))
                return string.Empty;
            // This stays null until the first header, so keys above any header match only when
            // section is null.
            string current = null;
            foreach (string raw in File.ReadAllLines(fileName))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                // pos > 0 skips lines that start with '='. The value is everything after the first
                // '=', so "a = b=c" gives "b=c".
                int pos = line.IndexOf('=');
                if (pos > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, pos).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(pos + 1).Trim();
            }
            return string.Empty;
        }
    }
}
