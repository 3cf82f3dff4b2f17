/*
 * Per-map settings held in a Godot resource: name, several path strings, weather, laps, level,
 * ranking id and a float-keyed reward table, with defaults of one lap and a 60 time limit.
 */
using System.Collections.Generic;
using Godot;

namespace play_car.vo.user_data;

public partial class MapData : Resource
{
    public MapCode MapCode;
    public string MapName;
    public float MaxTimeout = 60f;
    public int NoCollReward = 1;
    public string MapPath;
    public string MinPath;
    public Weather Weather;
    public int Laps = 1;
    public int Level = 0;
    public string BgmPath;
    public string RankId;
    public string UnlockConditions = "解锁条件";
    public System.Collections.Generic.Dictionary<float, int> Rewards;
    public string ShowImgPath;
}
