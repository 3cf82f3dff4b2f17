// Stand-in for the Godot engine: high-level multiplayer inside one process. An ENetMultiplayerPeer
// server listens on its port; a client reaches it, at a loopback address or one of this machine's
// own, on its tree's next frame (PeerConnected and ConnectedToServer, else ConnectionFailed); Rpc
// and RpcId call the method on the node at the same path on the other side, on that side's next
// frame, with GetRemoteSenderId set; a spawner's Spawn also spawns on the other side. Nothing leaves
// the process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;

namespace Godot
{
    /// <summary>
    /// Keeps ENet servers in a static table keyed by port. In Poll, a connecting client's
    /// MultiplayerApi finds its server in that table, and each side then keeps the other in _links,
    /// keyed by peer id. RPCs and spawns are queued through those links into the target's inbox and
    /// run on that side's next Poll.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RpcAttribute : Attribute
    {
        public RpcAttribute(MultiplayerApi.RpcMode mode = MultiplayerApi.RpcMode.Authority)
        {
            Mode = mode;
        }

        public MultiplayerApi.RpcMode Mode { get; }
        public bool CallLocal { get; init; }
    }

    public partial class PacketPeer : RefCounted
    {
    }

    public partial class MultiplayerPeer : PacketPeer
    {
        public enum ConnectionStatus
        {
            Disconnected = 0,
            Connecting = 1,
            Connected = 2,
        }

        internal int UniqueId = 1;
        internal ConnectionStatus Status = ConnectionStatus.Disconnected;

        public int GetUniqueId() => UniqueId;

        public virtual void Close()
        {
            Status = ConnectionStatus.Disconnected;
        }
    }

    public partial class ENetMultiplayerPeer : MultiplayerPeer
    {
        internal static readonly Dictionary<int, ENetMultiplayerPeer> Servers = new();

        internal bool IsServerPeer;
        internal int Port;
        internal string Address;
        internal MultiplayerApi Api;

        /// <summary>Whether an address names this machine, where the process's servers listen.</summary>
        internal static bool ThisMachine(string address) =>
            address == "localhost" || IPAddress.TryParse(address, out var ip) && (IPAddress.IsLoopback(ip)
                || NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Any(a => a.Address.Equals(ip)));

        public Error CreateServer(int port, int maxClients = 32, int maxChannels = 0, int inBandwidth = 0, int outBandwidth = 0)
        {
            if (port < 0 || port > 65535)
            {
                return Error.InvalidParameter;
            }

            lock (Servers)
            {
                if (Servers.ContainsKey(port))
                {
                    GD.PushError($"Couldn't create an ENet host on port {port}.");
                    return Error.CantCreate;
                }

                Servers[port] = this;
            }

            IsServerPeer = true;
            Port = port;
            UniqueId = 1;
            Status = ConnectionStatus.Connected;
            return Error.Ok;
        }

        public Error CreateClient(string address, int port, int channelCount = 0, int inBandwidth = 0, int outBandwidth = 0, int localPort = 0)
        {
            if (string.IsNullOrEmpty(address) || port < 1 || port > 65535)
            {
                return Error.InvalidParameter;
            }

            Port = port;
            Address = address;
            UniqueId = GD.RandRange(2, int.MaxValue - 1);
            Status = ConnectionStatus.Connecting;
            return Error.Ok;
        }

        /// <summary>
        /// Close only unregisters the port: links already made stay, and no PeerDisconnected or
        /// ServerDisconnected is emitted anywhere here, while Godot reports the drop to the other
        /// side.
        /// </summary>
        public override void Close()
        {
            lock (Servers)
            {
                if (IsServerPeer && Servers.GetValueOrDefault(Port) == this)
                {
                    Servers.Remove(Port);
                }
            }

            base.Close();
        }
    }

    public partial class MultiplayerApi : RefCounted
    {
        public enum RpcMode
        {
            Disabled = 0,
            AnyPeer = 1,
            Authority = 2,
        }

        public new class SignalName : RefCounted.SignalName
        {
            public static readonly StringName PeerConnected = "peer_connected";
            public static readonly StringName PeerDisconnected = "peer_disconnected";
            public static readonly StringName ConnectedToServer = "connected_to_server";
            public static readonly StringName ConnectionFailed = "connection_failed";
            public static readonly StringName ServerDisconnected = "server_disconnected";
        }

        public delegate void PeerConnectedEventHandler(long id);

        public delegate void PeerDisconnectedEventHandler(long id);

        public event PeerConnectedEventHandler PeerConnected
        {
            add => Connect(SignalName.PeerConnected, Callable.CreateFromDelegate(value));
            remove => Disconnect(SignalName.PeerConnected, Callable.CreateFromDelegate(value));
        }

        public event PeerDisconnectedEventHandler PeerDisconnected
        {
            add => Connect(SignalName.PeerDisconnected, Callable.CreateFromDelegate(value));
            remove => Disconnect(SignalName.PeerDisconnected, Callable.CreateFromDelegate(value));
        }

        public event Action ConnectedToServer
        {
            add => Connect(SignalName.ConnectedToServer, Callable.From(value));
            remove => Disconnect(SignalName.ConnectedToServer, Callable.From(value));
        }

        public event Action ConnectionFailed
        {
            add => Connect(SignalName.ConnectionFailed, Callable.From(value));
            remove => Disconnect(SignalName.ConnectionFailed, Callable.From(value));
        }

        public event Action ServerDisconnected
        {
            add => Connect(SignalName.ServerDisconnected, Callable.From(value));
            remove => Disconnect(SignalName.ServerDisconnected, Callable.From(value));
        }

        private readonly SceneTree _tree;
        private readonly Dictionary<int, MultiplayerApi> _links = new();
        private readonly Queue<Action> _inbox = new();
        private MultiplayerPeer _peer;
        private int _sender;

        internal MultiplayerApi(SceneTree tree)
        {
            _tree = tree;
        }

        public MultiplayerApi()
        {
        }

        public MultiplayerPeer MultiplayerPeer
        {
            get => _peer;
            set
            {
                _peer = value;
                if (value is ENetMultiplayerPeer enet)
                {
                    enet.Api = this;
                }
            }
        }

        public int GetUniqueId() => _peer?.GetUniqueId() ?? 1;

        public bool IsServer() => _peer is not ENetMultiplayerPeer enet || enet.IsServerPeer;

        public int GetRemoteSenderId() => _sender;

        private void Enqueue(Action action)
        {
            lock (_inbox)
            {
                _inbox.Enqueue(action);
            }
        }

        /// <summary>The frame's network step: finish a pending connection, then handle what arrived.</summary>
        internal void Poll()
        {
            if (_peer is ENetMultiplayerPeer { IsServerPeer: false, Status: MultiplayerPeer.ConnectionStatus.Connecting } client)
            {
                ENetMultiplayerPeer server;
                lock (ENetMultiplayerPeer.Servers)
                {
                    server = ENetMultiplayerPeer.Servers.GetValueOrDefault(client.Port);
                }

                if (server?.Api == null || server.Status != MultiplayerPeer.ConnectionStatus.Connected
                    || !ENetMultiplayerPeer.ThisMachine(client.Address))
                {
                    client.Status = MultiplayerPeer.ConnectionStatus.Disconnected;
                    EmitSignal(SignalName.ConnectionFailed);
                }
                else
                {
                    var host = server.Api;
                    client.Status = MultiplayerPeer.ConnectionStatus.Connected;
                    _links[1] = host;
                    var id = client.UniqueId;
                    host.Enqueue(() =>
                    {
                        host._links[id] = this;
                        host.EmitSignal(SignalName.PeerConnected, (long)id);
                    });
                    EmitSignal(SignalName.PeerConnected, 1L);
                    EmitSignal(SignalName.ConnectedToServer);
                }
            }

            while (true)
            {
                Action next;
                lock (_inbox)
                {
                    if (_inbox.Count == 0)
                    {
                        return;
                    }

                    next = _inbox.Dequeue();
                }

                StandIn.Guard("multiplayer", next);
            }
        }

        internal Error SendRpc(Node node, int peerId, StringName method, Variant[] args)
        {
            var path = node.GetPath();
            var self = GetUniqueId();
            var rpc = FindRpc(node, method);
            if (rpc.Method == null)
            {
                GD.PushError($"RPC '{method}' on {path} is not declared with [Rpc].");
                return Error.Unavailable;
            }

            // A client's links hold only the server, so its Rpc to all (peer id 0) reaches the
            // server alone, where Godot relays it to the other clients too. A negative id finds no
            // link and sends nothing, where Godot sends to all but that peer.
            var targets = peerId == 0 ? _links.Values.ToList()
                : _links.TryGetValue(peerId, out var one) ? new List<MultiplayerApi> { one }
                : new List<MultiplayerApi>();
            foreach (var target in targets)
            {
                target.Enqueue(() => target.Deliver(path, method, args, self));
            }

            if (rpc.Attribute.CallLocal && (peerId == 0 || peerId == self))
            {
                Deliver(path, method, args, self);
            }

            return Error.Ok;
        }

        private static (MethodInfo Method, RpcAttribute Attribute) FindRpc(Node node, string method)
        {
            for (var t = node.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == method && x.IsDefined(typeof(RpcAttribute)));
                if (m != null)
                {
                    return (m, m.GetCustomAttribute<RpcAttribute>());
                }
            }

            return (null, null);
        }

        private void Deliver(NodePath path, StringName method, Variant[] args, int sender)
        {
            var node = _tree.Root.GetNodeOrNull(path);
            if (node == null)
            {
                GD.PushError($"RPC to missing node {path}.");
                return;
            }

            var rpc = FindRpc(node, method);
            if (rpc.Method == null || rpc.Attribute.Mode == RpcMode.Disabled
                || rpc.Attribute.Mode == RpcMode.Authority && sender != node.GetMultiplayerAuthority())
            {
                GD.PushError($"RPC '{method}' on {path} refused from peer {sender}.");
                return;
            }

            var previous = _sender;
            _sender = sender;
            try
            {
                StandIn.Guard($"rpc {path}.{method}", () => Reflect.CallMethod(node, method, args));
            }
            finally
            {
                _sender = previous;
            }
        }

        internal void ReplicateSpawn(MultiplayerSpawner spawner, Variant data)
        {
            var path = spawner.GetPath();
            // This sends to the peers linked now, from either side; Godot spawns only from the
            // authority and also replays earlier spawns to peers that join later.
            foreach (var target in _links.Values.ToList())
            {
                target.Enqueue(() =>
                {
                    if (target._tree.Root.GetNodeOrNull(path) is MultiplayerSpawner remote)
                    {
                        remote.SpawnHere(data);
                    }
                    else
                    {
                        GD.PushError($"Spawn on missing spawner {path}.");
                    }
                });
            }
        }
    }

    public partial class MultiplayerSpawner : Node
    {
        public NodePath SpawnPath { get; set; } = new();
        public Callable SpawnFunction { get; set; }

        public Node Spawn(Variant data = default)
        {
            var node = SpawnHere(data);
            GetMultiplayer()?.ReplicateSpawn(this, data);
            return node;
        }

        internal Node SpawnHere(Variant data)
        {
            var node = SpawnFunction.Call(data).Obj as Node;
            if (node != null)
            {
                GetNode(SpawnPath)?.AddChild(node);
            }

            return node;
        }
    }
}
