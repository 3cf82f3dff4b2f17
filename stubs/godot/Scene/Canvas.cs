// Stand-in for the Godot engine: the 2D canvas nodes. Nothing is drawn; they keep their state
// (visibility, transform, texture, frame, emission, light) for the game and the tests to read.
using System;

namespace Godot
{
    public partial class CanvasItem : Node
    {
        public new class SignalName : Node.SignalName
        {
            public static readonly StringName VisibilityChanged = "visibility_changed";
        }

        private bool _visible = true;

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value)
                {
                    return;
                }

                _visible = value;
                EmitSignal(SignalName.VisibilityChanged);
            }
        }

        public Color Modulate { get; set; } = new(1, 1, 1);
        public int ZIndex { get; set; }
        public Material Material { get; set; }

        public void Show() => Visible = true;

        public void Hide() => Visible = false;

        public Material GetMaterial() => Material;

        /// <summary>
        /// Nothing is drawn and _Draw is never called here, while in Godot QueueRedraw leads to a
        /// _Draw call.
        /// </summary>
        public void QueueRedraw()
        {
        }

        public virtual void _Draw()
        {
        }

        public void DrawRect(Rect2 rect, Color color, bool filled = true, float width = -1, bool antialiased = false)
        {
        }
    }

    public partial class Node2D : CanvasItem
    {
        public Vector2 Position { get; set; }
        public float Rotation { get; set; }
        public Vector2 Scale { get; set; } = Vector2.One;

        public float RotationDegrees
        {
            get => Mathf.RadToDeg(Rotation);
            set => Rotation = Mathf.DegToRad(value);
        }

        public float GetRotation() => Rotation;

        /// <summary>The parents' positions added up (their rotation and scale left aside).</summary>
        public Vector2 GlobalPosition
        {
            get => Position + ParentOffset();
            set => Position = value - ParentOffset();
        }

        /// <summary>
        /// Scale is left out of this transform, unlike Godot's Node2D.Transform, which includes it.
        /// </summary>
        public Transform2D Transform => new(Rotation, Position);

        private Vector2 ParentOffset()
        {
            var offset = Vector2.Zero;
            for (var n = GetParent(); n != null; n = n.GetParent())
            {
                // A Control parent adds nothing to the sum here, though in Godot its transform is
                // part of a Node2D child's global one.
                if (n is Node2D n2d)
                {
                    offset += n2d.Position;
                }
                else if (n is CanvasLayer)
                {
                    break;
                }
            }

            return offset;
        }

        public void LookAt(Vector2 point)
        {
            Rotation = (point - GlobalPosition).Angle();
        }
    }

    public partial class CanvasLayer : Node
    {
        public bool Visible { get; set; } = true;

        public void Show() => Visible = true;

        public void Hide() => Visible = false;
    }

    public partial class Sprite2D : Node2D
    {
        private int _hframes = 1;

        public Texture2D Texture { get; set; }
        public int Frame { get; set; }

        public int Hframes
        {
            get => _hframes;
            set
            {
                if (value < 1)
                {
                    GD.PushError("Sprite2D.Hframes must be at least 1.");
                    return;
                }

                _hframes = value;
            }
        }
    }

    public partial class AnimatedSprite2D : Node2D
    {
        /// <summary>
        /// This Play and AnimationPlayer.Play do nothing here, unlike Godot, which starts the named
        /// animation.
        /// </summary>
        public void Play(StringName name = null, float customSpeed = 1, bool fromEnd = false)
        {
        }
    }

    public partial class AnimationMixer : Node
    {
    }

    public partial class AnimationPlayer : AnimationMixer
    {
        public void Play(StringName name = null, double customBlend = -1, float customSpeed = 1, bool fromEnd = false)
        {
        }
    }

    public partial class GpuParticles2D : Node2D
    {
        public bool Emitting { get; set; }
        public Material ProcessMaterial { get; set; }
    }

    public partial class Light2D : Node2D
    {
        public bool Enabled { get; set; } = true;
        public float Energy { get; set; } = 1;
    }

    public partial class PointLight2D : Light2D
    {
        public Vector2 Offset { get; set; }
    }

    public partial class Camera2D : Node2D
    {
        public Vector2 Zoom { get; set; } = Vector2.One;
        public int LimitLeft { get; set; } = -10000000;
        public int LimitTop { get; set; } = -10000000;
        public int LimitRight { get; set; } = 10000000;
        public int LimitBottom { get; set; } = 10000000;
    }

    public partial class Marker2D : Node2D
    {
    }

    public partial class Line2D : Node2D
    {
        public Vector2[] Points { get; set; } = System.Array.Empty<Vector2>();
    }

    public partial class AudioStreamPlayer2D : Node2D
    {
        public new class SignalName : Node2D.SignalName
        {
            /// <summary>
            /// Playback never advances or ends in this stub, so Finished is never emitted, while
            /// Godot emits it when a stream ends.
            /// </summary>
            public static readonly StringName Finished = "finished";
        }

        private bool _playing;
        private float _position;

        public AudioStream Stream { get; set; }
        public bool Autoplay { get; set; }
        public float VolumeDb { get; set; }
        public float PitchScale { get; set; } = 1;

        public bool Playing
        {
            get => _playing;
            set
            {
                if (value)
                {
                    Play();
                }
                else
                {
                    Stop();
                }
            }
        }

        /// <summary>As in Godot, a player with no stream plays nothing.</summary>
        public void Play(float fromPosition = 0)
        {
            if (Stream == null)
            {
                return;
            }

            _playing = true;
            _position = fromPosition;
        }

        public void Stop()
        {
            _playing = false;
        }

        public bool IsPlaying() => _playing;

        public void Seek(float toPosition)
        {
            _position = toPosition;
        }

        internal override void EngineEnterTree()
        {
            if (Autoplay && !_playing)
            {
                Play();
            }
        }
    }
}
