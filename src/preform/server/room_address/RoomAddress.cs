using Godot;
using play_car.global_node;
using play_car.preform.server;

namespace play_car.preform.server.room_address
{
	public partial class RoomAddress : HBoxContainer
	{
		[Export] Label _address;

		ENetMultiplayerPeer _peer;

		/// <summary>
		/// Seconds since engine start, refreshed each time the entry is seen again.
		/// </summary>
		public ulong LastUnix;

		ServerPage _parent;

		RpcMessage _rpcNode;

		public override void _Ready()
		{
			base._Ready();
			// The row sits inside a container whose parent is expected to be the ServerPage; null
			// if placed elsewhere.
			_parent = GetParent().GetParentOrNull<ServerPage>();
			_rpcNode = GlobalManager.RpcMessageNode;
		}

		public void SetAddress(string address)
		{
			_address.Text = address;
			UpdateLastUnix();
		}

		public string GetAddress()
		{
			return _address.Text;
		}

		public void UpdateLastUnix()
		{
			LastUnix = Time.GetTicksMsec() / 1000;
		}

		void _on_button_pressed()
		{
			// Only the ASCII colon is accepted here, unlike the manual join box.
			string[] splits = _address.Text.Split(":");
			if (splits.Length != 2)
			{
				GD.Print("地址错误！");
				return;
			}

			_peer = new ENetMultiplayerPeer();

			if (_peer.CreateClient(splits[0], int.Parse(splits[1])) != Error.Ok)
			{
				GD.Print("连接服务器失败！");
				return;
			}

			Multiplayer.MultiplayerPeer = _peer;
			// The handlers are added on every press; the engine refuses a handler already connected
			// to a signal (with an error), so each event is still handled once.
			Multiplayer.PeerConnected += OnPeerConnected;
			Multiplayer.PeerDisconnected += OnPeerDisconnected;
			Multiplayer.ConnectedToServer += OnConnectedToServer;
			Multiplayer.ConnectionFailed += OnConnectionFailed;
			Multiplayer.ServerDisconnected += OnServerDisconnected;
		}

		void OnPeerConnected(long id)
		{
			GD.Print($"客户端玩家 {id} 已连接");
		}

		void OnPeerDisconnected(long id)
		{
			GD.Print($"玩家 {id} 已断开");
		}

		void OnConnectedToServer()
		{
			GD.Print("成功连接到服务器");
			// Null-conditional call so a row outside a ServerPage still connects without updating
			// the lobby.
			_parent?.JoinRoomSuccess("加入房间成功");
			// Inside a ServerPage the page's own ConnectedToServer handler already sends the join
			// message, so the row sends it only when it stands elsewhere.
			if (_parent == null) _rpcNode.RpcId(1, RpcMessage.MethodName.SendMessage, "join_room");
		}

		void OnConnectionFailed()
		{
			GD.PrintErr("连接服务器失败");
		}

		void OnServerDisconnected()
		{
			GD.Print("服务器断开连接");
		}
	}
}
