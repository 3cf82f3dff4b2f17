// Stand-in for the Godot engine: Callable, either a target plus a method name called through
// reflection, or a delegate; arguments arrive as Variants and are converted to the parameter types.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace Godot
{
    public readonly struct Callable : IEquatable<Callable>
    {
        private readonly Delegate _delegate;

        public Callable(GodotObject target, StringName method)
        {
            Target = target;
            Method = method;
            _delegate = null;
        }

        private Callable(Delegate d)
        {
            Target = d.Target as GodotObject;
            Method = null;
            _delegate = d;
        }

        public GodotObject Target { get; }
        public StringName Method { get; }
        public Delegate Delegate => _delegate;

        /// <summary>Stand-in only: what the generated [Signal] events connect.</summary>
        public static Callable CreateFromDelegate(Delegate d) => new(d);

        public static Callable From(Action action) => new(action);
        public static Callable From<T0>(Action<T0> action) => new(action);
        public static Callable From<T0, T1>(Action<T0, T1> action) => new(action);

        /// <summary>A delegate callable whose target was freed, or a named one, checks its object.</summary>
        internal bool TargetFreed => Target != null && Target.Freed;

        public Variant Call(params Variant[] args) => Variant.Wrap(Invoke(args));

        public void CallDeferred(params Variant[] args)
        {
            var self = this;
            // The queued call runs even if the target has been freed by then, whereas Godot drops
            // a deferred call whose object no longer exists.
            MessageQueue.Push(() => self.Invoke(args));
        }

        internal object Invoke(Variant[] args)
        {
            if (_delegate != null)
            {
                var parameters = _delegate.Method.GetParameters();
                return Reflect.InvokeDelegate(_delegate, parameters, args);
            }

            if (Target == null)
            {
                // An empty callable throws here. Godot instead prints an error and returns a null
                // Variant.
                throw new InvalidOperationException("Callable has no target");
            }

            // A missing name, or a name with no overload taking this many arguments, throws
            // MissingMethodException. Godot only reports an error. Only the exact name or its
            // PascalCase form is searched, and the first overload that fits the argument count
            // wins.
            return Reflect.CallMethod(Target, Method, args);
        }

        public bool Equals(Callable other) => _delegate != null
            ? Equals(_delegate, other._delegate)
            : other._delegate == null && ReferenceEquals(Target, other.Target) && Method == other.Method;

        public override bool Equals(object obj) => obj is Callable c && Equals(c);
        public override int GetHashCode() => _delegate?.GetHashCode() ?? HashCode.Combine(Target, Method);
        public static bool operator ==(Callable left, Callable right) => left.Equals(right);
        public static bool operator !=(Callable left, Callable right) => !left.Equals(right);
    }

    /// <summary>Method, property and field lookups by Godot name (exact, else snake_case to PascalCase).</summary>
    internal static class Reflect
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo[]> Methods = new();

        public static string Pascal(string name)
        {
            if (name.Length == 0 || name[0] == '_' || !name.Contains('_') && char.IsUpper(name[0]))
            {
                return name;
            }

            return string.Concat(name.Split('_').Where(p => p.Length > 0).Select(p => char.ToUpperInvariant(p[0]) + p[1..]));
        }

        private static MethodInfo[] Candidates(Type type, string name)
        {
            return Methods.GetOrAdd((type, name), key =>
            {
                foreach (var n in new[] { key.Item2, Pascal(key.Item2) })
                {
                    for (var t = key.Item1; t != null; t = t.BaseType)
                    {
                        var found = t.GetMethods(All | BindingFlags.DeclaredOnly).Where(m => m.Name == n).ToArray();
                        if (found.Length > 0)
                        {
                            return found;
                        }
                    }
                }

                return System.Array.Empty<MethodInfo>();
            });
        }

        public static bool HasMethod(GodotObject target, string name) => Candidates(target.GetType(), name).Length > 0;

        public static object CallMethod(GodotObject target, string name, Variant[] args)
        {
            var candidates = Candidates(target.GetType(), name);
            var method = candidates.FirstOrDefault(m => Fits(m.GetParameters(), args.Length))
                         ?? throw new MissingMethodException(target.GetType().Name, name);
            return method.Invoke(method.IsStatic ? null : target, BindingFlags.DoNotWrapExceptions, null,
                Arguments(method.GetParameters(), args), null);
        }

        public static object InvokeDelegate(Delegate d, ParameterInfo[] parameters, Variant[] args)
        {
            try
            {
                return d.DynamicInvoke(Arguments(parameters, args));
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static bool Fits(ParameterInfo[] parameters, int count)
        {
            if (parameters.Length > 0 && parameters[^1].IsDefined(typeof(ParamArrayAttribute)))
            {
                return count >= parameters.Length - 1;
            }

            return count <= parameters.Length && count >= parameters.Count(p => !p.IsOptional);
        }

        private static object[] Arguments(ParameterInfo[] parameters, Variant[] args)
        {
            var result = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                var p = parameters[i];
                if (i == parameters.Length - 1 && p.IsDefined(typeof(ParamArrayAttribute)))
                {
                    var element = p.ParameterType.GetElementType();
                    var rest = System.Array.CreateInstance(element, Math.Max(0, args.Length - i));
                    for (var j = i; j < args.Length; j++)
                    {
                        rest.SetValue(StandInConvert.To(args[j], element), j - i);
                    }

                    result[i] = rest;
                }
                else if (i < args.Length)
                {
                    result[i] = StandInConvert.To(args[i], p.ParameterType);
                }
                else
                {
                    result[i] = p.HasDefaultValue ? p.DefaultValue : null;
                }
            }

            return result;
        }

        private static MemberInfo Member(Type type, string name)
        {
            foreach (var n in new[] { name, Pascal(name) })
            {
                for (var t = type; t != null; t = t.BaseType)
                {
                    var p = t.GetProperty(n, All | BindingFlags.DeclaredOnly);
                    if (p != null)
                    {
                        return p;
                    }

                    var f = t.GetField(n, All | BindingFlags.DeclaredOnly);
                    if (f != null)
                    {
                        return f;
                    }
                }
            }

            throw new MissingMemberException(type.Name, name);
        }

        public static void Set(object target, string name, Variant value)
        {
            switch (Member(target.GetType(), name))
            {
                case PropertyInfo p:
                    (p.SetMethod ?? p.DeclaringType.GetProperty(p.Name, All)?.SetMethod)
                        .Invoke(target, new[] { StandInConvert.To(value, p.PropertyType) });
                    break;
                case FieldInfo f:
                    f.SetValue(target, StandInConvert.To(value, f.FieldType));
                    break;
            }
        }

        public static Variant Get(object target, string name) => Member(target.GetType(), name) switch
        {
            PropertyInfo p => Variant.Wrap(p.GetValue(target)),
            FieldInfo f => Variant.Wrap(f.GetValue(target)),
            _ => default,
        };
    }
}
