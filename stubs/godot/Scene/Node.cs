// Stand-in for the Godot engine: Node, the scene tree's building block.
using System;
using System.Collections.Generic;
using System.Linq;
using Godot.Collections;

namespace Godot
{
    public partial class Node : GodotObject
    {
        public new class MethodName : GodotObject.MethodName
        {
            public static readonly StringName QueueFree = "queue_free";
            public static readonly StringName AddChild = "add_child";
            public static readonly StringName RemoveChild = "remove_child";
        }

        public new class SignalName : GodotObject.SignalName
        {
            public static readonly StringName Ready = "ready";
            public static readonly StringName TreeEntered = "tree_entered";
            public static readonly StringName TreeExiting = "tree_exiting";
            public static readonly StringName TreeExited = "tree_exited";
            public static readonly StringName ChildEnteredTree = "child_entered_tree";
            public static readonly StringName ChildExitingTree = "child_exiting_tree";
            public static readonly StringName ChildOrderChanged = "child_order_changed";
        }

        public enum ProcessModeEnum
        {
            Inherit = 0,
            Pausable = 1,
            WhenPaused = 2,
            Always = 3,
            Disabled = 4,
        }

        public enum InternalMode
        {
            Disabled = 0,
            Front = 1,
            Back = 2,
        }

        private static long _nameCounter;
        private StringName _name = "";
        private Node _parent;
        private readonly List<Node> _children = new();
        private SceneTree _tree;
        private bool _readied;
        private int _authority = 1;

        public StringName Name
        {
            get => _name;
            set
            {
                // The name is not validated here, while Godot replaces characters a node name may
                // not hold, such as '/' or ':'.
                _name = value ?? "";
                _parent?.MakeNameUnique(this, false);
            }
        }

        public ProcessModeEnum ProcessMode { get; set; } = ProcessModeEnum.Inherit;

        /// <summary>The scene file this node was instantiated from, for a scene's root.</summary>
        public string SceneFilePath { get; set; } = "";

        public virtual void _Ready()
        {
        }

        public virtual void _EnterTree()
        {
        }

        public virtual void _ExitTree()
        {
        }

        public virtual void _Process(double delta)
        {
        }

        public virtual void _PhysicsProcess(double delta)
        {
        }

        public virtual void _Input(InputEvent @event)
        {
        }

        /// <summary>Engine classes do their per-frame work here (timers).</summary>
        internal virtual void EngineProcess(double delta)
        {
        }

        /// <summary>Engine classes react to entering the tree here (autoplay, autostart).</summary>
        internal virtual void EngineEnterTree()
        {
        }

        public bool IsInsideTree() => _tree != null;

        public SceneTree GetTree()
        {
            if (_tree == null)
            {
                GD.PushError($"{Name}: GetTree() called outside the tree");
            }

            return _tree;
        }

        public Node GetParent() => _parent;

        public T GetParent<T>() where T : class => (T)(object)_parent;

        public T GetParentOrNull<T>() where T : class => _parent as T;

        /// <summary>
        /// This stub has no internal children, so includeInternal here and the internal mode of
        /// AddChild are ignored.
        /// </summary>
        public Array<Node> GetChildren(bool includeInternal = false) => new(_children);

        public int GetChildCount(bool includeInternal = false) => _children.Count;

        public Node GetChild(int idx, bool includeInternal = false)
        {
            if (idx < 0)
            {
                idx += _children.Count;
            }

            // An index out of range throws ArgumentOutOfRangeException here, while Godot logs an
            // error and returns null.
            return _children[idx];
        }

        public T GetChild<T>(int idx, bool includeInternal = false) where T : class => (T)(object)GetChild(idx, includeInternal);

        /// <summary>
        /// Outside the tree this still builds a path from the topmost ancestor, while Godot reports
        /// an error and returns an empty path.
        /// </summary>
        public NodePath GetPath()
        {
            var parts = new List<string>();
            for (var n = this; n != null; n = n._parent)
            {
                parts.Add(n.Name);
            }

            parts.Reverse();
            return "/" + string.Join("/", parts);
        }

        public Node GetNode(NodePath path)
        {
            var node = Resolve(path);
            if (node == null)
            {
                GD.PushError($"Node not found: \"{path}\" (relative to \"{GetPath()}\")");
            }

            return node;
        }

        public T GetNode<T>(NodePath path) where T : class => (T)(object)GetNode(path);

        public Node GetNodeOrNull(NodePath path) => Resolve(path);

        public T GetNodeOrNull<T>(NodePath path) where T : class => Resolve(path) as T;

        /// <summary>
        /// Unique names (%Name) and property subpaths after a colon are not resolved here, as they
        /// are in Godot.
        /// </summary>
        private Node Resolve(NodePath path)
        {
            string text = path;
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            var current = this;
            if (text.StartsWith('/'))
            {
                current = _tree?.Root;
                var parts = text.Split('/', StringSplitOptions.RemoveEmptyEntries);
                if (current == null || parts.Length == 0 || parts[0] != current.Name)
                {
                    return null;
                }

                text = string.Join("/", parts.Skip(1));
            }

            foreach (var part in text.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                current = part switch
                {
                    "." => current,
                    ".." => current._parent,
                    _ => current._children.FirstOrDefault(c => c.Name == part),
                };
                if (current == null)
                {
                    return null;
                }
            }

            return current;
        }

        private void MakeNameUnique(Node child, bool forceReadableName)
        {
            if (child._name.IsEmpty)
            {
                child._name = "@" + child.GetType().Name + "@" + ++_nameCounter;
            }

            if (_children.Any(c => c != child && c._name == child._name))
            {
                // The suffixed name is not checked again, so it can still clash, while Godot
                // raises the number until the name is free.
                child._name = forceReadableName
                    ? child._name + (_children.Count + 1)
                    : "@" + child._name + "@" + ++_nameCounter;
            }
        }

        public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
        {
            // A node with no parent is not checked for being this node or one of its ancestors,
            // which Godot refuses.
            if (node._parent != null)
            {
                GD.PushError($"Can't add child '{node.Name}' to '{Name}', already has a parent '{node._parent.Name}'.");
                return;
            }

            node._parent = this;
            _children.Add(node);
            MakeNameUnique(node, forceReadableName);
            if (_tree != null)
            {
                node.PropagateEnterTree(_tree);
                EmitSignal(SignalName.ChildOrderChanged);
                node.PropagateReady();
            }
        }

        public void RemoveChild(Node node)
        {
            if (node._parent != this)
            {
                GD.PushError($"Cannot remove child '{node.Name}' as it is not a child of '{Name}'.");
                return;
            }

            var inTree = _tree != null;
            if (inTree)
            {
                node.PropagateExitTree();
            }

            _children.Remove(node);
            node._parent = null;
            if (inTree)
            {
                EmitSignal(SignalName.ChildOrderChanged);
                node.PropagateAfterExit();
            }
        }

        internal void PropagateEnterTree(SceneTree tree)
        {
            _tree = tree;
            StandIn.Guard($"{Name}._EnterTree", _EnterTree);
            EngineEnterTree();
            EmitSignal(SignalName.TreeEntered);
            _parent?.EmitSignal(SignalName.ChildEnteredTree, this);
            foreach (var child in _children.ToList())
            {
                if (child._parent == this)
                {
                    child.PropagateEnterTree(tree);
                }
            }
        }

        internal void PropagateReady()
        {
            foreach (var child in _children.ToList())
            {
                if (child._parent == this && child._tree != null)
                {
                    child.PropagateReady();
                }
            }

            if (!_readied && _tree != null && !Freed)
            {
                _readied = true;
                StandIn.Guard($"{Name}._Ready", _Ready);
                EmitSignal(SignalName.Ready);
            }
        }

        private void PropagateExitTree()
        {
            foreach (var child in Enumerable.Reverse(_children.ToList()))
            {
                child.PropagateExitTree();
            }

            StandIn.Guard($"{Name}._ExitTree", _ExitTree);
            EmitSignal(SignalName.TreeExiting);
            _parent?.EmitSignal(SignalName.ChildExitingTree, this);
            _tree = null;
        }

        private void PropagateAfterExit()
        {
            foreach (var child in _children.ToList())
            {
                child.PropagateAfterExit();
            }

            EmitSignal(SignalName.TreeExited);
        }

        public void QueueFree()
        {
            SceneTree.QueueDelete(this);
        }

        public override void Free()
        {
            if (Freed)
            {
                return;
            }

            _parent?.RemoveChild(this);
            foreach (var child in _children.ToList())
            {
                child.Free();
            }

            base.Free();
        }

        /// <summary>Pre-order walk of this node and its descendants.</summary>
        internal IEnumerable<Node> Walk()
        {
            yield return this;
            foreach (var child in _children.ToList())
            {
                if (child._parent != this)
                {
                    continue;
                }

                foreach (var n in child.Walk())
                {
                    yield return n;
                }
            }
        }

        /// <summary>Whether this node runs its frame callbacks now, given the tree's pause state.</summary>
        internal bool CanProcess()
        {
            var mode = ProcessMode;
            for (var n = _parent; mode == ProcessModeEnum.Inherit && n != null; n = n._parent)
            {
                mode = n.ProcessMode;
            }

            var paused = _tree != null && _tree.Paused;
            return mode switch
            {
                ProcessModeEnum.Always => true,
                ProcessModeEnum.Disabled => false,
                ProcessModeEnum.WhenPaused => paused,
                _ => !paused,
            };
        }

        public Tween CreateTween()
        {
            var tree = _tree ?? SceneTree.Main;
            var tween = tree.CreateTween();
            tween.BindNode(this);
            return tween;
        }

        public MultiplayerApi Multiplayer => GetMultiplayer();

        public MultiplayerApi GetMultiplayer() => (_tree ?? SceneTree.Main)?.GetMultiplayer();

        public void SetMultiplayerAuthority(int id, bool recursive = true)
        {
            _authority = id;
            if (recursive)
            {
                foreach (var child in _children)
                {
                    child.SetMultiplayerAuthority(id);
                }
            }
        }

        public int GetMultiplayerAuthority() => _authority;

        public bool IsMultiplayerAuthority() => GetMultiplayer()?.GetUniqueId() == _authority;

        public Error Rpc(StringName method, params Variant[] args) => GetMultiplayer().SendRpc(this, 0, method, args);

        public Error RpcId(long peerId, StringName method, params Variant[] args) =>
            GetMultiplayer().SendRpc(this, (int)peerId, method, args);

        public override string ToString() => $"{Name}:<{GetType().Name}#{GetInstanceId()}>";
    }
}
