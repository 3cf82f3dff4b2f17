// Stand-in for the Godot engine: Tween and its tweeners, run in order over the frames' time (or
// together after SetParallel), each step landing on its final value when its time is up. Values move
// linearly; transitions and eases are kept but not shaped.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public partial class Tween : RefCounted
    {
        public new class SignalName : RefCounted.SignalName
        {
            public static readonly StringName Finished = "finished";
            public static readonly StringName StepFinished = "step_finished";
            public static readonly StringName LoopFinished = "loop_finished";
        }

        public enum TransitionType
        {
            Linear, Sine, Quint, Quart, Quad, Expo, Elastic, Cubic, Circ, Bounce, Back, Spring,
        }

        public enum EaseType
        {
            In, Out, InOut, OutIn,
        }

        public event Action Finished
        {
            add => Connect(SignalName.Finished, Callable.From(value));
            remove => Disconnect(SignalName.Finished, Callable.From(value));
        }

        private readonly SceneTree _tree;
        private readonly List<List<Tweener>> _steps = new();
        private Node _bound;
        private bool _parallel;
        private int _loops = 1;
        private int _loopsDone;
        private int _current;
        private bool _running = true;
        private bool _dead;
        private bool _started;

        internal Tween(SceneTree tree)
        {
            _tree = tree;
        }

        /// <summary>
        /// A tween made with new never runs in this stub and reports nothing, while Godot's Tween
        /// constructor reports an error saying to use create_tween instead.
        /// </summary>
        public Tween()
        {
            _dead = true;
        }

        internal TransitionType DefaultTrans { get; private set; } = TransitionType.Linear;
        internal EaseType DefaultEase { get; private set; } = EaseType.InOut;

        public Tween BindNode(Node node)
        {
            _bound = node;
            return this;
        }

        public Tween SetParallel(bool parallel = true)
        {
            _parallel = parallel;
            return this;
        }

        /// <summary>0 loops means endless, as in Godot.</summary>
        public Tween SetLoops(int loops = 0)
        {
            _loops = loops;
            return this;
        }

        public Tween SetEase(EaseType ease)
        {
            DefaultEase = ease;
            return this;
        }

        public Tween SetTrans(TransitionType trans)
        {
            DefaultTrans = trans;
            return this;
        }

        private T Append<T>(T tweener) where T : Tweener
        {
            if (_steps.Count > 0 && _parallel)
            {
                _steps[^1].Add(tweener);
            }
            else
            {
                _steps.Add(new List<Tweener> { tweener });
            }

            return tweener;
        }

        public PropertyTweener TweenProperty(GodotObject @object, NodePath property, Variant finalVal, double duration) =>
            Append(new PropertyTweener(@object, property, finalVal, duration));

        public IntervalTweener TweenInterval(double time) => Append(new IntervalTweener(time));

        public CallbackTweener TweenCallback(Callable callback) => Append(new CallbackTweener(callback));

        public MethodTweener TweenMethod(Callable method, Variant from, Variant to, double duration) =>
            Append(new MethodTweener(method, from, to, duration));

        public void Kill()
        {
            _dead = true;
        }

        public void Stop()
        {
            _running = false;
            _current = 0;
            _started = false;
        }

        public void Pause()
        {
            _running = false;
        }

        public void Play()
        {
            _running = true;
        }

        /// <summary>Advances the tween; false once it is finished or killed.</summary>
        internal bool Step(double delta)
        {
            if (_dead)
            {
                return false;
            }

            if (_bound != null)
            {
                if (!IsInstanceValid(_bound))
                {
                    _dead = true;
                    return false;
                }

                if (_bound.IsInsideTree() && !_bound.CanProcess())
                {
                    return true;
                }
            }
            else if (_tree.Paused)
            {
                return true;
            }

            if (!_running)
            {
                return true;
            }

            if (_steps.Count == 0)
            {
                GD.PushError("Tween started with no Tweeners.");
                _dead = true;
                return false;
            }

            if (!_started)
            {
                _started = true;
                _current = 0;
                foreach (var t in _steps.SelectMany(s => s))
                {
                    t.Reset();
                }
            }

            var remaining = delta;
            var guard = 0;
            while (!_dead && guard++ < 10000)
            {
                var step = _steps[_current];
                var leftover = double.MaxValue;
                var done = true;
                foreach (var tweener in step)
                {
                    var left = tweener.Advance(remaining);
                    if (left < 0)
                    {
                        done = false;
                    }
                    else
                    {
                        leftover = Math.Min(leftover, left);
                    }
                }

                if (!done)
                {
                    return true;
                }

                remaining = leftover;
                EmitSignal(SignalName.StepFinished, _current);
                _current++;
                if (_current < _steps.Count)
                {
                    continue;
                }

                _loopsDone++;
                if (_loops <= 0 || _loopsDone < _loops)
                {
                    EmitSignal(SignalName.LoopFinished, _loopsDone);
                    _current = 0;
                    foreach (var t in _steps.SelectMany(s => s))
                    {
                        t.Reset();
                    }

                    if (remaining <= 0)
                    {
                        return true;
                    }

                    continue;
                }

                _dead = true;
                EmitSignal(SignalName.Finished);
                return false;
            }

            return !_dead;
        }
    }

    public abstract partial class Tweener : RefCounted
    {
        public new class SignalName : RefCounted.SignalName
        {
            public static readonly StringName Finished = "finished";
        }

        private double _elapsed;
        private bool _begun;
        private bool _finished;
        internal double Duration;
        internal double Delay;

        internal void Reset()
        {
            _elapsed = 0;
            _begun = false;
            _finished = false;
        }

        /// <summary>Runs the tweener for delta; returns the time left over once it is done, else -1.</summary>
        internal double Advance(double delta)
        {
            if (_finished)
            {
                return delta;
            }

            _elapsed += delta;
            if (_elapsed < Delay)
            {
                return -1;
            }

            if (!_begun)
            {
                _begun = true;
                Begin();
            }

            var t = Duration <= 0 ? 1 : Math.Min(1, (_elapsed - Delay) / Duration);
            Apply(t);
            if (t < 1)
            {
                return -1;
            }

            _finished = true;
            EmitSignal(SignalName.Finished);
            return _elapsed - Delay - Duration;
        }

        internal abstract void Begin();

        internal abstract void Apply(double t);

        /// <summary>Linear interpolation of the Variant kinds tweens move.</summary>
        internal static Variant Interpolate(Variant from, Variant to, double t)
        {
            if (t >= 1)
            {
                return to;
            }

            switch (from.Obj)
            {
                case Vector2 a when to.Obj is Vector2 b:
                    return a.Lerp(b, (float)t);
                case Color a when to.Obj is Color b:
                    return a.Lerp(b, (float)t);
                case long a:
                    return (long)(a + ((double)to - a) * t);
                case int a:
                    return (long)(a + ((double)to - a) * t);
                case float or double:
                    var f = (double)from;
                    return f + ((double)to - f) * t;
                // Any other kind, such as a Vector3, keeps its start value until the step ends in
                // this stub, whereas Godot interpolates Vector3 and many other Variant types.
                default:
                    return t >= 1 ? to : from;
            }
        }
    }

    public partial class PropertyTweener : Tweener
    {
        private readonly GodotObject _object;
        private readonly string _property;
        private readonly Variant _final;
        private Variant _start;
        private bool _hasFrom;
        private Variant _from;

        internal PropertyTweener(GodotObject @object, string property, Variant finalVal, double duration)
        {
            _object = @object;
            _property = property;
            _final = finalVal;
            Duration = duration;
        }

        public PropertyTweener()
        {
        }

        public PropertyTweener From(Variant value)
        {
            _hasFrom = true;
            _from = value;
            return this;
        }

        public PropertyTweener SetTrans(Tween.TransitionType trans) => this;

        public PropertyTweener SetEase(Tween.EaseType ease) => this;

        public PropertyTweener SetDelay(double delay)
        {
            Delay = delay;
            return this;
        }

        internal override void Begin()
        {
            if (!IsInstanceValid(_object))
            {
                return;
            }

            _start = _hasFrom ? _from : _object.Get(_property);
        }

        internal override void Apply(double t)
        {
            if (IsInstanceValid(_object))
            {
                _object.Set(_property, Interpolate(_start, _final, t));
            }
        }
    }

    public partial class IntervalTweener : Tweener
    {
        internal IntervalTweener(double time)
        {
            Duration = time;
        }

        public IntervalTweener()
        {
        }

        internal override void Begin()
        {
        }

        internal override void Apply(double t)
        {
        }
    }

    public partial class CallbackTweener : Tweener
    {
        private readonly Callable _callback;

        internal CallbackTweener(Callable callback)
        {
            _callback = callback;
        }

        public CallbackTweener()
        {
        }

        public CallbackTweener SetDelay(double delay)
        {
            Delay = delay;
            return this;
        }

        internal override void Begin()
        {
            var callback = _callback;
            if (!callback.TargetFreed)
            {
                StandIn.Guard("tween callback", () => callback.Invoke(System.Array.Empty<Variant>()));
            }
        }

        internal override void Apply(double t)
        {
        }
    }

    public partial class MethodTweener : Tweener
    {
        private readonly Callable _method;
        private readonly Variant _from;
        private readonly Variant _to;

        internal MethodTweener(Callable method, Variant from, Variant to, double duration)
        {
            _method = method;
            _from = from;
            _to = to;
            Duration = duration;
        }

        public MethodTweener()
        {
        }

        public MethodTweener SetTrans(Tween.TransitionType trans) => this;

        public MethodTweener SetEase(Tween.EaseType ease) => this;

        public MethodTweener SetDelay(double delay)
        {
            Delay = delay;
            return this;
        }

        internal override void Begin()
        {
        }

        internal override void Apply(double t)
        {
            var method = _method;
            var value = Interpolate(_from, _to, t);
            if (!method.TargetFreed)
            {
                StandIn.Guard("tween method", () => method.Invoke(new[] { value }));
            }
        }
    }
}
