/*
 * Runs a two-player room over Godot RPCs. Every peer routes text messages through SendMessage, but
 * only the server acts on join, ready and leave messages. When two peers have joined, every peer
 * builds a car spawner. When both are ready, the server spawns one car per peer and broadcasts
 * game_begin, which each peer turns into the GameBegin signal.
 */
using Godot;
using Godot.Collections;
using play_car.vo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace play_car.global_node
{
    public partial class RpcMessage : Node
    {
        /// <summary>
        /// Filled only on the server and keyed by peer id; each entry holds the chosen car name and
        /// whether that peer has sent player_ready.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int,CarSpawnData> _peers = new System.Collections.Generic.Dictionary<int,CarSpawnData>();
        private const int RoomSize = 2;

        private int _roomCurrentNumber = 0;

        [Signal]
        public delegate void GameBeginEventHandler();
        

        [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
        public void SendMessage(string msg)
        {
            
            var peerId = Multiplayer.GetRemoteSenderId();
            if (peerId == 0) peerId = 1; // 如果是本地服务器调用（即主机自己），则使用 ID 1

            // 处理来自对等方的消息
            if (Multiplayer.IsServer())
            {
                ServerMsgHandler(peerId,msg);
            }
            // Checked on every peer, so each client raises GameBegin when the server's broadcast
            // arrives.
            if (msg == "game_begin") 
            {
                EmitSignal(SignalName.GameBegin);                
            }
            GD.Print($"Received message from peer {peerId}: {msg} {_peers.Count}");
        }

        public void ServerMsgHandler(int peerId,string msg)
        {
            if (msg.StartsWith("player_ready"))
            {
                // A message such as player_ready:name splits into two parts; with no text after
                // the colon, nothing changes.
                var parts = msg.Split(":");
                if (parts.Length < 2)
                {
                    return;
                }
                var carName = parts[1];
                     
                // 不在房间或已准备过的玩家不再触发开局
                if (!_peers.TryGetValue(peerId, out var carSpawnData) || carSpawnData.Ready) return;
                carSpawnData.CarName = carName;
                carSpawnData.Ready = true;
                // The earlier Ready check means a repeated player_ready from the same peer cannot
                // start the game a second time.
                if (_peers.Count == RoomSize && _peers.Values.All(p => p.Ready))
                {
                    CreateCar();
                    // Rpc reaches only the other peers, so the server calls SendMessage itself to
                    // emit its own GameBegin.
                    Rpc(MethodName.SendMessage, "game_begin");
                    SendMessage("game_begin");
                }
            }
            else if (msg == "join_room")
            {
                //测试
                CarSpawnData carSpawnData = new CarSpawnData()
                {
                    PeerId = peerId,
                    CarName = "oneCar"
                };
                // TryAdd keeps the first entry, so a repeated join_room does not reset that peer's
                // readiness.
                _peers.TryAdd(peerId, carSpawnData);
                

                // Any join_room that arrives while two or more peers are stored reruns spawner
                // creation for every peer.
                if (_peers.Count >=RoomSize)
                {
                    //创建Spawn
                    foreach (var pair in _peers)
                    {
                        if (pair.Key != 1)
                        {
                            // Remote peers build their spawner through an authority RPC; the host,
                            // id 1, builds its own directly.
                            RpcId(pair.Key, MethodName.CreateCarSpawner);
                        }
                        else
                        {
                            CreateCarSpawner();
                        }
                        
                    }
                }
                    
            }
            else if (msg == "leave_room")
            {
                _peers.Remove(peerId);
            }
        }

        public void CreateCar()
        {
            GD.Print("所有玩家都准备，创建汽车");
            //所有玩家都准备 开始创建车辆
            foreach (var pair in _peers)
            {
                Dictionary dictionary = new Dictionary { 
                        { "peerId", pair.Key},
                        { "carName", pair.Value.CarName}
                     };
                // The spawner passes this dictionary to CarSpawn, its SpawnFunction, to build the
                // car node.
                GlobalManager.ObjectNode.GetPropNode().GetSpawner().Spawn(dictionary);
            }
        }

        [Rpc(MultiplayerApi.RpcMode.Authority)]
        public  void CreateCarSpawner()
        {
            GD.Print("创建车辆同步节点");
            var spawner = new MultiplayerSpawner
            {
                Name = "CarsNode",
                SpawnPath = new NodePath("."),
                SpawnFunction = new Callable(this, MethodName.CarSpawn)
            };
           
            //添加inGameNode
            GlobalManager.ObjectNode.GetPropNode().AddSpawner(spawner);
        }

        private Node CarSpawn(Variant data)
        {
            var dic = (Dictionary)data;
            var peerId = (int)dic["peerId"];
            var carName = (string)dic["carName"];
            var scene = GD.Load<PackedScene>("res://preform/car/car_one/CarOne.tscn");
            var sceneInstance = scene.Instantiate();
            sceneInstance.Name = $"Player_{peerId}";
            // The peer the car was spawned for becomes its multiplayer authority.
            sceneInstance.SetMultiplayerAuthority(peerId);
            return sceneInstance;
        }
        
    }
}
