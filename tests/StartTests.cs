/*
 * Boots the game through the Game harness and checks the first boot's node order, save creation
 * and reload, main menu buttons that change scene only after a frame, stacked tips that expire on
 * their own timers, and background music that follows the shop and home scenes. Each test builds a
 * fresh Game in a using block. Passing game.DataHome to a later Game reuses the earlier boot's
 * user folder, which is how the reload cases read back what was written before. Every test ends
 * with Game.NoErrors, so any engine error logged during the test fails it.
 */
using System.IO;
using System.Linq;
using Godot;
using play_car.global_node;
using play_car.preform.car;
using play_car.preform.ui.msg_tips;
using play_car.preform.ui.msg_tips.tips_item;
using play_car.scene.index;
using Xunit;

namespace play_car.tests;

/// <summary>Jobs 1 to 3: start, main menu, tips, scene change and music.</summary>
public class StartTests
{
    [Fact]
    public void FirstStartCreatesTheSaveAndASecondStartLoadsIt()
    {
        using var game = new Game();
        // The root's children are compared in order: the global nodes come first and the main
        // scene Index comes last.
        var names = game.Tree.Root.GetChildren().Select(n => (string)n.Name).ToArray();
        Assert.Equal(new[]
        {
            "TapTap", "TapTapGlobal", "GameData", "GlobalAudio", "UserResource", "GlobalGameObject", "RpcMessage",
            "GlobalSignalNode", "SceneManager", "GlobalManager", "Index",
        }, names);
        Assert.IsType<Index>(game.Scene);
        Assert.True(File.Exists(Path.Combine(game.UserDir, "user_data.tres")));
        Assert.True(File.Exists(Path.Combine(game.UserDir, "user_config.tres")));
        var data = GlobalManager.ResourceNode.GetUserData();
        Assert.Equal(new[] { CarCodes.Yellow }, data.CarsData.Keys.ToArray());

        // The coin count is changed and saved so the second boot can show that saved data survives
        // a restart.
        data.GoldCoin = 77;
        GlobalManager.ResourceNode.SaveUserData();
        // The config is written by hand. The second boot must apply it: BgMusic false mutes only
        // the Bgm bus, OptType becomes 3, and the locale becomes en.
        var config = new ConfigFile();
        config.SetValue("settings", "BgMusic", false);
        config.SetValue("settings", "Vibrate", false);
        config.SetValue("settings", "Ghost", false);
        config.SetValue("settings", "OptType", 3);
        config.SetValue("settings", "Language", "en");
        Assert.Equal(Error.Ok, config.Save("user://user_config.tres"));

        using var again = new Game(dataHome: game.DataHome);
        Assert.Equal(77, GlobalManager.ResourceNode.GetUserData().GoldCoin);
        Assert.Equal(new[] { CarCodes.Yellow }, GlobalManager.ResourceNode.GetUserData().CarsData.Keys.ToArray());
        Assert.True(AudioServer.IsBusMute(AudioServer.GetBusIndex("Bgm")));
        Assert.False(AudioServer.IsBusMute(AudioServer.GetBusIndex("Master")));
        Assert.False(UserResource.Vibrate);
        Assert.False(UserResource.Ghost);
        // Enemy is not in the written config, yet it reads true, so a key missing from the file
        // keeps its default.
        Assert.True(UserResource.Enemy);
        Assert.Equal(3, UserResource.OptType);
        Assert.Equal("en", TranslationServer.GetLocale());
        Game.NoErrors();

        // A save that is not user data starts over with the first run's data.
        File.WriteAllText(Path.Combine(game.UserDir, "user_data.tres"), "{");
        // "{" is not a loadable resource, so this boot falls back to first-run data: only the
        // Yellow car and 0 coins instead of 77.
        using var corrupt = new Game(dataHome: game.DataHome);
        Assert.Equal(new[] { CarCodes.Yellow }, GlobalManager.ResourceNode.GetUserData().CarsData.Keys.ToArray());
        Assert.Equal(0, GlobalManager.ResourceNode.GetUserData().GoldCoin);
    }

    [Theory]
    [InlineData("_on_start_game_pressed", "res://scene/map_list/MapList.tscn")]
    [InlineData("_on_garage_pressed", "res://scene/garage/Garage.tscn")]
    [InlineData("_on_setting_pressed", "res://scene/setting/SettingPage.tscn")]
    [InlineData("_on_shop_pressed", "res://scene/shop/ShopPage.tscn")]
    [InlineData("_on_tap_tap_pressed", "res://scene/taptap_page/TapTapPage.tscn")]
    public void MainMenuButtonsChangeSceneAfterTheFrame(string button, string scene)
    {
        using var game = new Game();
        var index = game.Scene;
        // The click sound is stopped first, so Playing being true after the press proves that this
        // press started it.
        GlobalManager.AudioNode.ButtonClickSound.Stop();

        Game.Press(index, button);
        // Right after the press the old scene is still current, because the change waits for the
        // next frame.
        Assert.Same(index, game.Scene);
        Assert.True(GlobalManager.AudioNode.ButtonClickSound.Playing);
        game.Frames();

        Assert.Equal(scene, game.Scene.SceneFilePath);
        // After the frame the old Index instance has been freed, not just hidden.
        Assert.False(GodotObject.IsInstanceValid(index));
        Game.NoErrors();
    }

    [Fact]
    public void TipsStackWithTheirSoundAndFreeThemselves()
    {
        using var game = new Game();
        var box = Game.Get<VBoxContainer>(game.Node<MsgTips>("/root/GlobalManager/MsgTips"), "_vbox");
        var audio = GlobalManager.AudioNode;

        // The second argument true picks the error sound. For the second tip, the fourth argument
        // true picks the unlock sound instead of the notify sound.
        GlobalManager.MsgTips("warn", true);
        Assert.True(audio.ErrorClickSound.Playing);
        GlobalManager.MsgTips("unlock", false, 1, true);
        Assert.True(audio.UnlockSound.Playing);
        Assert.False(audio.NotifySound.Playing);
        GlobalManager.MsgTips("note", false, 3);
        Assert.True(audio.NotifySound.Playing);

        // The third argument sets how long a tip stays. The tip "note", given 3, survives 2.6 s
        // but not 4.6 s. The tips "warn", given no value, and "unlock", given 1, are both gone by
        // 2.6 s.
        Assert.All(box.GetChildren(), t => Assert.IsType<TipsItem>(t));
        Assert.Equal(new[] { "warn", "unlock", "note" }, game.Tips());
        game.Seconds(2.6);
        Assert.Equal(new[] { "note" }, game.Tips());
        game.Seconds(2);
        Assert.Empty(game.Tips());
        Game.NoErrors();
    }

    [Fact]
    public void GoHomeAndBackgroundMusic()
    {
        using var game = new Game();
        var bgm = Game.Get<AudioStreamPlayer2D>(GlobalManager.AudioNode, "_bgm");
        // A bare AudioStream is registered under the shop's music path, so loading that path gives
        // the shop a stream it can start playing.
        new AudioStream().TakeOverPath("res://assets/audio/bgm/shop/Boiler.ogg");
        Game.Press(game.Scene, "_on_shop_pressed");
        game.Frames();
        Assert.True(bgm.Playing);

        // Going home from the shop stops the bgm player. It is not left running on the menu.
        SceneManager.GoHome();
        game.Frames();
        Assert.IsType<Index>(game.Scene);
        Assert.False(bgm.Playing);
        Game.NoErrors();
    }
}
