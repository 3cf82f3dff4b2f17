// Stand-in for the Godot engine: GodotObject with signals, calls by name, deferred calls and sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ExportAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Delegate)]
    public sealed class SignalAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ToolAttribute : Attribute
    {
    }

    public partial class GodotObject : IDisposable
    {
        public class MethodName
        {
            public static readonly StringName EmitSignal = "emit_signal";
            public static readonly StringName Call = "call";
            public static readonly StringName Free = "free";
        }

        public class SignalName
        {
        }

        public class PropertyName
        {
        }

        public enum ConnectFlags : long
        {
            Deferred = 1,
            Persist = 2,
            OneShot = 4,
            ReferenceCounted = 8,
        }

        private sealed class Connection
        {
            public Callable Callable;
            public uint Flags;
        }

        private readonly Dictionary<StringName, List<Connection>> _connections = new();
        private static ulong _nextId = 1;
        private readonly ulong _id = _nextId++;

        internal volatile bool Freed;

        public ulong GetInstanceId() => _id;

        public static bool IsInstanceValid(GodotObject instance) => instance != null && !instance.Freed;

        public void Dispose()
        {
        }

        /// <summary>
        /// Only marks the object as freed: nothing is destroyed or detached. In Godot the object is
        /// deleted at once and any later use of it is invalid.
        /// </summary>
        public virtual void Free()
        {
            Freed = true;
        }

        /// <summary>
        /// context is ignored, whereas Godot passes it on to the translation lookup.
        /// </summary>
        public string Tr(StringName message, StringName context = null) => TranslationServer.Translate(message);

        public Error Connect(StringName signal, Callable callable, uint flags = 0)
        {
            lock (_connections)
            {
                if (!_connections.TryGetValue(signal, out var list))
                {
                    _connections[signal] = list = new List<Connection>();
                }

                // A repeat connection is refused even with the ReferenceCounted flag, which in
                // Godot counts the extra connection instead.
                if (list.Any(c => c.Callable == callable))
                {
                    return Error.InvalidParameter;
                }

                list.Add(new Connection { Callable = callable, Flags = flags });
                return Error.Ok;
            }
        }

        public void Disconnect(StringName signal, Callable callable)
        {
            lock (_connections)
            {
                if (_connections.TryGetValue(signal, out var list))
                {
                    list.RemoveAll(c => c.Callable == callable);
                }
            }
        }

        /// <summary>Stand-in only: the persistent connections a packed scene keeps.</summary>
        internal IEnumerable<(StringName Signal, Callable Callable, uint Flags)> PersistentConnections()
        {
            lock (_connections)
            {
                return _connections.SelectMany(p => p.Value
                        .Where(c => (c.Flags & (uint)ConnectFlags.Persist) != 0)
                        .Select(c => (p.Key, c.Callable, c.Flags)))
                    .ToList();
            }
        }

        /// <summary>Calls the connections in the order they were made; a failing one is reported, as Godot does.</summary>
        public Error EmitSignal(StringName signal, params Variant[] args)
        {
            if (Freed)
            {
                return Error.Failed;
            }

            List<Connection> snapshot;
            lock (_connections)
            {
                // A signal that was never declared also gives Ok here, whereas Godot returns
                // Unavailable for a signal that does not exist.
                if (!_connections.TryGetValue(signal, out var list) || list.Count == 0)
                {
                    return Error.Ok;
                }

                snapshot = list.ToList();
                list.RemoveAll(c => (c.Flags & (uint)ConnectFlags.OneShot) != 0);
            }

            foreach (var c in snapshot)
            {
                if (c.Callable.TargetFreed)
                {
                    continue;
                }

                if ((c.Flags & (uint)ConnectFlags.Deferred) != 0)
                {
                    var callable = c.Callable;
                    MessageQueue.Push(() => callable.Invoke(args));
                    continue;
                }

                StandIn.Guard($"signal {GetType().Name}.{signal}", () => c.Callable.Invoke(args));
            }

            return Error.Ok;
        }

        public Variant Call(StringName method, params Variant[] args)
        {
            object result = null;
            StandIn.Guard($"call {GetType().Name}.{method}", () => result = Reflect.CallMethod(this, method, args));
            return Variant.Wrap(result);
        }

        public bool HasMethod(StringName method) => Reflect.HasMethod(this, method);

        public Variant CallDeferred(StringName method, params Variant[] args)
        {
            MessageQueue.Push(() =>
            {
                if (!Freed)
                {
                    Reflect.CallMethod(this, method, args);
                }
            });
            return default;
        }

        public void Set(StringName property, Variant value) => Reflect.Set(this, property, value);

        public Variant Get(StringName property) => Reflect.Get(this, property);

        public void SetDeferred(StringName property, Variant value)
        {
            MessageQueue.Push(() =>
            {
                if (!Freed)
                {
                    Reflect.Set(this, property, value);
                }
            });
        }
    }

    public partial class RefCounted : GodotObject
    {
    }

    /// <summary>The engine's queue of deferred calls, flushed at the end of each frame step.</summary>
    internal static class MessageQueue
    {
        private static readonly Queue<Action> Queue = new();

        public static void Push(Action action)
        {
            lock (Queue)
            {
                Queue.Enqueue(action);
            }
        }

        public static void Flush()
        {
            while (true)
            {
                Action next;
                lock (Queue)
                {
                    if (Queue.Count == 0)
                    {
                        return;
                    }

                    next = Queue.Dequeue();
                }

                StandIn.Guard("deferred call", next);
            }
        }

        public static void Clear()
        {
            lock (Queue)
            {
                Queue.Clear();
            }
        }
    }
}
