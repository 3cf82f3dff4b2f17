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
        public bool OneShot { get; set; }
        public bool Autostart { get; set; }
        public bool Paused { get; set; }
        public double TimeLeft => _running ? _left : 0;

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

        internal override void EngineEnterTree()
        {
            if (Autostart && !_running)
            {
                Start();
            }
        }

        internal override void EngineProcess(double delta)
        {
            if (!_running || Paused)
            {
                return;
            }

            _left -= delta;
            while (_running && _left <= 0)
            {
                if (OneShot)
                {
                    _running = false;
                }
                else
                {
                    _left += Math.Max(WaitTime, 0.001);
                }

                EmitSignal(SignalName.Timeout);
            }
        }
    }
}
