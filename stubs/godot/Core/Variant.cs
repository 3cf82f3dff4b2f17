// Stand-in for the Godot engine: Variant, StringName and NodePath over plain .NET values.
using System;
using System.Globalization;

namespace Godot
{
    public enum Error
    {
        Ok = 0,
        Failed = 1,
        Unavailable = 2,
        FileNotFound = 7,
        FileCantOpen = 12,
        FileCantWrite = 13,
        FileCorrupt = 16,
        CantOpen = 19,
        CantCreate = 20,
        AlreadyInUse = 22,
        CantConnect = 25,
        InvalidData = 30,
        InvalidParameter = 31,
        DoesNotExist = 33,
        ParseError = 43,
    }

    public readonly struct Variant : IDisposable
    {
        internal readonly object Value;

        internal Variant(object value)
        {
            Value = value;
        }

        /// <summary>The boxed .NET value this variant holds.</summary>
        public object Obj => Value;

        public void Dispose()
        {
        }

        public override string ToString() => Value switch
        {
            null => "<null>",
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => Value.ToString(),
        };

        internal static Variant Wrap(object value) => value is Variant v ? v : new Variant(value);

        public static implicit operator Variant(bool from) => new(from);
        public static implicit operator Variant(int from) => new((long)from);
        public static implicit operator Variant(long from) => new(from);
        public static implicit operator Variant(float from) => new((double)from);
        public static implicit operator Variant(double from) => new(from);
        public static implicit operator Variant(string from) => new(from);
        public static implicit operator Variant(StringName from) => new(from);
        public static implicit operator Variant(GodotObject from) => new(from);
        public static implicit operator Variant(Vector2 from) => new(from);
        public static implicit operator Variant(Color from) => new(from);
        public static implicit operator Variant(Collections.Dictionary from) => new(from);

        public static explicit operator bool(Variant from) => (bool)StandInConvert.To(from.Value, typeof(bool));
        public static explicit operator int(Variant from) => (int)StandInConvert.To(from.Value, typeof(int));
        public static explicit operator long(Variant from) => (long)StandInConvert.To(from.Value, typeof(long));
        public static explicit operator float(Variant from) => (float)StandInConvert.To(from.Value, typeof(float));
        public static explicit operator double(Variant from) => (double)StandInConvert.To(from.Value, typeof(double));
        public static explicit operator string(Variant from) => (string)StandInConvert.To(from.Value, typeof(string));
        public static explicit operator StringName(Variant from) => (StringName)StandInConvert.To(from.Value, typeof(StringName));
        public static explicit operator NodePath(Variant from) => (NodePath)StandInConvert.To(from.Value, typeof(NodePath));
        public static explicit operator Collections.Dictionary(Variant from) => (Collections.Dictionary)StandInConvert.To(from.Value, typeof(Collections.Dictionary));
    }

    /// <summary>Converts the values variants carry to the .NET types the callers ask for.</summary>
    internal static class StandInConvert
    {
        public static object To(object value, Type target)
        {
            if (target == typeof(Variant))
            {
                return Variant.Wrap(value);
            }

            if (value is Variant v)
            {
                value = v.Value;
            }

            if (target == typeof(object))
            {
                return value;
            }

            var nullable = Nullable.GetUnderlyingType(target);
            if (nullable != null)
            {
                return value == null ? null : To(value, nullable);
            }

            if (value == null)
            {
                return target.IsValueType ? Activator.CreateInstance(target) : null;
            }

            if (target.IsInstanceOfType(value))
            {
                return value;
            }

            if (target.IsEnum)
            {
                return Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }

            if (target == typeof(string))
            {
                return value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            if (target == typeof(StringName))
            {
                return new StringName(value.ToString());
            }

            if (target == typeof(NodePath))
            {
                return new NodePath(value.ToString());
            }

            if (value is Enum)
            {
                value = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }

            // A string that does not parse as the number type throws FormatException here. Godot
            // reads such a string as 0.
            if (target.IsPrimitive && value is IConvertible)
            {
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }

            if (target.IsValueType && value is string s && target.IsPrimitive)
            {
                return Convert.ChangeType(s, target, CultureInfo.InvariantCulture);
            }

            // An unconvertible value throws InvalidCastException, so for example an (int) cast of
            // a Vector2 variant fails. Godot's Variant casts give the type's default value instead
            // of throwing.
            throw new InvalidCastException($"Cannot convert {value.GetType().Name} to {target.Name}");
        }
    }

    public sealed class StringName : IEquatable<StringName>
    {
        private readonly string _name;

        public StringName()
        {
            _name = "";
        }

        public StringName(string name)
        {
            _name = name ?? "";
        }

        public bool IsEmpty => _name.Length == 0;

        public static implicit operator StringName(string from) => from == null ? null : new StringName(from);
        public static implicit operator string(StringName from) => from?._name;

        public static bool operator ==(StringName left, StringName right) =>
            ReferenceEquals(left, right) || (left is not null && right is not null && left._name == right._name);

        public static bool operator !=(StringName left, StringName right) => !(left == right);

        public bool Equals(StringName other) => other is not null && other._name == _name;
        public override bool Equals(object obj) => obj is StringName s && Equals(s);
        public override int GetHashCode() => _name.GetHashCode();
        public override string ToString() => _name;
    }

    public sealed class NodePath : IEquatable<NodePath>
    {
        private readonly string _path;

        public NodePath()
        {
            _path = "";
        }

        public NodePath(string path)
        {
            _path = path ?? "";
        }

        public bool IsEmpty => _path.Length == 0;

        public static implicit operator NodePath(string from) => from == null ? null : new NodePath(from);
        public static implicit operator string(NodePath from) => from?._path;

        public static bool operator ==(NodePath left, NodePath right) =>
            ReferenceEquals(left, right) || (left is not null && right is not null && left._path == right._path);

        public static bool operator !=(NodePath left, NodePath right) => !(left == right);

        public bool Equals(NodePath other) => other is not null && other._path == _path;
        public override bool Equals(object obj) => obj is NodePath p && Equals(p);
        public override int GetHashCode() => _path.GetHashCode();
        public override string ToString() => _path;
    }
}
