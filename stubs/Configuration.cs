// Stand-in for the host payroll system's configuration classes, which can't be had here. Only the
// members UploadPZ calls: local ini values from the program's base folder, and config values from
// environment variables named like the element.
using System;
using System.IO;

namespace Addison.Configuration
{
    public enum KnownConfigElement
    {
        eServerDataPath
    }

    public static class ConfigValues
    {
        public static string GetConfigValue(KnownConfigElement element)
        {
            return Environment.GetEnvironmentVariable(element.ToString());
        }
    }

    public static class IniAccess
    {
        public static int GetLokalenWert(string section, string key, int defaultValue, string file, bool unused)
        {
            int wert;
            return int.TryParse(GetLokaleEinstellung(section, key, null, file, unused), out wert) ? wert : defaultValue;
        }

        public static string GetLokaleEinstellung(string section, string key, string defaultValue, string file, bool unused)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            if (!File.Exists(path))
                return defaultValue;

            var current = String.Empty;
            foreach (var line in File.ReadAllLines(path))
            {
                var text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                    current = text.Substring(1, text.Length - 2).Trim();
                else if (text.Contains("=") && String.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(text.Substring(0, text.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return text.Substring(text.IndexOf('=') + 1).Trim();
            }
            return defaultValue;
        }
    }
}
