/*
 * Drives the settings page, map list and car list through a Game harness by pressing named
 * handlers and stepping frames, then checks the UI nodes, the global UserResource and ResourceNode
 * state, and the next scene. Open is the shared step: it presses a handler on the current scene,
 * runs frames so the scene change happens, and asserts the new scene's type. Several values live
 * in statics (UserResource, MapList._mapData, CloudSaveList.items, TranslationServer,
 * AudioServer), so each test sets the ones it relies on before opening a page. One test boots a
 * second Game on the first one's data home to show that the settings persist.
 */
using System.Linq;
using Godot;
using play_car.global_node;
using play_car.preform.car;
using play_car.preform.car.skidmark;
using play_car.preform.map.map_0;
using play_car.preform.ui.car_card;
using play_car.preform.ui.select_car_page.car_card_info;
using play_car.preform.ui.util.switch_button;
using play_car.scene.car_list;
using play_car.scene.index;
using play_car.scene.map_list;
using play_car.scene.map_list.map_level;
using play_car.scene.map_list.min_map;
using play_car.scene.setting;
using play_car.scene.setting.brake_setting;
using play_car.scene.setting.cloud_save_list;
using play_car.vo;
using play_car.vo.user_data;
using Xunit;

namespace play_car.tests;

/// <summary>Jobs 4 to 6: settings, map list and car list.</summary>
public class MenuTests
{
    /// <summary>
    /// States reads these SwitchButton fields in this order, so its result is always [_bgMusic,
    /// _soundEffect, _vibrate, _optVibrate].
    /// </summary>
    private static readonly string[] Switches = { "_bgMusic", "_soundEffect", "_vibrate", "_optVibrate" };

    /// <summary>Presses a menu button of the current scene and lets the scene change happen.</summary>
    internal static T Open<T>(Game game, string button) where T : Node
    {
        // A scene change only takes effect on a later frame, so the type check must come after the
        // frames step; before it, the old scene would still be current.
        Game.Press(game.Scene, button);
        game.Frames();
        // Assert.IsType checks the exact type and also returns the scene cast to T, so callers can
        // keep using the opened page.
        return Assert.IsType<T>(game.Scene);
    }

    /// <summary>SettingPage as its scene holds it: the scheme buttons 1, 2, 3 in its _optGroup, toggled to _on_opt_pressed.</summary>
    private static SettingPage OpenSettings(Game game)
    {
        // The page is built in code so that its _optGroup and the three toggle buttons exist;
        // pressing the settings button is then expected to open a SettingPage that carries them.
        var page = new SettingPage { Name = "SettingPage" };
        var group = new ButtonGroup();
        page.Set("_optGroup", group);
        foreach (var name in new[] { "1", "2", "3" })
        {
            var button = new Button { Name = name, ToggleMode = true, ButtonGroup = group };
            // Persist keeps this Toggled connection when the page is packed into a scene, so
            // toggling a button on the opened copy still reaches _on_opt_pressed.
            button.Connect(BaseButton.SignalName.Toggled, new Callable(page, "_on_opt_pressed"), (uint)GodotObject.ConnectFlags.Persist);
            page.AddChild(button);
        }

        Layouts.Pack(page, "res://scene/setting/SettingPage.tscn");
        return Open<SettingPage>(game, "_on_setting_pressed");
    }

    private static bool[] States(Node page) => Switches.Select(s => Game.Get<SwitchButton>(page, s).GetState()).ToArray();

    [Fact]
    public void SettingsReadTheConfigSaveEveryValueAndALaterBootReadsThem()
    {
        using var game = new Game();
        var page = OpenSettings(game);
        // A fresh save starts with every switch on and scheme button 1 pressed.
        Assert.Equal(new[] { true, true, true, true }, States(page));
        Assert.True(page.GetNode<Button>("1").ButtonPressed);

        // Scheme 3, _bgMusic off and _optVibrate off are staged here. The locale takes effect at
        // once (asserted before saving), while the mute and the UserResource values are checked
        // only after _on_save_pressed.
        page.GetNode<Button>("3").ButtonPressed = true;
        Game.Press(Game.Get<SwitchButton>(page, "_bgMusic"), "_on_pressed");
        Game.Press(Game.Get<SwitchButton>(page, "_optVibrate"), "_on_pressed");
        Game.Press(page, "_on_zh_cn_pressed");
        Assert.Equal("zh_CN", TranslationServer.GetLocale());
        Game.Press(page, "_on_save_pressed");
        // Turning off _bgMusic mutes only the Bgm bus and leaves Master unmuted; _vibrate stays
        // true while OptVibrate becomes false.
        Assert.True(AudioServer.IsBusMute(AudioServer.GetBusIndex("Bgm")));
        Assert.False(AudioServer.IsBusMute(AudioServer.GetBusIndex("Master")));
        Assert.Equal(3, UserResource.OptType);
        Assert.False(UserResource.OptVibrate);
        Assert.True(UserResource.Vibrate);
        // Saving also leaves the page: after a frame the current scene is Index.
        game.Frames();
        Assert.IsType<Index>(game.Scene);
        Game.NoErrors();

        // A second Game on the same data home reads the saved config at boot, so the locale and
        // the Bgm mute are already restored before any page is opened.
        using var again = new Game(dataHome: game.DataHome);
        Assert.Equal("zh_CN", TranslationServer.GetLocale());
        Assert.True(AudioServer.IsBusMute(AudioServer.GetBusIndex("Bgm")));
        page = OpenSettings(again);
        // Worked: with _bgMusic and _optVibrate turned off, the reloaded switches read [false,
        // true, true, false] in Switches order.
        Assert.Equal(new[] { false, true, true, false }, States(page));
        // Only button 3 is pressed, matching the saved OptType of 3.
        Assert.Equal(new[] { false, false, true }, new[] { "1", "2", "3" }.Select(n => page.GetNode<Button>(n).ButtonPressed));
        Game.NoErrors();
    }

    [Theory]
    [InlineData(null, 0)]
    [InlineData("Android", 1)]
    public void BrakeSettingCloudSaveListAndLogout(string os, int logouts)
    {
        // The rows differ only in the OS: a null OS expects no TapTapLogout call, "Android"
        // expects one. The Game opens directly on the SettingPage scene.
        using var game = new Game(os, "res://scene/setting/SettingPage.tscn");
        var page = game.Scene;
        Game.Press(page, "_on_button_pressed");
        var brake = page.GetChildren().OfType<BrakeSetting>().Single();
        // After a frame the labels show each gravity component with three decimals: 1.25 becomes
        // "1.250" and -9.5 becomes "-9.500".
        Input.StandInSetGravity(new Vector3(1.25f, -9.5f, 0));
        game.Frames();
        Assert.Equal("1.250", Game.Get<Label>(brake, "_labelX").Text);
        Assert.Equal("-9.500", Game.Get<Label>(brake, "_labelY").Text);
        Game.Press(brake, "_on_close_button_pressed");
        game.Frames();
        // Closing frees the BrakeSetting once a frame has run, so the node is no longer a valid
        // instance.
        Assert.False(GodotObject.IsInstanceValid(brake));

        Game.Press(page, "_on_logout_pressed");
        Assert.Equal(logouts, game.TapTap.Calls.Count(c => c.Method == "TapTapLogout"));

        // CloudSaveList.items is static, so it is cleared before opening to make the list start
        // with no items whatever ran before.
        CloudSaveList.items = null;
        Game.Press(page, "_on_cloud_save_pressed");
        // Exactly one CloudSaveList is added to the page, and one frame later the current scene is
        // Index.
        Assert.Single(page.GetChildren().OfType<CloudSaveList>());
        game.Frames();
        Assert.IsType<Index>(game.Scene);
        Game.NoErrors();
    }

    [Fact]
    public void MapListShowsEveryMapAndStoresTheChoice()
    {
        using var game = new Game();
        // The user data is prepared before the list opens: RainyRunway is unlocked with a 3-lap
        // best of 83.25 s.
        var data = GlobalManager.ResourceNode.GetUserData();
        data.UnlockMaps.Add(MapCode.RainyRunway);
        data.UpdateMapBastTime(MapCode.RainyRunway, 3, 83.25f);
        // This entry goes straight into the private _mapBastTime dictionary. With Desert
        // preselected, the best label still shows no best, so the entry is not shown as Desert's
        // time when the list opens.
        Game.Get<Godot.Collections.Dictionary<string, string>>(data, "_mapBastTime")["Desert_2"] = "0_30.000";
        // TakeOverPath gives these resources the paths that the list loads, so the star texture
        // and the map music can be compared by reference further down.
        var star = new Texture2D();
        star.TakeOverPath("res://assets/images/ui/select_map/star.png");
        var music = new AudioStream();
        music.TakeOverPath(MapsData.AllMaps[MapCode.RainyRunway].BgmPath);
        // MapList._mapData is static; setting it to Desert makes Desert the preselected map when
        // the list opens.
        MapList._mapData = MapsData.AllMaps[MapCode.Desert];

        var list = Open<MapList>(game, "_on_start_game_pressed");
        var maps = Game.Get<VBoxContainer>(list, "_box").GetChildren().Cast<MinMap>().ToList();
        // The list holds one MinMap per map, in the same order as MapsData.AllMaps.Keys.
        Assert.Equal(MapsData.AllMaps.Keys, maps.Select(m => m.Data.MapCode));
        // A new save holds the training camp unlocked.
        Assert.Equal(maps.Select(m => m.Data.MapCode is not (MapCode.Zero or MapCode.RainyRunway)), maps.Select(m => Game.Get<ColorRect>(m, "_lock").Visible));
        // Only the preselected Desert panel is tinted yellow; every other panel stays white.
        Assert.Equal(maps.Select(m => m.Data.MapCode == MapCode.Desert ? Colors.Yellow : Colors.White),
            maps.Select(m => Game.Get<PanelContainer>(m, "_mapPanel").Modulate));
        Assert.Equal("最佳：无", Game.Get<Label>(list, "_bastTime").Text);

        Game.Press(maps.Single(m => m.Data.MapCode == MapCode.RainyRunway), "_on_gui_input", Game.Click);
        game.Frames();
        Assert.Equal("地图: 雨季跑道", Game.Get<Label>(list, "_mapName").Text);
        Assert.Equal("圈数: 3", Game.Get<Label>(list, "_lapsCount").Text);
        // Worked: 83.25 s is 60 + 23.25, shown as 01:23.250.
        Assert.Equal("最佳：01:23.250", Game.Get<Label>(list, "_bastTime").Text);
        var stars = Game.Get<HBoxContainer>(Game.Get<MapLevel>(list, "_level"), "_starBox").GetChildren().Cast<TextureRect>();
        // For that 3-lap time, the first two of the five star slots show the star texture.
        Assert.Equal(new[] { true, true, false, false, false }, stars.Select(s => s.Texture == star));
        var bgm = Game.Get<AudioStreamPlayer2D>(GlobalManager.AudioNode, "_bgm");
        Assert.True(bgm.Playing);
        // Choosing a map starts its bgm, and Assert.Same shows the player holds the very stream
        // registered above.
        Assert.Same(music, bgm.Stream);

        // Passing false turns both switches off; each value is stored in UserResource and also
        // under the "settings" section of the config.
        Game.Press(list, "_on_ghost_button_on_switch", false);
        Game.Press(list, "_on_enemy_on_switch", false);
        Assert.False(UserResource.Ghost);
        Assert.False(UserResource.Enemy);
        var config = GlobalManager.ResourceNode.GetConfigData();
        Assert.False((bool)config.GetValue("settings", "Ghost"));
        Assert.False((bool)config.GetValue("settings", "Enemy"));

        Game.Press(list, "_on_ranking_list_pressed");
        Assert.Equal("该地图没有排行榜", game.Tips().Last());

        // The training camp can be chosen again after another map.
        Game.Press(maps.Single(m => m.Data.MapCode == MapCode.Zero), "_on_gui_input", Game.Click);
        Assert.Equal("地图: " + MapsData.AllMaps[MapCode.Zero].MapName, Game.Get<Label>(list, "_mapName").Text);
        Game.Press(list, "_on_select_map_pressed");
        // Selecting stores the chosen map's scene as SelectMap, matched by resource path, and the
        // next frame opens the CarList.
        Assert.Equal(MapsData.AllMaps[MapCode.Zero].MapPath, GlobalManager.GameDataNode.SelectMap.ResourcePath);
        game.Frames();
        Assert.IsType<CarList>(game.Scene);
        Game.NoErrors();
    }

    [Fact]
    public void CarListShowsOwnedCarsWithTheirPartsAndStartsTheRace()
    {
        using var game = new Game();
        var data = GlobalManager.ResourceNode.GetUserData();
        // Before the list opens, the Jeep is added and Yellow gets a SportTyre part.
        data.AddCar(CarCodes.Jeep);
        data.CarsData[CarCodes.Yellow].Add(PartCode.SportTyre);
        MapList._mapData = MapsData.AllMaps[MapCode.Zero];
        Open<MapList>(game, "_on_start_game_pressed");
        var list = Open<CarList>(game, "_on_select_map_pressed");

        var cards = Game.Get<GridContainer>(list, "_carLib").GetChildren().Cast<CarCard>().ToList();
        // The grid holds 16 cards here, but only the first two carry CarData (Yellow, then Jeep);
        // the rest are empty slots.
        Assert.Equal(16, cards.Count);
        Assert.Equal(new[] { CarCodes.Yellow, CarCodes.Jeep }, cards.Where(c => c.CarData != null).Select(c => c.CarData.CarCode));
        Assert.Equal(cards.Select((_, i) => i == 0), cards.Select(c => c.SelectedSprite.Visible));
        var info = Game.Get<CarCardInfo>(list, "_carInfo");
        // Speed reads 210.0 although Yellow's base MaxSpeed is 200, so the shown value includes
        // the SportTyre added above.
        Assert.Equal("car.Speed: 210.0", Game.Get<Label>(info, "_speedLabel").Text);
        Assert.Equal("car.Acceleration: 155.0", Game.Get<Label>(info, "_accelerationLabel").Text);
        Assert.Equal("car.No2: 25", Game.Get<Label>(info, "_no2Label").Text);
        Assert.Equal(200, CarsData.AllCars[CarCodes.Yellow].MaxSpeed);

        // With both cars on a single page, the page buttons are hidden and both page presses only
        // post a tip.
        Assert.False(Game.Get<HBoxContainer>(list, "_pageChangeButton").Visible);
        Game.Press(list, "_on_page_sub_pressed");
        Assert.Equal("已是第一页", game.Tips().Last());
        Game.Press(list, "_on_page_add_pressed");
        Assert.Equal("已是最后一页", game.Tips().Last());

        // Clicking the Jeep card moves the selection and refreshes the info panel to the Jeep's
        // speed of 220.0.
        Game.Press(cards[1], "_on_gui_input", Game.Click);
        Assert.Equal(new[] { false, true }, cards.Take(2).Select(c => c.SelectedSprite.Visible));
        Assert.Equal("car.Speed: 220.0", Game.Get<Label>(info, "_speedLabel").Text);

        Layouts.Cars();
        Layouts.Map<Map0>();
        Game.Press(info, "_on_start_game_pressed");
        // Starting the race fills the global prop node with 150 SkidMark nodes and stores the
        // Jeep's node path as PlayCar.
        Assert.Equal(150, GlobalManager.ObjectNode.GetPropNode().GetChildren().OfType<SkidMark>().Count());
        Assert.Equal(CarsData.AllCars[CarCodes.Jeep].CarNodePath, GlobalManager.GameDataNode.PlayCar.ResourcePath);
        game.Frames();
        Assert.Equal("res://scene/game/GameScene.tscn", game.Scene.SceneFilePath);
        Game.NoErrors();

        // Data with no cars opens an empty list with nothing selected.
        data.CarsData.Clear();
        // With CarsData cleared, the CarList scene is loaded directly instead of through the map
        // list.
        game.Tree.ChangeSceneToFile("res://scene/car_list/CarList.tscn");
        game.Frames();
        // With no car there is no selection, so the info panel stays hidden.
        Assert.False(Game.Get<Panel>(Game.Get<CarCardInfo>(game.Scene, "_carInfo"), "_infoPanel").Visible);
        Game.NoErrors();
    }
}
