// Stand-in for the Godot engine: the SceneTree main loop, its root window and the frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public partial class MainLoop : GodotObject
    {
        public virtual bool _PhysicsProcess(double delta) => false;

        public virtual bool _Process(double delta) => false;
    }

    public partial class Viewport : Node
    {
    }

    public partial class Window : Viewport
    {
    }

    public partial class SubViewport : Viewport
    {
    }

    public partial class SceneTree : MainLoop
    {
        private static readonly List<Node> DeleteQueue = new();
        private readonly List<Tween> _tweens = new();
        private readonly MultiplayerApi _multiplayer;
        private string _pendingScene;

        /// <summary>The tree the game was booted into; Time and Input follow it.</summary>
        public static SceneTree Main { get; internal set; }

        public SceneTree()
        {
            Root = new Window { Name = "root" };
            _multiplayer = new MultiplayerApi(this);
            Root.PropagateEnterTree(this);
            Root.PropagateReady();
        }

        public Window Root { get; }

        public Node CurrentScene { get; set; }

        public bool Paused { get; set; }

        public bool QuitRequested { get; private set; }

        public int ExitCode { get; private set; }

        /// <summary>The physics step the last frame ran with; MoveAndSlide moves by it.</summary>
        internal double PhysicsDelta { get; private set; } = 1.0 / 60.0;

        public void Quit(int exitCode = 0)
        {
            QuitRequested = true;
            ExitCode = exitCode;
        }

        public Tween CreateTween()
        {
            var tween = new Tween(this);
            _tweens.Add(tween);
            return tween;
        }

        public MultiplayerApi GetMultiplayer(NodePath forPath = null) => _multiplayer;

        public Error ChangeSceneToFile(string path)
        {
            // A path ending in .tscn is accepted here even when ResourceLoader can't find it,
            // while Godot returns CantOpen when the scene fails to load.
            if (!ResourceLoader.Exists(path) && !path.EndsWith(".tscn"))
            {
                return Error.CantOpen;
            }

            _pendingScene = path;
            return Error.Ok;
        }

        internal static void QueueDelete(Node node)
        {
            lock (DeleteQueue)
            {
                if (!DeleteQueue.Contains(node))
                {
                    DeleteQueue.Add(node);
                }
            }
        }

        internal static void ResetQueues()
        {
            lock (DeleteQueue)
            {
                DeleteQueue.Clear();
            }

            MessageQueue.Clear();
        }

        /// <summary>Adds a scene as the current one at once (the boot's main scene).</summary>
        internal void SetScene(Node scene)
        {
            if (CurrentScene != null && GodotObject.IsInstanceValid(CurrentScene))
            {
                CurrentScene.Free();
            }

            CurrentScene = scene;
            if (scene != null)
            {
                Root.AddChild(scene);
            }
        }

        public override bool _PhysicsProcess(double delta)
        {
            PhysicsDelta = delta;
            foreach (var node in Root.Walk().ToList())
            {
                if (node.Freed || node.GetTreeOrNull() != this || !node.CanProcess())
                {
                    continue;
                }

                StandIn.Guard($"{node.Name}._PhysicsProcess", () => node._PhysicsProcess(delta));
            }

            EndOfStep();
            return QuitRequested;
        }

        public override bool _Process(double delta)
        {
            _multiplayer.Poll();
            // Nodes run in tree order here, while Godot sorts them by process priority, which this
            // stub does not have.
            foreach (var node in Root.Walk().ToList())
            {
                if (node.Freed || node.GetTreeOrNull() != this || !node.CanProcess())
                {
                    continue;
                }

                StandIn.Guard($"{node.Name}._Process", () => node._Process(delta));
                StandIn.Guard($"{node.Name} engine step", () => node.EngineProcess(delta));
            }

            foreach (var tween in _tweens.ToList())
            {
                if (!tween.Step(delta))
                {
                    _tweens.Remove(tween);
                }
            }

            if (this == Main)
            {
                Time.Advance(delta);
            }

            EndOfStep();
            ApplySceneChange();
            return QuitRequested;
        }

        /// <summary>Runs deferred calls and sets, then frees the queued nodes.</summary>
        private void EndOfStep()
        {
            MessageQueue.Flush();
            List<Node> queued;
            lock (DeleteQueue)
            {
                queued = DeleteQueue.ToList();
                DeleteQueue.Clear();
            }

            foreach (var node in queued)
            {
                if (GodotObject.IsInstanceValid(node))
                {
                    node.Free();
                }
            }
        }

        private void ApplySceneChange()
        {
            if (_pendingScene == null)
            {
                return;
            }

            var packed = ResourceLoader.Load<PackedScene>(_pendingScene);
            _pendingScene = null;
            var scene = packed.Instantiate();
            StandIn.SceneChanged(packed.ResourcePath);
            SetScene(scene);
        }

        internal IEnumerable<Tween> Tweens => _tweens;
    }

    public partial class Node
    {
        internal SceneTree GetTreeOrNull() => _tree;
    }
}
