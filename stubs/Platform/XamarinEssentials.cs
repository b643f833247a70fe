// Stand-in for Xamarin.Essentials (Preferences and FileSystem.AppDataDirectory).
using System.Collections.Generic;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        // Settable by the device program.
        public static string AppDataDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "gapp-data", "files");
    }

    /// <summary>
    /// Keeps key=value lines in preferences.txt, reading the whole file on every Get and rewriting
    /// it on every Set, instead of using the platform's shared preferences.
    /// </summary>
    public static class Preferences
    {
        static readonly object s_lock = new object();

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.txt");

        public static string Get(string key, string defaultValue)
        {
            lock (s_lock)
            {
                return Read().TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        public static void Set(string key, string value)
        {
            lock (s_lock)
            {
                Dictionary<string, string> values = Read();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                Directory.CreateDirectory(FileSystem.AppDataDirectory);
                List<string> lines = new List<string>();
                foreach (KeyValuePair<string, string> pair in values)
                {
                    lines.Add(pair.Key + "=" + pair.Value);
                }
                File.WriteAllLines(FilePath, lines);
            }
        }

        static Dictionary<string, string> Read()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (File.Exists(FilePath))
            {
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                    {
                        values[line.Substring(0, equals)] = line.Substring(equals + 1);
                    }
                }
            }
            return values;
        }
    }
}
