/*
 * Lets a player host or join a multiplayer room over ENet and reports readiness to the host, which
 * is peer 1. Hosting opens a server on a random port, shows the local IPv4 address and port, and
 * sends "join_room" straight to the local RpcMessage node. Joining checks a typed "ip:port"
 * address and starts a client. The "join_room" RPC to peer 1 waits for the ConnectedToServer
 * signal, which _Ready subscribes, so _Ready must run before any button press. The page hides
 * itself when the RpcMessage node emits GameBegin.
 */
using Godot;
using play_car.global_node;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

//房间管理器

namespace play_car.preform.server
{
    public partial class ServerPage : Control
    {
        [Export]Timer _timer;
        [Export] VBoxContainer _buttons;
        [Export] Label _tipsLabel;
        [Export] Button _readyButton;
        [Export] TextEdit _address;

        ENetMultiplayerPeer _peer;
        /// <summary>
        /// The 8989 start value is replaced by a random port each time a room is created.
        /// </summary>
        int _serverPort = 8989;

        RpcMessage _rpcNode;


        public override void _Ready()
        {
            base._Ready();
            _rpcNode = GlobalManager.RpcMessageNode;
            _rpcNode.Connect(RpcMessage.SignalName.GameBegin, Callable.From(Hide));
            Multiplayer.PeerConnected += OnPeerConnected;
            Multiplayer.PeerDisconnected += OnPeerDisconnected;
            Multiplayer.ConnectedToServer += OnConnectedToServer;
            Multiplayer.ConnectionFailed += OnConnectionFailed;
            Multiplayer.ServerDisconnected += OnServerDisconnected;
        }

        void _on_create_room_pressed()
        {
            _peer = new ENetMultiplayerPeer();
            // GD.RandRange with ints includes both ends, so the port falls in 20000..40000.
            _serverPort = GD.RandRange(20000, 40000);
            Godot.Error e = _peer.CreateServer(_serverPort);
            if (e != Error.Ok)
            {
                GD.PrintErr("服务器启动失败: ", e);
                return;
            }
            Multiplayer.MultiplayerPeer = _peer;
            JoinRoomSuccess("房间: " + GetLocalIpAddress() + ":" + _serverPort);
            // The host is peer 1 itself, so it calls SendMessage locally, while clients reach it
            // with RpcId(1, ...).
            GlobalManager.RpcMessageNode.SendMessage("join_room");
        }

        public void JoinRoomSuccess(string tips)
        {
            // Both the hosting path and the client's ConnectedToServer path end here, swapping the
            // create and join buttons for the ready button.
            _timer.Stop();
            _tipsLabel.Text = tips;
            _buttons.Visible = false;
            _readyButton.Visible = true;
        }

        void _on_ready_button_pressed()
        {
            _readyButton.Visible = false;
            // 客户端的准备与加入一样发给主机(peer 1)
            if (Multiplayer.IsServer()) GlobalManager.RpcMessageNode.SendMessage("player_ready:carOne");
            else _rpcNode.RpcId(1, RpcMessage.MethodName.SendMessage, "player_ready:carOne");
        }

        void OnPeerConnected(long id)
        {
            GD.Print($"客户端 {id} 已连接");
        }

        void OnPeerDisconnected(long id)
        {
            GD.Print($"客户端 {id} 已断开");
        }

        void _on_join_room_pressed()
        {
            string address = _address.Text;

            // 檢查格式
            if (string.IsNullOrWhiteSpace(address))
            {
                GD.Print("地址为空");
                return;
            }

            string[] parts = address.Split(new[] { ':', '：' });

            if (parts.Length != 2)
            {
                GD.Print("地址格式错误");
                return;
            }

            // 驗證 IP 地址格式
            if (!IPAddress.TryParse(parts[0], out _))
            {
                GD.Print("IP格式错误");
                return;
            }

            // 驗證端口號格式
            if (!int.TryParse(parts[1], out int port) || port < 1 || port > 65535)
            {
                GD.Print("端口错误");
                return;
            }
            // 创建连接
            _peer = new ENetMultiplayerPeer();

            // Error.Ok only means the client started. Whether it connects is reported later
            // through ConnectedToServer or ConnectionFailed.
            if (_peer.CreateClient(parts[0], port) != Error.Ok)
            {
                GD.Print("连接服务器失败！");
                return;
            }

            Multiplayer.MultiplayerPeer = _peer;

            
        }


        void OnConnectedToServer()
        {
            GD.Print("成功连接到服务器");
            JoinRoomSuccess("加入房间成功");
            // The join RPC is sent only here because RpcId to peer 1 needs an established
            // connection.
            _rpcNode.RpcId(1, RpcMessage.MethodName.SendMessage,"join_room");
        }

        void OnConnectionFailed()
        {
            GD.PrintErr("连接服务器失败");
        }

        void OnServerDisconnected()
        {
            GD.Print("服务器断开连接");
        }

        //获得本机ip地址
        string GetLocalIpAddress()
        {
            string defaultIp = "127.0.0.1";

            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties properties = ni.GetIPProperties();
                    foreach (UnicastIPAddressInformation addr in properties.UnicastAddresses)
                    {
                        if (addr.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            string ip = addr.Address.ToString();

                            // 排除127.0.0.1和169.254
                            if (ip.StartsWith("127.") || ip.StartsWith("169.254"))
                                continue;

                            // 192.168和10.开头的地址优先返回
                            if (ip.StartsWith("192.168.") || ip.StartsWith("10."))
                                return ip;

                            defaultIp = ip;
                        }
                    }
                }
            }

            return defaultIp;
        }
	}
}
