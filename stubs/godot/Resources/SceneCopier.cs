// Stand-in for the Godot engine: what a scene file would do on instantiation. A packed layout is
// copied (types, names, the engine properties, the [Export] members, persistent connections within
// it); then every [Export] member still null whose type is a GodotObject with a parameterless
// constructor is filled, a node type with a new child node (a script class through its own scene),
// a resource type with a new blank resource: the blank placeholder for a scene not written.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Godot
{
    internal static class ScriptClasses
    {
        private static List<Type> _nodeTypes;

        internal static void Reset() => _nodeTypes = null;

        private static List<Type> NodeTypes => _nodeTypes ??= AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic && a != typeof(Node).Assembly && !a.FullName.StartsWith("System") && !a.FullName.StartsWith("Microsoft"))
            .SelectMany(a =>
            {
                try
                {
                    return a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    return e.Types.Where(t => t != null).ToArray();
                }
            })
            .Where(t => typeof(Node).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
            .ToList();

        /// <summary>The script class named after a file's stem; the path's folders break a tie.</summary>
        public static Type Find(string stem, string path)
        {
            var candidates = NodeTypes.Where(t => t.Name == stem).ToList();
            if (candidates.Count <= 1)
            {
                return candidates.FirstOrDefault();
            }

            var folders = (path ?? "").Replace("res://", "").Split('/').SkipLast(1).ToArray();
            return candidates.OrderByDescending(t => (t.Namespace ?? "").Split('.').Intersect(folders).Count()).First();
        }

        /// <summary>The scene path a script class would have by the project's layout (namespace folders).</summary>
        public static string ScenePath(Type type)
        {
            var parts = (type.Namespace ?? "").Split('.', StringSplitOptions.RemoveEmptyEntries).Skip(1);
            return "res://" + string.Concat(parts.Select(p => p + "/")) + type.Name + ".tscn";
        }
    }

    internal static class SceneCopier
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static IEnumerable<MemberInfo> Exports(Type type)
        {
            for (var t = type; t != null && t != typeof(GodotObject); t = t.BaseType)
            {
                if (t.Assembly == typeof(Node).Assembly)
                {
                    continue;
                }

                foreach (var m in t.GetFields(Members).Cast<MemberInfo>().Concat(t.GetProperties(Members)))
                {
                    if (m.IsDefined(typeof(ExportAttribute)))
                    {
                        yield return m;
                    }
                }
            }
        }

        private static Type MemberType(MemberInfo m) => m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;

        private static object GetValue(MemberInfo m, object target) => m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);

        private static void SetValue(MemberInfo m, object target, object value)
        {
            if (m is FieldInfo f)
            {
                f.SetValue(target, value);
            }
            else
            {
                var p = (PropertyInfo)m;
                (p.SetMethod ?? p.DeclaringType.GetProperty(p.Name, Members)?.SetMethod)?.Invoke(target, new[] { value });
            }
        }

        /// <summary>
        /// Godot leaves an export with no assigned value as null on instantiation; this stub fills
        /// it instead. Nesting stops after depth 8, because NewNode calls back here with depth + 1.
        /// </summary>
        public static void FillExports(Node root, int depth)
        {
            if (depth > 8)
            {
                return;
            }

            foreach (var node in root.Walk().ToList())
            {
                foreach (var member in Exports(node.GetType()))
                {
                    var type = MemberType(member);
                    if (!typeof(GodotObject).IsAssignableFrom(type) || type.IsAbstract || GetValue(member, node) != null
                        || type.GetConstructor(Type.EmptyTypes) == null)
                    {
                        continue;
                    }

                    if (typeof(Node).IsAssignableFrom(type))
                    {
                        var child = NewNode(type, depth + 1);
                        child.Name = member.Name;
                        node.AddChild(child);
                        SetValue(member, node, child);
                    }
                    else
                    {
                        SetValue(member, node, Activator.CreateInstance(type));
                    }
                }
            }
        }

        private static Node NewNode(Type type, int depth)
        {
            if (type.Assembly != typeof(Node).Assembly
                && ResourceLoader.Cache.TryGetValue(ScriptClasses.ScenePath(type), out var scene) && scene is PackedScene packed)
            {
                var fromScene = packed.Instantiate();
                if (type.IsInstanceOfType(fromScene))
                {
                    return fromScene;
                }
            }

            var node = (Node)Activator.CreateInstance(type);
            FillExports(node, depth);
            return node;
        }

        public static Node Copy(Node template)
        {
            var map = new Dictionary<Node, Node>();
            var resources = new Dictionary<Resource, Resource>();
            var root = Clone(template, map);
            foreach (var (src, dst) in map)
            {
                CopyMembers(src, dst, map, resources);
            }

            foreach (var (src, dst) in map)
            {
                foreach (var (signal, callable, flags) in src.PersistentConnections())
                {
                    if (callable.Method != null && callable.Target is Node target && map.TryGetValue(target, out var copy))
                    {
                        dst.Connect(signal, new Callable(copy, callable.Method), flags);
                    }
                }
            }

            return root;
        }

        private static Node Clone(Node src, Dictionary<Node, Node> map)
        {
            var dst = (Node)Activator.CreateInstance(src.GetType(), true);
            dst.Name = src.Name;
            map[src] = dst;
            // Every child is copied whether or not its owner is the packed root, whereas Godot's
            // Pack keeps only nodes owned by the root.
            foreach (var child in src.GetChildren())
            {
                dst.AddChild(Clone(child, map));
            }

            return dst;
        }

        private static object Map(object value, Dictionary<Node, Node> map, Dictionary<Resource, Resource> resources) => value switch
        {
            Node n => map.GetValueOrDefault(n),
            Resource r => resources.TryGetValue(r, out var done) ? done : resources[r] = r.DuplicateForScene(),
            _ => value,
        };

        private static void CopyMembers(Node src, Node dst, Dictionary<Node, Node> map, Dictionary<Resource, Resource> resources)
        {
            var last = new List<PropertyInfo>();
            for (var t = src.GetType(); t != null && t != typeof(GodotObject); t = t.BaseType)
            {
                if (t.Assembly != typeof(Node).Assembly)
                {
                    continue;
                }

                foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (p.GetIndexParameters().Length > 0 || p.SetMethod?.IsPublic != true || p.GetMethod?.IsPublic != true
                        || p.Name is nameof(Node.Name) or nameof(Node2D.GlobalPosition) || typeof(Node).IsAssignableFrom(p.PropertyType))
                    {
                        continue;
                    }

                    if (p.Name == nameof(Range.Value) || p.Name == nameof(BaseButton.ButtonPressed))
                    {
                        last.Add(p);
                        continue;
                    }

                    p.SetValue(dst, Map(p.GetValue(src), map, resources));
                }
            }

            foreach (var p in last)
            {
                p.SetValue(dst, Map(p.GetValue(src), map, resources));
            }

            foreach (var member in Exports(src.GetType()))
            {
                var value = GetValue(member, src);
                if (value is Node && !map.ContainsKey((Node)value))
                {
                    continue;
                }

                SetValue(member, dst, Map(value, map, resources));
            }
        }
    }
}
