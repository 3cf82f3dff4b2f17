/*
 * Title menu that routes its buttons to other scenes. On the TapTap platform most of those routes
 * first need an anti-addiction compliance check. There, _Ready looks up the TapTap autoload and
 * listens for its compliance result. Start game either goes straight to the map list or asks
 * TapTap to run the check, and a successful result is saved to the user settings before the map
 * list opens. Garage, settings and shop only show a tip when the check has not passed, while the
 * TapTap page and achievement buttons are never gated.
 */
using Godot;
using play_car.global_node;
using play_car.scene.setting;
using play_car.util;
using SceneManager = play_car.global_node.SceneManager;

namespace play_car.scene.index;

public partial class Index : Control
{
    /// <summary>
    /// Set only on TapTap and stays null on other platforms.
    /// </summary>
    private TapTapGodot _taptap;

    public override void _Ready()
    {
        base._Ready();
        GlobalManager.AudioNode.PlayBgm("");
        if (GamePlatformHandler.PlatformIsTapTap())
        {
            _taptap = GetNode<TapTapGodot>("/root/TapTap");
            _taptap.Connect(TapTapGodot.SignalName.Compliance, new Callable(this, nameof(ComplianceCallBack)));
        }
    }

    private void ComplianceCallBack(bool success)
    {
        if (success)
        {
            // Persists the flag so later checks on TapTap can pass without running compliance
            // again.
            GlobalManager.ResourceNode.SaveUserSetting(new Godot.Collections.Dictionary<UserSettingData, Variant>()
            {
                { UserSettingData.IsCompliance, true }
            });
            SceneManager.ChangeScenePages("res://scene/map_list/MapList.tscn");
        }
        else
        {
            GlobalManager.MsgTips("无法进入游戏 请先通过防沉迷认证", true);
        }
    }
    
    private void _on_start_game_pressed()
    {
        if (QuickCheck())SceneManager.ChangeScenePages("res://scene/map_list/MapList.tscn");
        else
        {
            // Reached only when QuickCheck fails, which can only happen on TapTap, where _taptap
            // was assigned in _Ready.
            _taptap.TapTapCompliance();
        }
    }
    
    private void _on_garage_pressed()
    {
        if(QuickCheck())SceneManager.ChangeScenePages("res://scene/garage/Garage.tscn");
        else GlobalManager.MsgTips("无法进入游戏 请先通过防沉迷认证", true);
    }
    
    private void _on_setting_pressed()
    {
        if(QuickCheck())SceneManager.ChangeScenePages("res://scene/setting/SettingPage.tscn");
        else GlobalManager.MsgTips("无法进入游戏 请先通过防沉迷认证", true);
    }
    
    private void _on_tap_tap_pressed()
    {
        SceneManager.ChangeScenePages("res://scene/taptap_page/TapTapPage.tscn");
    }

    private void _on_shop_pressed()
    {
        if(QuickCheck())SceneManager.ChangeScenePages("res://scene/shop/ShopPage.tscn");
        else GlobalManager.MsgTips("无法进入游戏 请先通过防沉迷认证", true, 1f);
    }

    /// <summary>
    /// Returns true on every other platform, so the compliance gate applies only to TapTap builds.
    /// </summary>
    private bool QuickCheck()
    {
        if (GamePlatformHandler.PlatformIsTapTap())
        {
            return (bool)UserResource.IsCompliance;
        }
        return true;
    }

    private void _on_rank_button_pressed()
    {
        // This handler plays the click sound itself before opening the platform achievement page.
        GlobalManager.AudioNode.ButtonClickSound.Play();
        GamePlatformHandler.OpenAchievementPage();
    }
}
