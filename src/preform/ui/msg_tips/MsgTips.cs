/*
 * Spawns one tips item per message inside the vertical container, which stacks them, and passes on
 * the message and its settings.
 */
using Godot;

namespace play_car.preform.ui.msg_tips;

public partial class MsgTips : CanvasLayer
{
    private PackedScene _scene = GD.Load<PackedScene>("res://preform/ui/msg_tips/tips_item/TipsItem.tscn");

    #region 节点注册

    [Export] private VBoxContainer _vbox;

    #endregion

    public void ShowMsgTips(string msg, bool warm = false, float ttl = 1.5f, bool unlock = false)
    {
        var msgTips = _scene.Instantiate<tips_item.TipsItem>();
        // Added before setup because the item's setup calls GetTree to build its tween.
        _vbox.AddChild(msgTips);
        msgTips.ShowMsgTips(msg, warm, ttl, unlock);
    }
}
