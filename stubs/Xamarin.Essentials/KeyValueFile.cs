// Part of the stand-in for Xamarin.Essentials (Preferences, SecureStorage): on the phone the platform keeps these
// values; here each store is a plain text file in the app data folder, one "key<TAB>value" line per entry.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Xamarin.Essentials
{
    internal class KeyValueFile
    {
        readonly string mFileName;
        readonly object mLock = new object();

        public KeyValueFile(string fileName)
        {
            mFileName = fileName;
        }

        string FilePath => Path.Combine(FileSystem.AppDataDirectory, mFileName);

        public string Get(string key)
        {
            lock (mLock)
            {
                return Read().TryGetValue(key, out var value) ? value : null;
            }
        }

        public bool ContainsKey(string key)
        {
            lock (mLock)
            {
                return Read().ContainsKey(key);
            }
        }

        public void Set(string key, string value)
        {
            lock (mLock)
            {
                var values = Read();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Write(values);
            }
        }

        public bool Remove(string key)
        {
            lock (mLock)
            {
                var values = Read();
                var removed = values.Remove(key);
                Write(values);
                return removed;
            }
        }

        public void Clear()
        {
            lock (mLock)
            {
                Write(new Dictionary<string, string>());
            }
        }

        Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            var path = FilePath;
            if (!File.Exists(path))
                return values;

            foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
            {
                var tab = line.IndexOf('\t');
                if (tab < 0)
                    continue;
                values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
            }
            return values;
        }

        void Write(Dictionary<string, string> values)
        {
            var lines = new List<string>();
            foreach (var pair in values)
                lines.Add(Escape(pair.Key) + "\t" + Escape(pair.Value));
            File.WriteAllLines(FilePath, lines, new UTF8Encoding(false));
        }

        static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        static string Unescape(string text)
        {
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    i++;
                    switch (text[i])
                    {
                        case 't': sb.Append('\t'); break;
                        case 'r': sb.Append('\r'); break;
                        case 'n': sb.Append('\n'); break;
                        default: sb.Append(text[i]); break;
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
