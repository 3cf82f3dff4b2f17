/*
 * Looks up the other autoload nodes under /root in _Ready and publishes them through static
 * fields, so any script can reach them without a node path. It also creates the top message tip as
 * its own child. The fields stay null until this _Ready runs, and all but GameData use
 * GetNodeOrNull, so a missing autoload leaves its field null instead of throwing.
 */
using Godot;
using play_car.preform.ui.msg_tips;

namespace play_car.global_node;

// 全局的节点管理
public partial class GlobalManager : Node
{
    // 顶部滚动提示
    private static MsgTips _msgNode;

    // 全局地图和元素, 服相关
    public static GlobalGameObject ObjectNode;

    // 游戏服务
    public static RpcMessage RpcMessageNode;

    // 本地存储
    public static GameData GameDataNode;

    // 资源数值管理
    public static UserResource ResourceNode;

    // 音乐
    public static GlobalAudio AudioNode;

    // 全局信号
    public static GlobalSignalNode GlobalSignal;

    // 预制
    private PackedScene _msgScene = GD.Load<PackedScene>("res://preform/ui/msg_tips/MsgTips.tscn");

    public override void _Ready()
    {
        base._Ready();
        GameDataNode = GetNode<GameData>("/root/GameData");
        ObjectNode = GetNodeOrNull<GlobalGameObject>("/root/GlobalGameObject");
        ResourceNode = GetNodeOrNull<UserResource>("/root/UserResource");
        RpcMessageNode = GetNodeOrNull<RpcMessage>("/root/RpcMessage");
        AudioNode = GetNodeOrNull<GlobalAudio>("/root/GlobalAudio");
        GlobalSignal = GetNodeOrNull<GlobalSignalNode>("/root/GlobalSignalNode");

        _msgNode = _msgScene.Instantiate<MsgTips>();
        AddChild(_msgNode);
    }

    // 消息提示
    public static void MsgTips(string msg, bool warn = false, float ttl = 1, bool unlock = false)
    {
        // The null-conditional call makes this a silent no-op before _Ready has created the tip
        // node.
        _msgNode?.ShowMsgTips(msg, warn, ttl, unlock);
    }
}
