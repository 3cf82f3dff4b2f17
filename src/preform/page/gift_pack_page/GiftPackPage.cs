/*
 * Keeps the video button hidden until the TapTapGlobal node emits RewardResult for a reward ad
 * that finished loading. _Ready connects that signal first, then asks GamePlatformHandler to load
 * an ad only while today's reward count is above zero. Closing the page frees it.
 */
using Godot;
using play_car.global_node;
using play_car.preform.page.finish_game.video_reward;
using play_car.util;

namespace play_car.preform.page.gift_pack_page;

/// <summary>
/// 商店礼包页面
/// </summary>
public partial class GiftPackPage : Control
{
    [Export] private VideoButton _videoButton;

    public override void _Ready()
    {
        base._Ready();
        _videoButton.Hide();
        GetNode<TapTapGlobal>("/root/TapTapGlobal")
            .Connect(TapTapGlobal.SignalName.RewardResult, new Callable(this, MethodName.RewardResult));
        // 今日还有奖励次数才加载广告
        if (GlobalManager.ResourceNode.GetUserData().GetDayRewardCount() > 0)
        {
            GamePlatformHandler.LoadRewardAd();
        }
    }

    private void RewardResult(int code, bool success)
    {
        // A failed result, or any code other than Load, leaves the button hidden.
        if (success && code == (int)RewardStatus.Load)
        {
            _videoButton.Show();
        }
    }

    private void _on_close_pressed()
    {
        QueueFree();
    }
}
