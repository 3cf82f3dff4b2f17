// Stand-in for the Godot engine: its one stand-in-only entry, StandIn.Boot, which starts a project as
// the engine does (project.godot, the user folder, the autoloads in order, the main scene), and the
// record of errors the engine caught in the game's callbacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Godot
{
    public static class StandIn
    {
        private static readonly List<string> CaughtErrors = new();

        /// <summary>Exceptions the engine caught in the game's callbacks since the last boot.</summary>
        public static IReadOnlyList<string> Errors
        {
            get
            {
                lock (CaughtErrors)
                {
                    return CaughtErrors.ToList();
                }
            }
        }

        /// <summary>Runs a callback of the game as the engine does: an exception is printed and kept, not thrown.</summary>
        internal static void Guard(string where, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                lock (CaughtErrors)
                {
                    CaughtErrors.Add($"{where}: {e}");
                }

                Console.Error.WriteLine($"ERROR: unhandled exception in {where}: {e}");
            }
        }

        internal static void SceneChanged(string path)
        {
            Console.Out.WriteLine($"[stand-in] scene changed to {path}");
        }

        /// <summary>
        /// Starts the project in projectDir as Godot would: reads project.godot, sets res:// and user://
        /// (under $XDG_DATA_HOME, else ~/.local/share), reports os (default: this machine's) from
        /// OS.GetName, adds the autoloads in order to a new tree and opens scene (default: the main one).
        /// </summary>
        public static SceneTree Boot(string projectDir, string scene = null, string os = null)
        {
            SceneTree.ResetQueues();
            lock (ResourceLoader.Cache)
            {
                ResourceLoader.Cache.Clear();
            }

            lock (CaughtErrors)
            {
                CaughtErrors.Clear();
            }

            lock (ENetMultiplayerPeer.Servers)
            {
                ENetMultiplayerPeer.Servers.Clear();
            }

            Input.Reset();
            Time.Reset();
            TranslationServer.Reset();
            ScriptClasses.Reset();
            ProjectSettings.Settings.Clear();
            OS.Name = os;

            var res = Path.GetFullPath(projectDir);
            ProjectSettings.ResPath = res;
            var autoloads = ReadProject(Path.Combine(res, "project.godot"));
            var name = (string)ProjectSettings.GetSetting("application/config/name", "");
            if (name.Length == 0)
            {
                // Godot's own folder for a project without a name.
                name = "[unnamed project]";
            }

            var data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(data))
            {
                data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            }

            ProjectSettings.UserPath = Path.Combine(data, "godot", "app_userdata", name);
            Directory.CreateDirectory(ProjectSettings.UserPath);
            AudioServer.Reset(ReadBuses(Path.Combine(res, "default_bus_layout.tres")));

            var tree = new SceneTree();
            SceneTree.Main = tree;
            foreach (var (autoload, path) in autoloads)
            {
                Node node;
                if (path.EndsWith(".tscn"))
                {
                    node = ResourceLoader.Load<PackedScene>(path).Instantiate();
                }
                else
                {
                    var type = ScriptClasses.Find(Path.GetFileNameWithoutExtension(path), path)
                               ?? throw new InvalidOperationException($"No class for autoload {autoload} ({path})");
                    node = (Node)Activator.CreateInstance(type);
                }

                node.Name = autoload;
                tree.Root.AddChild(node);
            }

            var main = scene ?? (string)ProjectSettings.GetSetting("application/run/main_scene", "");
            var packed = ResourceLoader.Load<PackedScene>(main);
            SceneChanged(main);
            tree.SetScene(packed.Instantiate());
            return tree;
        }

        /// <summary>Reads project.godot's settings; returns the autoloads in their order.</summary>
        private static List<(string Name, string Path)> ReadProject(string file)
        {
            var project = new ConfigFile();
            project.Load(file);
            foreach (var section in project.GetSections())
            {
                foreach (var key in project.GetSectionKeys(section))
                {
                    ProjectSettings.Settings[section + "/" + key] = project.GetValue(section, key);
                }
            }

            return project.GetSectionKeys("autoload")
                .Select(key => (key, ((string)project.GetValue("autoload", key)).TrimStart('*')))
                .ToList();
        }

        private static IEnumerable<string> ReadBuses(string file)
        {
            if (!File.Exists(file))
            {
                return Enumerable.Empty<string>();
            }

            return File.ReadAllLines(file)
                .Select(l => l.Trim())
                .Where(l => l.StartsWith("bus/") && l.Contains("/name"))
                .Select(l => ((string)ConfigFile.Parse(l[(l.IndexOf('=') + 1)..].Trim())));
        }
    }
}
