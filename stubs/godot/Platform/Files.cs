// Stand-in for the Godot engine: FileAccess, DirAccess and ConfigFile over System.IO, and the
// project's settings and paths (res:// is the project folder, user:// the Linux user data folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Godot
{
    public static class ProjectSettings
    {
        internal static string ResPath = "";
        internal static string UserPath = "";
        internal static readonly Dictionary<string, Variant> Settings = new();

        public static string GlobalizePath(string path)
        {
            // GodotSharp hands a null string to the engine as "".
            path ??= "";
            if (path.StartsWith("res://"))
            {
                return Path.Combine(ResPath, path["res://".Length..]);
            }

            if (path.StartsWith("user://"))
            {
                return Path.Combine(UserPath, path["user://".Length..]);
            }

            return path;
        }

        public static Variant GetSetting(string name, Variant defaultValue = default) =>
            Settings.TryGetValue(name, out var value) ? value : defaultValue;

        public static void SetSetting(string name, Variant value) => Settings[name] = value;
    }

    public partial class FileAccess : RefCounted, IDisposable
    {
        [Flags]
        public enum ModeFlags : long
        {
            Read = 1,
            Write = 2,
            ReadWrite = 3,
            WriteRead = 7,
        }

        private FileStream _stream;
        private readonly string _path;

        private FileAccess(FileStream stream, string path)
        {
            _stream = stream;
            _path = path;
        }

        public FileAccess()
        {
        }

        /// <summary>Null when the file can't be opened (missing for reading, no folder for writing).</summary>
        public static FileAccess Open(string path, ModeFlags flags)
        {
            var real = ProjectSettings.GlobalizePath(path);
            try
            {
                var stream = flags switch
                {
                    ModeFlags.Read => new FileStream(real, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite),
                    ModeFlags.Write => new FileStream(real, FileMode.Create, System.IO.FileAccess.Write, FileShare.ReadWrite),
                    ModeFlags.ReadWrite => new FileStream(real, FileMode.Open, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite),
                    _ => new FileStream(real, FileMode.Create, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite),
                };
                return new FileAccess(stream, path);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                return null;
            }
        }

        public static bool FileExists(string path) => File.Exists(ProjectSettings.GlobalizePath(path));

        public string GetPath() => _path;

        public bool StoreString(string @string)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(@string);
                _stream.Write(bytes, 0, bytes.Length);
                return true;
            }
            catch (Exception e) when (e is IOException or NotSupportedException or ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// This leaves the read position at the end of the file, whereas Godot's get_as_text puts
        /// it back where it was.
        /// </summary>
        public string GetAsText(bool skipCr = false)
        {
            _stream.Position = 0;
            using var reader = new StreamReader(_stream, Encoding.UTF8, true, 4096, leaveOpen: true);
            var text = reader.ReadToEnd();
            return skipCr ? text.Replace("\r", "") : text;
        }

        public void Flush() => _stream?.Flush();

        public void Close()
        {
            _stream?.Dispose();
            _stream = null;
        }

        public new void Dispose() => Close();
    }

    public partial class DirAccess : RefCounted, IDisposable
    {
        private readonly string _real;
        private List<(string Name, bool Dir)> _entries;
        private int _index;
        private bool _currentIsDir;

        private DirAccess(string real)
        {
            _real = real;
        }

        public DirAccess()
        {
        }

        public static DirAccess Open(string path)
        {
            var real = ProjectSettings.GlobalizePath(path);
            return Directory.Exists(real) ? new DirAccess(real) : null;
        }

        /// <summary>Lists the folder's entries without "." and "..".</summary>
        public Error ListDirBegin()
        {
            // Entries come out sorted by name and include hidden ones; Godot gives no set order
            // and skips hidden entries unless asked.
            _entries = Directory.GetDirectories(_real).Select(d => (Path.GetFileName(d), true))
                .Concat(Directory.GetFiles(_real).Select(f => (Path.GetFileName(f), false)))
                .OrderBy(e => e.Item1, StringComparer.Ordinal)
                .ToList();
            _index = 0;
            return Error.Ok;
        }

        /// <summary>The next entry's name, "" once there are no more.</summary>
        public string GetNext()
        {
            if (_entries == null || _index >= _entries.Count)
            {
                _currentIsDir = false;
                return "";
            }

            var entry = _entries[_index++];
            _currentIsDir = entry.Dir;
            return entry.Name;
        }

        public bool CurrentIsDir() => _currentIsDir;

        public void ListDirEnd()
        {
            _entries = null;
        }

        public bool FileExists(string path) => File.Exists(Path.Combine(_real, path));

        public new void Dispose()
        {
        }
    }

    /// <summary>Godot's ConfigFile: sections of keys whose values are Variants, saved as text.</summary>
    public partial class ConfigFile : RefCounted
    {
        private readonly Dictionary<string, Dictionary<string, Variant>> _sections = new();

        public void SetValue(string section, string key, Variant value)
        {
            if (!_sections.TryGetValue(section, out var keys))
            {
                _sections[section] = keys = new Dictionary<string, Variant>();
            }

            keys[key] = value;
        }

        /// <summary>
        /// A missing key gives the default silently here; Godot also raises an error when no
        /// default is passed.
        /// </summary>
        public Variant GetValue(string section, string key, Variant @default = default) =>
            _sections.TryGetValue(section, out var keys) && keys.TryGetValue(key, out var value) ? value : @default;

        public Error Save(string path)
        {
            var text = new StringBuilder();
            foreach (var (section, keys) in _sections)
            {
                text.Append('[').Append(section).Append("]\n\n");
                foreach (var (key, value) in keys)
                {
                    text.Append(key).Append('=').Append(Format(value.Obj)).Append('\n');
                }

                text.Append('\n');
            }

            try
            {
                File.WriteAllText(ProjectSettings.GlobalizePath(path), text.ToString());
                return Error.Ok;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                return Error.FileCantWrite;
            }
        }

        public Error Load(string path)
        {
            var real = ProjectSettings.GlobalizePath(path);
            if (!File.Exists(real))
            {
                return Error.FileNotFound;
            }

            _sections.Clear();
            var section = "";
            var lines = File.ReadAllLines(real);
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith(';'))
                {
                    continue;
                }

                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line[1..^1];
                    continue;
                }

                var eq = line.IndexOf('=');
                if (eq < 0)
                {
                    return Error.ParseError;
                }

                var value = line[(eq + 1)..].Trim();
                // A value spread over lines ({...} or [...]) is kept as its text.
                while (Open(value) && i + 1 < lines.Length)
                {
                    value += "\n" + lines[++i];
                }

                SetValue(section, line[..eq].Trim(), Parse(value));
            }

            return Error.Ok;
        }

        public string[] GetSections() => _sections.Keys.ToArray();

        public string[] GetSectionKeys(string section) =>
            _sections.TryGetValue(section, out var keys) ? keys.Keys.ToArray() : System.Array.Empty<string>();

        private static bool Open(string value) => (value.StartsWith('{') || value.StartsWith('['))
            && value.Count(c => c is '{' or '[') > value.Count(c => c is '}' or ']');

        private static string Format(object value) => value switch
        {
            null => "null",
            bool b => b ? "true" : "false",
            string s => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"",
            StringName s => "&\"" + s + "\"",
            float or double => ((IFormattable)value).ToString(value is double d && d == Math.Floor(d) ? "0.0" : "R", CultureInfo.InvariantCulture),
            Enum e => Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => "\"" + value + "\"",
        };

        internal static Variant Parse(string text)
        {
            if (text == "true" || text == "false")
            {
                return text == "true";
            }

            // A &"..." StringName comes back as a plain string, and arrays, dictionaries and
            // constructors such as Vector2(1, 2) stay text, where Godot parses them into their
            // types.
            if (text.StartsWith("&\"") || text.StartsWith('"'))
            {
                var start = text.IndexOf('"') + 1;
                return text[start..^1].Replace("\\\"", "\"").Replace("\\\\", "\\");
            }

            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l))
            {
                return l;
            }

            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
            {
                return d;
            }

            return text;
        }
    }
}
