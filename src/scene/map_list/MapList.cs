/*
 * Builds a map picker: _Ready instantiates one MinMap per entry in MapsData.AllMaps into _box and
 * marks the one whose code matches the static _mapData. SelectMinMap deselects every MinMap child,
 * stores the chosen map's data and path in static fields, and fills the name, laps, level, preview
 * image and best time before switching the background music. The ghost and enemy switches start
 * from UserResource and save changes through SaveUserSetting. Because _mapData and MapPath are
 * static, the choice outlives this scene, and the start button loads that map scene before opening
 * the car list.
 */
using Godot;
using System.Collections.Generic;
using play_car.global_node;
using play_car.preform.ui.util.switch_button;
using play_car.scene.map_list.map_level;
using play_car.scene.map_list.min_map;
using play_car.scene.setting;
using play_car.util;
using play_car.vo;
using play_car.vo.user_data;

namespace play_car.scene.map_list;
public partial class MapList : Godot.Control
{
    private PackedScene _minScene = GD.Load<PackedScene>("res://scene/map_list/min_map/MinMap.tscn");

    [Export]
    private VBoxContainer _box;
    [Export]
    private Label _mapName;
    [Export]
    private Label _lapsCount;
    [Export]
    private MapLevel _level;
    [Export]
    private Label _bastTime;
    [Export]
    private TextureRect _showImg;
    [Export]
    private SwitchButton _ghost;
    [Export]
    private SwitchButton _enemyButton;

    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        base._Ready();
        MinMap selectMinMap = null;
        foreach (var map in MapsData.AllMaps.Values)
        {
            //初始化地图
            var minMap = InitMinMap(map);
            // Since _mapData is static, a map chosen on an earlier visit is highlighted again; on
            // first use it holds the MapCode.Zero entry.
            if (map.MapCode == _mapData.MapCode) selectMinMap = minMap;
        }
        _ghost.InitSwitch(UserResource.Ghost);
        _enemyButton.InitSwitch(UserResource.Enemy);
        SelectMinMap(selectMinMap);
    }

    private void _on_ghost_button_on_switch(bool on)
    {
        var resourceNode = GlobalManager.ResourceNode;
        var data = new Godot.Collections.Dictionary<UserSettingData, Variant>
        {
           { UserSettingData.Ghost, on}//使用枚举键
        };
        resourceNode.SaveUserSetting(data);
    }

    private void _on_enemy_on_switch(bool on)
    {
        var resourceNode = GlobalManager.ResourceNode;
        var data = new Godot.Collections.Dictionary<UserSettingData, Variant>
        {
           { UserSettingData.Enemy, on}//使用枚举键
        };
        resourceNode.SaveUserSetting(data);
    }

    ///<summary>设置地图</summary>
    private MinMap InitMinMap(MapData data)
    {
        var minMap = _minScene.Instantiate<MinMap>();
        minMap.Init(data, this);
        _box.AddChild(minMap);
        return minMap;
    }
    ///<summary>
    ///设置选择地图
    ///</summary>
    public void SelectMinMap(MinMap map)
    {
        //取消其他地图
        foreach (Node child in _box.GetChildren())
        {
            // Only MinMap children are deselected; any other node in the box is skipped.
            if (child is MinMap minMap)
            {
                minMap.SelectMap(false);
            }
        }
        // A null map throws here, after all maps were already deselected.
        map.SelectMap(true);
        _mapData = map.Data;
        MapPath = _mapData.MapPath;
        _mapName.Text = "地图: " + _mapData.MapName;
        _lapsCount.Text = "圈数: " + _mapData.Laps;
        _level.SetLevel(_mapData.Level);

        // With no preview path, the previous texture stays shown.
        if (!string.IsNullOrEmpty(_mapData.ShowImgPath))
            _showImg.Texture = GD.Load<Texture2D>(_mapData.ShowImgPath);

        float bestTime = GlobalManager.ResourceNode.GetMapBastTime(_mapData.MapCode, _mapData.Laps);
        // A stored time of zero or less counts as no record. For 75.25 seconds: minutes 1, seconds
        // 15, milliseconds 250, giving 01:15.250.
        if (bestTime > 0)
        {
            var minutes = (int)(bestTime / 60);
            var seconds = (int)(bestTime % 60);
            var milliseconds = (int)((bestTime - (int)bestTime) * 1000);
            _bastTime.Text = $"最佳：{minutes:00}:{seconds:00}.{milliseconds:000}";
        }
        else
        {
            _bastTime.Text = "最佳：无";
        }

        GlobalManager.AudioNode.PlayBgm(_mapData.BgmPath);
    }
    
    public static string MapPath;
    /// <summary>
    /// Initialized once per program run, not per scene instance, so it keeps the last selection.
    /// </summary>
    public static MapData _mapData = MapsData.GetMapDataByCode(MapCode.Zero);

    private void _on_close_button_pressed()
    {
        SceneManager.GoHome();
    }

    private void _on_select_map_pressed()
    {
        if (_mapData == null)
        {
            GlobalManager.MsgTips("请选择地图", true);
            return;
        }

        // The rank request starts before the scene change, so it can load while the car list is
        // shown.
        if (UserResource.Enemy)//如果选中对手。可以提前开始加载排行榜数据
            GamePlatformHandler.GetNearbyRank(_mapData.RankId);
        
        // The map scene is loaded from MapPath and handed to GameDataNode before leaving this
        // page.
        GlobalManager.GameDataNode.SelectMap = GD.Load<PackedScene>(MapPath);//保存地图
        SceneManager.ChangeScenePages("res://scene/car_list/CarList.tscn");
    }

    private void _on_ranking_list_pressed()
    {
        if (_mapData == null)
        {
            GlobalManager.MsgTips("请选择地图", true);
            return;
        }

        // OpenRank returns false when the map has no ranking, which shows the message instead of
        // the click sound.
        if (GamePlatformHandler.OpenRank(_mapData.RankId))
            GlobalManager.AudioNode.ButtonClickSound.Play();
        else GlobalManager.MsgTips("该地图没有排行榜", true);
    }

    public override void _ExitTree()
    {
        base._ExitTree();
    }
}
