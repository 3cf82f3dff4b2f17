// Stand-in for the Godot engine: Timer emits Timeout after WaitTime of the frames' time.
using System;

namespace Godot
{
    public partial class Timer : Node
    {
        public new class SignalName : Node.SignalName
        {
            public static readonly StringName Timeout = "timeout";
        }

        public event Action Timeout
        {
            add => Connect(SignalName.Timeout, Callable.From(value));
            remove => Disconnect(SignalName.Timeout, Callable.From(value));
        }

        private double _left;
        private bool _running;

        public double WaitTime { get; set; } = 1.0;

        public void Start(double timeSec = -1)
        {
            if (timeSec > 0)
            {
                WaitTime = timeSec;
            }

            _left = WaitTime;
            _running = true;
        }

        public void Stop()
        {
            _running = false;
        }

        public bool IsStopped() => !_running;

        internal override void EngineProcess(double delta)
        {
            if (!_running)
            {
                return;
            }

            _left -= delta;
            // Unlike Godot, which emits timeout at most once per frame, this stub emits it once
            // for every WaitTime that a frame's delta uses up.
            while (_running && _left <= 0)
            {
                _left += Math.Max(WaitTime, 0.001);
                EmitSignal(SignalName.Timeout);
            }
        }
    }
}
