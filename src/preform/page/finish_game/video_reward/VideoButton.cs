using Godot;
using play_car.global_node;
using play_car.util;

namespace play_car.preform.page.finish_game.video_reward;

/// <summary>
/// 看激励视频领奖励的按钮
/// </summary>
public partial class VideoButton : TextureButton
{
    public override void _Ready()
    {
        base._Ready();
        GetNode<TapTapGlobal>("/root/TapTapGlobal")
            .Connect(TapTapGlobal.SignalName.RewardResult, new Callable(this, MethodName.RewardResult));
    }

    private void _on_pressed()
    {
        GamePlatformHandler.PlayAd();
    }

    /// <summary>
    /// Only a shown button pays, so an earned reward is paid once by the page that played it.
    /// </summary>
    private void RewardResult(int code, bool success)
    {
        if (code != (int)RewardStatus.Earned || !success || !Visible)
        {
            return;
        }

        GlobalManager.ResourceNode.GetUserData().AddDayRewardCount();
        // 奖励 金币+23 钻石+1
        GlobalManager.ResourceNode.UpdateCoin(23, 1);
        Hide();
    }
}
