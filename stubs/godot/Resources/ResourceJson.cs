// Stand-in for the Godot engine: the saved form of a resource, its [Export] members (public or not)
// as JSON, and reading it back. Enums are kept as their numbers, as Godot stores them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Godot
{
    /// <summary>
    /// Godot saves a text resource in its own .tres syntax, not as JSON, so the engine itself can't
    /// load the files this class writes.
    /// </summary>
    internal static class ResourceJson
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static IEnumerable<MemberInfo> Exports(Type type)
        {
            for (var t = type; t != null && t != typeof(GodotObject); t = t.BaseType)
            {
                foreach (var m in t.GetFields(Members).Cast<MemberInfo>().Concat(t.GetProperties(Members)))
                {
                    if (m.IsDefined(typeof(ExportAttribute)))
                    {
                        yield return m;
                    }
                }
            }
        }

        public static string Write(Resource resource) =>
            ToJson(resource).ToJsonString(new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

        public static Resource Read(string text, Type asked)
        {
            var node = JsonNode.Parse(text);
            return FromJson(node, asked) as Resource;
        }

        private static JsonNode ToJson(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case Variant v:
                    return ToJson(v.Obj);
                case string s:
                    return JsonValue.Create(s);
                case StringName or NodePath:
                    return JsonValue.Create(value.ToString());
                case bool b:
                    return JsonValue.Create(b);
                case Enum e:
                    return JsonValue.Create(Convert.ToInt64(e, CultureInfo.InvariantCulture));
                case float f:
                    return JsonValue.Create(f);
                case double d:
                    return JsonValue.Create(d);
                case IConvertible c when value.GetType().IsPrimitive:
                    return JsonValue.Create(c.ToInt64(CultureInfo.InvariantCulture));
                case Resource r:
                    // The type is stored as the C# full type name. Godot's .tres format instead
                    // refers to the attached script by its resource path.
                    var obj = new JsonObject { ["type"] = r.GetType().FullName };
                    foreach (var m in Exports(r.GetType()))
                    {
                        obj[m.Name] = ToJson(m is FieldInfo f ? f.GetValue(r) : ((PropertyInfo)m).GetValue(r));
                    }

                    return obj;
                case IDictionary dictionary:
                    var map = new JsonObject();
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        var key = entry.Key is Enum ek ? Convert.ToInt64(ek, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) : Convert.ToString(entry.Key, CultureInfo.InvariantCulture);
                        map[key] = ToJson(entry.Value);
                    }

                    return map;
                case IEnumerable list when DictionaryEntries(list) is { } entries:
                    var typed = new JsonObject();
                    foreach (var (k, v) in entries)
                    {
                        typed[k is Enum ek2 ? Convert.ToInt64(ek2, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) : Convert.ToString(k, CultureInfo.InvariantCulture)] = ToJson(v);
                    }

                    return typed;
                case IEnumerable list:
                    var array = new JsonArray();
                    foreach (var item in list)
                    {
                        array.Add(ToJson(item));
                    }

                    return array;
                default:
                    return JsonSerializer.SerializeToNode(value, value.GetType());
            }
        }

        private static List<(object, object)> DictionaryEntries(IEnumerable list)
        {
            var type = list.GetType();
            if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(Collections.Dictionary<,>))
            {
                return null;
            }

            var result = new List<(object, object)>();
            foreach (var pair in list)
            {
                var pt = pair.GetType();
                result.Add((pt.GetProperty("Key").GetValue(pair), pt.GetProperty("Value").GetValue(pair)));
            }

            return result;
        }

        private static object FromJson(JsonNode node, Type type)
        {
            if (node == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            if (typeof(Resource).IsAssignableFrom(type) && node is JsonObject obj)
            {
                var actual = obj["type"]?.GetValue<string>() is { } name ? FindType(name) ?? type : type;
                if (!type.IsAssignableFrom(actual) || actual.IsAbstract)
                {
                    actual = type.IsAbstract ? typeof(Resource) : type;
                }

                var resource = Activator.CreateInstance(actual, true);
                foreach (var m in Exports(actual))
                {
                    if (!obj.ContainsKey(m.Name))
                    {
                        continue;
                    }

                    if (m is FieldInfo f)
                    {
                        f.SetValue(resource, FromJson(obj[m.Name], f.FieldType));
                    }
                    else if (m is PropertyInfo p)
                    {
                        (p.SetMethod ?? p.DeclaringType.GetProperty(p.Name, Members)?.SetMethod)?
                            .Invoke(resource, new[] { FromJson(obj[m.Name], p.PropertyType) });
                    }
                }

                return resource;
            }

            if (type.IsEnum)
            {
                return Enum.ToObject(type, node.GetValue<long>());
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Collections.Array<>))
            {
                var element = type.GetGenericArguments()[0];
                var list = Activator.CreateInstance(type);
                var append = type.GetMethod("Add", new[] { element });
                foreach (var item in node.AsArray())
                {
                    append.Invoke(list, new[] { FromJson(item, element) });
                }

                return list;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Collections.Dictionary<,>))
            {
                var args = type.GetGenericArguments();
                var dictionary = Activator.CreateInstance(type);
                var add = type.GetMethod("Add", args);
                foreach (var (key, value) in node.AsObject())
                {
                    add.Invoke(dictionary, new[] { Key(key, args[0]), FromJson(value, args[1]) });
                }

                return dictionary;
            }

            return node.Deserialize(type);
        }

        private static object Key(string key, Type type) => type.IsEnum
            ? Enum.ToObject(type, long.Parse(key, CultureInfo.InvariantCulture))
            : Convert.ChangeType(key, type, CultureInfo.InvariantCulture);

        private static Type FindType(string name) => AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
    }
}
