// Stand-in for the Godot engine: OS, Time, Input and input events, the audio buses, translation,
// and GD's printing and random numbers. Time counts the frames' time, not the wall clock; the
// gravity sensor reads zero unless a test, playing the device, sets it; vibration does nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Godot
{
    /// <summary>
    /// Holds the engine's global state in static fields, which the Reset methods put back to a
    /// start state. Input's action table and GD's random source are locked, so other threads may
    /// press actions or draw numbers.
    /// </summary>
    public static class OS
    {
        internal static string Name;

        public static string GetName() => Name ?? HostName();

        internal static string HostName() =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Windows"
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "macOS"
            : "Linux";
    }

    public static class Time
    {
        private static double _msec;

        internal static void Advance(double delta) => _msec += delta * 1000.0;

        internal static void Reset() => _msec = 0;

        public static ulong GetTicksMsec() => (ulong)_msec;
    }

    public partial class InputEvent : Resource
    {
        public virtual bool IsActionPressed(StringName action, bool allowEcho = false, bool exactMatch = false) => false;

        public virtual bool IsActionReleased(StringName action, bool exactMatch = false) => false;

        public virtual bool IsAction(StringName action, bool exactMatch = false) => false;

        public virtual bool IsPressed() => false;
    }

    public partial class InputEventAction : InputEvent
    {
        public StringName Action { get; set; } = "";
        public bool Pressed { get; set; }
        public float Strength { get; set; } = 1;

        public override bool IsActionPressed(StringName action, bool allowEcho = false, bool exactMatch = false) => Pressed && Action == action;

        public override bool IsActionReleased(StringName action, bool exactMatch = false) => !Pressed && Action == action;

        public override bool IsAction(StringName action, bool exactMatch = false) => Action == action;

        public override bool IsPressed() => Pressed;
    }

    public partial class InputEventScreenTouch : InputEvent
    {
        public bool Pressed { get; set; }

        public override bool IsPressed() => Pressed;
    }

    public static class Input
    {
        private static readonly Dictionary<StringName, float> Actions = new();
        private static Vector3 _gravity;

        internal static void Reset()
        {
            lock (Actions)
            {
                Actions.Clear();
            }

            _gravity = Vector3.Zero;
        }

        /// <summary>
        /// This reports any name that was pressed; Godot checks the action against the input map
        /// and prints an error for an unknown one.
        /// </summary>
        public static bool IsActionPressed(StringName action, bool exactMatch = false)
        {
            lock (Actions)
            {
                return Actions.ContainsKey(action);
            }
        }

        public static void ActionPress(StringName action, float strength = 1)
        {
            lock (Actions)
            {
                Actions[action] = strength;
            }
        }

        public static void ActionRelease(StringName action)
        {
            lock (Actions)
            {
                Actions.Remove(action);
            }
        }

        /// <summary>Feeds an event to the game as the engine would: action state, then every node's _Input.</summary>
        public static void ParseInputEvent(InputEvent @event)
        {
            if (@event is InputEventAction action)
            {
                if (action.Pressed)
                {
                    ActionPress(action.Action, action.Strength);
                }
                else
                {
                    ActionRelease(action.Action);
                }
            }

            var tree = SceneTree.Main;
            if (tree == null)
            {
                return;
            }

            // Only _Input runs, during this call, on every live node inside the tree that can
            // process, in reverse of Walk's order; Godot stops once a node marks the event handled
            // and goes on to _UnhandledInput.
            foreach (var node in tree.Root.Walk().Reverse().ToList())
            {
                if (!node.Freed && node.IsInsideTree() && node.CanProcess())
                {
                    StandIn.Guard($"{node.Name}._Input", () => node._Input(@event));
                }
            }
        }

        public static Vector3 GetGravity() => _gravity;

        /// <summary>Stand-in only: a test playing the device sets what the gravity sensor reads.</summary>
        public static void StandInSetGravity(Vector3 gravity) => _gravity = gravity;

        public static void VibrateHandheld(int durationMs = 500, float amplitude = -1)
        {
        }
    }

    public static class AudioServer
    {
        private static readonly List<(string Name, bool Mute)> Buses = new();

        internal static void Reset(IEnumerable<string> names)
        {
            Buses.Clear();
            Buses.Add(("Master", false));
            Buses.AddRange(names.Where(n => n != "Master").Select(n => (n, false)));
        }

        public static int GetBusIndex(StringName busName) => Buses.FindIndex(b => b.Name == busName);

        public static void SetBusMute(int busIdx, bool enable)
        {
            if (busIdx < 0 || busIdx >= Buses.Count)
            {
                GD.PushError($"AudioServer: bus index {busIdx} out of range.");
                return;
            }

            Buses[busIdx] = (Buses[busIdx].Name, enable);
        }

        public static bool IsBusMute(int busIdx) => busIdx >= 0 && busIdx < Buses.Count && Buses[busIdx].Mute;
    }

    public static class TranslationServer
    {
        private static string _locale = "en";

        internal static void Reset() => _locale = "en";

        public static void SetLocale(string locale) => _locale = locale;

        public static string GetLocale() => _locale;

        /// <summary>No translation files ship, so a key translates to itself.</summary>
        public static StringName Translate(StringName message, StringName context = null) => message;
    }

    public static partial class GD
    {
        private static Random _random = new();

        internal static void Reset() => _random = new Random();

        private static string Join(object[] what) => string.Concat(what.Select(Str));

        private static string Str(object o) => o switch
        {
            null => "<null>",
            bool b => b ? "true" : "false",
            Variant v => v.ToString(),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => o.ToString(),
        };

        public static void Print(string what) => Console.Out.WriteLine(what);

        public static void Print(params object[] what) => Console.Out.WriteLine(Join(what));

        public static void PrintErr(string what) => Console.Error.WriteLine(what);

        public static void PrintErr(params object[] what) => Console.Error.WriteLine(Join(what));

        public static void PushError(string message) => Console.Error.WriteLine("ERROR: " + message);

        public static void PushError(params object[] what) => PushError(Join(what));

        public static void PushWarning(string message) => Console.Error.WriteLine("WARNING: " + message);

        public static void PushWarning(params object[] what) => PushWarning(Join(what));

        public static int RandRange(int from, int to)
        {
            lock (_random)
            {
                return from <= to ? _random.Next(from, to + 1) : _random.Next(to, from + 1);
            }
        }

        public static double RandRange(double from, double to)
        {
            lock (_random)
            {
                return from + _random.NextDouble() * (to - from);
            }
        }
    }

    public static class StringExtensions
    {
        /// <summary>Godot's to_int: the leading integer of the text, 0 when there is none.</summary>
        public static int ToInt(this string instance)
        {
            // Parsing stops at the first character other than a digit, a leading minus or a comma,
            // so "x1y2" gives 0 here, while Godot's to_int drops such characters and gives 12.
            var text = new StringBuilder();
            foreach (var c in instance.Trim())
            {
                if (char.IsDigit(c) || (c == '-' && text.Length == 0))
                {
                    text.Append(c);
                }
                else if (c != ',')
                {
                    break;
                }
            }

            return int.TryParse(text.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }
    }

    public partial class FastNoiseLite : Resource
    {
        public enum NoiseTypeEnum
        {
            Simplex = 0,
            SimplexSmooth = 1,
            Cellular = 2,
            Perlin = 3,
            ValueCubic = 4,
            Value = 5,
        }

        public NoiseTypeEnum NoiseType { get; set; } = NoiseTypeEnum.SimplexSmooth;
        public float Frequency { get; set; } = 0.01f;
        public int Seed { get; set; }

        /// <summary>Smooth value noise in [-1, 1]: random heights at whole steps, eased between.</summary>
        public float GetNoise1D(float x)
        {
            x *= Frequency;
            var i = (int)MathF.Floor(x);
            var t = x - i;
            t = t * t * (3 - 2 * t);
            return Mathf.Lerp(Height(i), Height(i + 1), t);
        }

        private float Height(int i)
        {
            var h = (uint)(i * 374761393 + Seed * 668265263);
            h = (h ^ (h >> 13)) * 1274126177;
            h ^= h >> 16;
            return h / (float)uint.MaxValue * 2f - 1f;
        }
    }
}
