// Stand-in for the Godot engine: physics bodies and areas. Nothing collides by itself: a
// CharacterBody2D moves by its velocity times the physics step, and a test plays the physics engine
// by emitting BodyEntered on areas or queueing a slide collision for the next MoveAndSlide.
using System.Collections.Generic;

namespace Godot
{
    public partial class CollisionObject2D : Node2D
    {
        public uint CollisionLayer { get; set; } = 1;
        public uint CollisionMask { get; set; } = 1;

        public void SetCollisionLayerValue(int layerNumber, bool value)
        {
            // The layer number is not checked here, while Godot reports an error outside 1 to 32;
            // a shift of 32 or more wraps, so layer 33 sets layer 1.
            CollisionLayer = value ? CollisionLayer | (1u << (layerNumber - 1)) : CollisionLayer & ~(1u << (layerNumber - 1));
        }

        public void SetCollisionMaskValue(int layerNumber, bool value)
        {
            CollisionMask = value ? CollisionMask | (1u << (layerNumber - 1)) : CollisionMask & ~(1u << (layerNumber - 1));
        }
    }

    public partial class PhysicsBody2D : CollisionObject2D
    {
    }

    public partial class StaticBody2D : PhysicsBody2D
    {
    }

    public partial class KinematicCollision2D : RefCounted
    {
        private readonly Vector2 _normal;

        public KinematicCollision2D()
        {
        }

        internal KinematicCollision2D(Vector2 normal)
        {
            _normal = normal;
        }

        public Vector2 GetNormal() => _normal;
    }

    public partial class CharacterBody2D : PhysicsBody2D
    {
        private readonly Queue<KinematicCollision2D> _queued = new();
        private readonly List<KinematicCollision2D> _slides = new();

        public Vector2 Velocity { get; set; }

        /// <summary>Stand-in only: the next MoveAndSlide reports a collision with this normal.</summary>
        public void StandInQueueSlideCollision(Vector2 normal)
        {
            _queued.Enqueue(new KinematicCollision2D(normal));
        }

        public bool MoveAndSlide()
        {
            _slides.Clear();
            var delta = (float)(GetTreeOrNull()?.PhysicsDelta ?? 1.0 / 60.0);
            // Velocity is never changed by a collision here, and at most one queued collision is
            // reported per call.
            Position += Velocity * delta;
            if (_queued.Count > 0)
            {
                _slides.Add(_queued.Dequeue());
            }

            return _slides.Count > 0;
        }

        public int GetSlideCollisionCount() => _slides.Count;

        public KinematicCollision2D GetSlideCollision(int slideIdx) => _slides[slideIdx];
    }

    public partial class Area2D : CollisionObject2D
    {
        public new class SignalName : CollisionObject2D.SignalName
        {
            public static readonly StringName BodyEntered = "body_entered";
        }

        public new class PropertyName : CollisionObject2D.PropertyName
        {
            public static readonly StringName Monitoring = "monitoring";
            public static readonly StringName Monitorable = "monitorable";
        }

        public delegate void BodyEnteredEventHandler(Node2D body);

        public event BodyEnteredEventHandler BodyEntered
        {
            add => Connect(SignalName.BodyEntered, Callable.CreateFromDelegate(value));
            remove => Disconnect(SignalName.BodyEntered, Callable.CreateFromDelegate(value));
        }

        public bool Monitoring { get; set; } = true;
        public bool Monitorable { get; set; } = true;
    }

    public partial class CollisionShape2D : Node2D
    {
        public bool Disabled { get; set; }
    }

    public partial class CollisionPolygon2D : Node2D
    {
        public Vector2[] Polygon { get; set; } = System.Array.Empty<Vector2>();
    }
}
