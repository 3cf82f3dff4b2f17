using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using play_car.preform.car;
using play_car.scene.setting;
using play_car.util;
using play_car.vo;
using play_car.vo.user_data;
using PartData = play_car.vo.PartData;


namespace play_car.global_node;

public enum GameState
{
    Ready,
    Start,
    Over,
}

/// <summary>
/// 余额类型，与 BalanceChanged 的 type 一致
/// </summary>
public enum UserResourceType
{
    /// <summary>
    /// The values are explicit because BalanceChanged sends the type as an int, so listeners read 1
    /// as coins and 2 as diamonds.
    /// </summary>
    COINS = 1,
    DIAMONDS = 2,
}

/// <summary>
/// 用户数据全局节点
/// </summary>
public partial class UserResource : Node
{
    private string _userDataPath = "user://user_data.tres";

    /// <summary>
    /// 获取用户数据存储路径
    /// </summary>
    /// <param name="real"></param>
    /// <returns></returns>
    public string GetUserDataPath(bool real = true)
    {
        if (real)
        {
            return ProjectSettings.GlobalizePath(_userDataPath);
        }
        else
        {
            return _userDataPath;
        }
       
    }
    

    /// <summary>
    /// Null only until _Ready runs LoadUserData; the methods that use _userData! depend on that
    /// order, while GetUserData loads on demand.
    /// </summary>
    private UserData? _userData;

    public override void _Ready()
    {
        // Save data is loaded first, then settings; InitUserSetting reads only the config file and
        // never touches _userData.
        base._Ready();
        //初始化
        LoadUserData();
        //初始化设置
        InitUserSetting();
    }

    /// <summary>
    /// 余额更新信号
    /// 1-金币 2-钻石
    /// </summary>
    /// <param name="type"></param>
    /// <param name="balance"></param>
    /// <returns></returns>
    [Signal]
    private delegate void BalanceChangedEventHandler(int type, int balance);

    /// <summary>
    /// 更新金币
    /// </summary>
    /// <param name="coin"></param>
    /// <param name="diamond"></param>
    public void UpdateCoin(int coin = 0, int diamond = 0)
    {
        // Each currency is handled only when its amount is non-zero. A negative amount spends:
        // coin = -50 lowers GoldCoin by 50, plays the coin sound and emits (1, new balance), but
        // adds no achievement step.
        if (coin != 0)
        {
            _userData!.GoldCoin += coin;
            //播放音频
            GlobalManager.AudioNode.CoinSound.Play();
            //发布信号
            EmitSignal(SignalName.BalanceChanged, (int)UserResourceType.COINS, _userData.GoldCoin);

            if (coin > 0)
            {
                // 成就：积少成多（金币）
                GamePlatformHandler.UnlockStepAchievement("019c03b96bb8710c89fb1229222c7a8e", coin);
            }
        }

        if (diamond != 0)
        {
            _userData!.Diamond += diamond;
            //播放音频
            GlobalManager.AudioNode.DiamondSound.Play();
            //发布信号
            EmitSignal(SignalName.BalanceChanged, (int)UserResourceType.DIAMONDS, _userData.Diamond);

            if (diamond > 0) 
            {
                // 成就：金尽裘敝（钻石）
                GamePlatformHandler.UnlockStepAchievement("019c59e0057b71999ce7ef613451db6b", diamond);
            }
        }


        //保存用户数据
        SaveUserData();
    }


    /// <summary>
    /// 购买配件
    /// </summary>
    /// <param name="part"></param>
    public void BuyPart(PartData part)
    {
        // Only the part code is recorded here; the part is not fitted to any car by this method.
        _userData!.Parts.Add(part.Code);
        SaveUserData();
        GlobalManager.MsgTips("获得配件: " + part.Name);

        // 成就：配置豪华(累计获得零件数量)
        GamePlatformHandler.UnlockAchievement("019c59e1a54575f2aa736eb108f2c2b1");
    }

    /// <summary>
    /// 购买新车
    /// </summary>
    /// <param name="carData"></param>
    public void BuyCar(CarData carData)
    {
        // A car already owned returns at once: nothing is saved, MsgTips is not called and the
        // achievement step is not counted again.
        if (_userData!.CarsData.ContainsKey(carData.CarCode))
        {
            return;
        }

        // A new car starts with an empty array of fitted part codes.
        _userData.CarsData.Add(carData.CarCode, new Godot.Collections.Array<PartCode>());
        SaveUserData();
        GlobalManager.MsgTips("获得车辆: " + carData.Name);

        // 成就：收藏家(累计获得汽车数量)
        GamePlatformHandler.UnlockStepAchievement("019c59e2207d728bb0ceb04412e02f3e", 1);
    }

    /// <summary>
    /// 解锁赛道
    /// </summary>
    /// <param name="mapData"></param>
    public void UnlockMap(MapData mapData)
    {
        // Unlocking a map that is already open does nothing, so SaveUserData and the tip run only
        // for a new map code.
        if (!_userData!.UnlockMaps.Contains(mapData.MapCode))
        {
            _userData.UnlockMaps.Add(mapData.MapCode);
            GlobalManager.MsgTips("解锁新地图：" + mapData.MapName, false, 3.0f, true);
            SaveUserData();
        }
    }


    /// <summary>
    /// 更新赛道完赛配置
    /// </summary>
    /// <param name="code"></param>
    /// <param name="laps"></param>
    /// <param name="time"></param>
    public void UpdateMapBastTime(MapCode code, int laps, float time)
    {
        // GetUserData is used instead of the field, so this works even before _Ready has loaded
        // the data.
        GetUserData().UpdateMapBastTime(code, laps, time);
        SaveUserData();
    }
    
    /// <summary>
    /// 获取赛道完赛数据
    /// </summary>
    /// <param name="code"></param>
    /// <param name="laps"></param>
    /// <returns></returns>
    public float GetMapBastTime(MapCode code, int laps)
    {
        return GetUserData().GetMapBastTime(code, laps);
    }

    /// <summary>
    /// 保存用户数据
    /// </summary>
    public void SaveUserData(bool cloud = true)
    {
        // Before any data exists the method does nothing, rather than writing an empty resource.
        if (_userData is null)
        {
            return;
        }

        // 保存用户数据
        var err = ResourceSaver.Save(_userData, _userDataPath);
        // A failed local write is only printed, not thrown, and the cloud upload below still runs.
        if(err != Error.Ok) GD.PrintErr(err);

        // Every caller in this class uses the default, so each local save here is also uploaded;
        // pass false to write only the local file.
        if (cloud)
        {
            // 上传云存档
            GamePlatformHandler.UpdateCloudSave(_userData);
        }
    }

    /// <summary>
    /// 获取用户数据实体
    /// </summary>
    /// <returns></returns>
    public UserData GetUserData()
    {
        // LoadUserData always leaves _userData set, creating starter data when the file is missing
        // or unreadable, which is why the null-forgiving return holds.
        if (_userData is null)
        {
            LoadUserData();
        }

        return _userData!;
    }

    /// <summary>
    /// 初始化用户数据
    /// </summary>
    public void InitUserData()
    {
        // Replaces any data in memory with a fresh save that holds the yellow car added through
        // AddCar and map Zero unlocked, then writes it.
        _userData = new UserData();
        //赋予黄车
        _userData.AddCar(CarCodes.Yellow);
        //训练营默认解锁
        _userData.UnlockMaps.Add(MapCode.Zero);

        SaveUserData();
    }

    /// <summary>
    /// 设置用户
    /// </summary>
    /// <param name="data"></param>
    public void SetUserData(UserData data)
    {
        // Swaps in the data without saving; UpdateUserData is the variant that also writes it
        // locally and to the cloud.
        _userData = data;
    }

    /// <summary>
    /// 更新用户数据 （云存档）
    /// </summary>
    /// <param name="data"></param>
    public void UpdateUserData(UserData data)
    {
        _userData = data;
        SaveUserData();
    }
    
    /// <summary>
    /// 读取用户数据
    /// </summary>
    /// <returns></returns>
    public UserData LoadUserData()
    {
        // No save file means first run, so starter data is created and saved instead of loaded.
        if (!ResourceLoader.Exists(_userDataPath))
        {
            //初始化
            InitUserData();
            return _userData!;
        }

        //加载用户数据
        try
        {
            // A file that cannot be read as UserData makes Load return null rather than throw.
            _userData = ResourceLoader.Load<UserData>(_userDataPath);
        }
        catch (Exception e)
        {
            // Any exception while loading is logged and then handled like an unreadable file.
            GD.PrintErr(e.ToString());
            _userData = null;
        }

        // A corrupt save is replaced by first-run data with the starter car; the new data has no
        // cloud id yet, so the cloud copy is left alone.
        if (_userData is null) InitUserData();


        return _userData!;
    }

    /// <summary>
    /// 配置文件路径
    /// </summary>
    private string _userConfigPath = "user://user_config.tres";

    /// <summary>
    /// 获取配置文件资源
    /// </summary>
    /// <returns></returns>
    public ConfigFile GetConfigData()
    {
        // godot 原生配置文件，直接保存
        var config = new ConfigFile();

        // If the file cannot be loaded, for example on first run, an empty config is saved so the
        // file exists. The returned object is then empty and every GetValue falls back to its
        // default.
        var err = config.Load(_userConfigPath);
        if (err != Error.Ok)
        {
            config.Save(_userConfigPath);
        }

        return config;
    }

    /// <summary>
    /// 保存设置数据
    /// </summary>
    /// <param name="data"></param>
    public void SaveUserSetting(
        Godot.Collections.Dictionary<UserSettingData, Variant> data)
    {
        // Starts from the stored file, so keys not in data keep their saved values.
        var  config = GetConfigData();

        // Each key is stored under section "settings" by its enum name, the same strings
        // InitUserSetting reads at startup, and its effect is applied at once. Language is stored,
        // but this method does not set the locale.
        foreach (var v in data)
        {
            // 设置项
            config.SetValue("settings", v.Key.ToString(), v.Value);
            // 特殊配置
            // 音效
            if (v.Key == UserSettingData.SoundEffect)
            {
                // A false value mutes the bus; true unmutes it.
                AudioServer.SetBusMute(AudioServer.GetBusIndex("Master"),
                    !(bool)v.Value);
            }
            // 音乐
            if (v.Key == UserSettingData.BgMusic)
            {
                AudioServer.SetBusMute(AudioServer.GetBusIndex("Bgm"),
                    !(bool)v.Value);
            }
            // 震动
            if (v.Key == UserSettingData.Vibrate)
            {
                Vibrate = (bool)v.Value;
            }
            // 鬼影
            if (v.Key == UserSettingData.Ghost)
            {
                Ghost = (bool)v.Value;
            }
            // 对手
            if (v.Key == UserSettingData.Enemy)
            {
                Enemy = (bool)v.Value;
            }
            // 合规
            if (v.Key == UserSettingData.IsCompliance)
            {
                IsCompliance = (bool)v.Value;
            }
            if (v.Key is UserSettingData.OptType)
            {
                OptType = (int)v.Value;
            }
            if (v.Key is UserSettingData.OptVibrate)
            {
                OptVibrate = (bool)v.Value;
            }

            // The file is written after every entry, so a dictionary of n keys saves n times and
            // an empty dictionary writes nothing.
            config.Save(_userConfigPath);
        }
    }

    /// <summary>
    /// 加载设置
    /// </summary>
    /// <param name="keys"></param>
    /// <returns></returns>
    public Godot.Collections.Dictionary<UserSettingData, Variant> LoadUserSetting(
        params UserSettingData[] keys)
    {
        
       // The result of Load is ignored, so a missing file leaves config empty and every requested
       // key comes back as its default.
       var  config = new ConfigFile();
        config.Load(_userConfigPath);

        var res = new Godot.Collections.Dictionary<UserSettingData, Variant>();

        foreach (var key in keys)
        {
            // Any key absent from the file yields true regardless of its type; InitUserSetting
            // uses its own per-key defaults instead.
            var value = config.GetValue("settings", key.ToString(), true);
                
            res.Add(key, value);
        }       
        
        return res;
    }


    /// <summary>
    /// 振动开关
    /// </summary>
    public static bool Vibrate = true;
    /// <summary>
    /// These flags are static, so other code reads them without a node reference. They keep these
    /// defaults until InitUserSetting runs in _Ready, then follow the config file and
    /// SaveUserSetting.
    /// </summary>
    public static bool OptVibrate = false;
    /// <summary>
    /// 鬼影显示开关
    /// </summary>
    public static bool Ghost = true;
    public static bool Enemy = true;
    public static bool IsCompliance = false;
    /// <summary>
    /// The default 1 matches the fallback that InitUserSetting uses.
    /// </summary>
    public static int OptType = 1;

    /// <summary>
    /// 初始化用户设置
    /// </summary>
    private void InitUserSetting()
    {
        // 获取设置音效
        var performSetting = GetConfigData();
        // The key strings match the UserSettingData names written by SaveUserSetting. When a key
        // was never saved: sound, music, vibration, ghost and opponents default to on, compliance
        // and operation vibration to off, and operation type to 1.
        var bm = performSetting.GetValue("settings", "BgMusic", true);
        AudioServer.SetBusMute(AudioServer.GetBusIndex("Master"),
            !(bool)performSetting.GetValue("settings", "SoundEffect", true));
        AudioServer.SetBusMute(AudioServer.GetBusIndex("Bgm"), !(bool)bm);
        Vibrate = (bool)performSetting.GetValue("settings", "Vibrate", true);
        Ghost = (bool)performSetting.GetValue("settings", "Ghost", true);
        Enemy = (bool)performSetting.GetValue("settings", "Enemy", true);
        IsCompliance = (bool)performSetting.GetValue("settings", "IsCompliance", false);
        OptType = (int)performSetting.GetValue("settings", "OptType", 1);
        OptVibrate = (bool)performSetting.GetValue("settings", "OptVibrate", false);
        var lang = (string)performSetting.GetValue("settings", "Language", "");
        // An empty Language means none was saved, so the engine's default locale is kept.
        if (lang != "")
        {
            TranslationServer.SetLocale(lang);
        }
    }
}
