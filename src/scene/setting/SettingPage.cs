using System;
using Godot;
using play_car.global_node;
using play_car.preform.ui.util.switch_button;
using play_car.scene.setting.brake_setting;
using play_car.scene.setting.cloud_save_list;
using play_car.util;

namespace play_car.scene.setting;

public partial class SettingPage : CanvasLayer
{
    /// <summary>
    /// Control scheme id, matched against the node names of the buttons in _optGroup, so those
    /// buttons must be named by number. Defaults to 1.
    /// </summary>
    private int _optType = 1;

    [Export]
    private ButtonGroup _optGroup;

    private PackedScene _cloudScene = ResourceLoader.Load<PackedScene>("res://scene/setting/cloud_save_list/CloudSaveList.tscn");
    [Export]
    private SwitchButton _bgMusic;

    [Export]
    private SwitchButton _soundEffect;

    [Export]
    private SwitchButton _vibrate;

    private PackedScene _scene = ResourceLoader.Load<PackedScene>("res://scene/setting/brake_setting/BrakeSetting.tscn");
    [Export]
    private SwitchButton _optVibrate;

    private string _language;

    public override void _Ready()
    {
        base._Ready();
        // Language is not read here; it only changes through the locale buttons below.
        var data = GlobalManager.ResourceNode.LoadUserSetting([
            UserSettingData.BgMusic, UserSettingData.SoundEffect, UserSettingData.Vibrate, UserSettingData.OptVibrate, UserSettingData.OptType
        ]);
        this._bgMusic.InitSwitch((bool)data[UserSettingData.BgMusic]);
        this._soundEffect.InitSwitch((bool)data[UserSettingData.SoundEffect]);
        this._vibrate.InitSwitch((bool)data[UserSettingData.Vibrate]);
        this._optVibrate.InitSwitch((bool)data[UserSettingData.OptVibrate]);
        this._optType = (int)data[UserSettingData.OptType];
        // Presses the button whose name equals the saved scheme number. If no name matches, no
        // button starts pressed.
        foreach (BaseButton btn in _optGroup.GetButtons())
        {
            if (btn.Name == _optType.ToString())
            {
                btn.ButtonPressed = true;
            }
        }
    }

    private void _on_save_pressed()
    {
        Godot.Collections.Dictionary<UserSettingData, Variant> data = new Godot.Collections.Dictionary<UserSettingData, Variant>();
        data.Add(UserSettingData.BgMusic, _bgMusic.GetState());
        data.Add(UserSettingData.SoundEffect, _soundEffect.GetState());
        data.Add(UserSettingData.Vibrate, _vibrate.GetState());
        data.Add(UserSettingData.OptVibrate, _optVibrate.GetState());
        data.Add(UserSettingData.OptType, _optType);
        // Language is stored only if a locale button was pressed on this page, so an untouched
        // language keeps its stored value.
        if (!string.IsNullOrEmpty(_language))
        {
            data.Add(UserSettingData.Language, _language);
        }
        // Settings are written before leaving, because GoHome replaces this scene.
        GlobalManager.ResourceNode.SaveUserSetting(data);
        SceneManager.GoHome();
    }

    private void _on_opt_pressed(bool pressed)
    {
        // The toggle also fires on release; only the press updates the scheme.
        if (pressed)
        {
            BaseButton btn = _optGroup.GetPressedButton();
            try
            {
                // A button name that is not a number falls back to scheme 1.
                this._optType = int.Parse(btn.Name);
            }
            catch (Exception)
            {
                _optType = 1;
            }
            GD.Print($"opt: {btn.Name}");
        }
    }

    private void _on_zh_cn_pressed()
    {
        GlobalManager.AudioNode.ButtonClickSound.Play();
        // The locale switches at once but is persisted only when save is pressed.
        TranslationServer.SetLocale("zh_CN");
        this._language = "zh_CN";
    }

    private void _on_us_pressed()
    {
        GlobalManager.AudioNode.ButtonClickSound.Play();
        TranslationServer.SetLocale("en");
        this._language = "en";
    }

    private void _on_cloud_save_pressed()
    {
        CloudSaveList cloudSaveList = _cloudScene.Instantiate<CloudSaveList>();
        AddChild(cloudSaveList);
    }

    private void _on_button_pressed()
    {
        BrakeSetting brakeSetting = _scene.Instantiate<BrakeSetting>();
        AddChild(brakeSetting);
    }

    private void _on_logout_pressed()
    {
        GamePlatformHandler.Logout();
    }
}
