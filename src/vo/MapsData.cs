/*
 * Holds a fixed catalogue of seven race maps keyed by MapCode. Each entry has a display name,
 * scene, minimap, preview and sometimes music paths, a lap count, level, reward table, unlock text
 * and leaderboard id. Callers read it through GetMapDataByCode, which looks into the shared static
 * AllMaps dictionary built by the field initializer. Properties an entry omits keep MapData's own
 * defaults, so entries differ in which fields they set; BgmPath, for instance, appears on only
 * four maps.
 */
using System.Collections.Generic;
using play_car.vo.user_data;

namespace play_car.vo;

/// <summary>
/// Abstract only to block instantiation; all members are static.
/// </summary>
public abstract class MapsData
{
    /// <summary>
    /// Uses GetValueOrDefault, so an unmapped code returns default(MapData) rather than throwing,
    /// and callers must check the result before reading paths from it. For example, MapCode.Snow
    /// yields the entry with Weather Snow, 3 laps, level 4 and NoCollReward 8.
    /// </summary>
    public static MapData GetMapDataByCode(MapCode mapCode)
    {
        return AllMaps.GetValueOrDefault(mapCode);
    }
    
    /// <summary>
    /// Each key matches the MapCode stored in its entry, and because the initializer calls Add, a
    /// repeated key makes the first use of the type fail. Every Rewards table has three float keys
    /// paired with int values, the keys falling as the values rise; Zero, for example, maps 55 to
    /// 3, 43 to 5 and 30 to 10. Zero sets no Laps, Level, RankId, UnlockConditions or NoCollReward.
    /// MaxTimeout appears only on Zero and West (90) and on Five (120), and Weather only on
    /// RainyRunway and Snow. Level runs from 1 to 5, with Desert and West both at 3.
    /// </summary>
    public static Dictionary<MapCode, MapData> AllMaps = new()
    {
        {
            MapCode.Zero, new MapData
            {
                MapCode = MapCode.Zero,
                MapName = "训练营",
                MapPath = "res://preform/map/map_0/Map0.tscn",
                MaxTimeout = 90,
                Rewards = new Dictionary<float, int>
                {
                    { 55, 3 },
                    { 43, 5 },
                    { 30, 10 }
                },
                MinPath = "",
                ShowImgPath = "res://assets/images/maps/1/showImg.png",
            }
        },
        {
            MapCode.GiantStoneIsland, new MapData
            {
                MapCode = MapCode.GiantStoneIsland,
                MapName = "巨石岛",
                Laps = 5,
                Level = 1,
                Rewards = new Dictionary<float, int>
                {
                    { 53, 4 },
                    { 45, 8 },
                    { 37, 15 }
                },
                MapPath = "res://preform/map/map_3/Map3.tscn",
                MinPath = "res://assets/images/maps/3/min_map.png",
                RankId = "u7crqerci9hgs6logf",
                UnlockConditions = "训练营获得至少一星成绩",
                ShowImgPath = "res://assets/images/maps/3/showImg.png",
                NoCollReward = 3,
            }
        },
        {
            MapCode.RainyRunway, new MapData
            {
                MapCode = MapCode.RainyRunway,
                MapName = "雨季跑道",
                Weather = Weather.Rain,
                Laps = 3,
                Level = 2,
                Rewards = new Dictionary<float, int>
                {
                    { 36, 5 },
                    { 30, 10 },
                    { 26, 20 }
                },
                MapPath = "res://preform/map/map_1/Map1.tscn",
                MinPath = "res://assets/images/maps/00/nav_map.png",
                BgmPath = "res://assets/audio/bgm/map/map_one_bgm.mp3",
                RankId = "y2eeyblwz8c6m22qea",
                UnlockConditions = "巨石岛无碰撞获得一星以上",
                ShowImgPath = "res://assets/images/maps/00/showImg.png",
                NoCollReward = 3,
            }
        },
        {
            MapCode.Desert, new MapData
            {
                MapCode = MapCode.Desert,
                MapName = "狂野沙漠",
                Laps = 2,
                Level = 3,
                MapPath = "res://preform/map/map_desert/MapDesert.tscn",
                MinPath = "res://assets/images/maps/desert/min_map.png",
                BgmPath = "res://assets/audio/bgm/map/Three Red Hearts - Go.ogg",
                Rewards = new Dictionary<float, int>
                {
                    { 50, 5 },
                    { 44, 10 },
                    { 34, 20 }
                },
                UnlockConditions = "雨季跑道获得两星以上",
                ShowImgPath = "res://assets/images/maps/desert/showImg.png",
                RankId = "tk06bbxtvmbz87w1r3",
                NoCollReward = 6,
            }
        },
        {
            MapCode.West, new MapData
            {
                MapCode = MapCode.West,
                MapName = "西部风情",
                Laps = 3,
                Level = 3,
                MaxTimeout = 90,
                MapPath = "res://preform/map/map_4/Map4.tscn",
                MinPath = "res://assets/images/maps/4/min_map.png",
                BgmPath = "res://assets/audio/bgm/map/weast.ogg",
                UnlockConditions = "狂野沙漠获得两星以上",
                Rewards = new Dictionary<float, int>
                {
                    { 60, 5 },
                    { 53, 10 },
                    { 48, 20 }
                },
                ShowImgPath = "res://assets/images/maps/4/showImg.png",
                RankId = "x4j7pzb2hw11sk1u83",
                NoCollReward = 5,
            }
        },
        {
            MapCode.Snow, new MapData
            {
                MapCode = MapCode.Snow,
                MapName = "雪地",
                Weather = Weather.Snow,
                Laps = 3,
                Level = 4,
                Rewards = new Dictionary<float, int>
                {
                    { 52, 10 },
                    { 45, 20 },
                    { 37, 30 }
                },
                MapPath = "res://preform/map/map_snow/MapSnow.tscn",
                MinPath = "res://assets/images/maps/snow/min_map.png",
                BgmPath = "res://assets/audio/bgm/map/tough-consequence.ogg",
                RankId = "va2guy0ij7bsy45fi9",
                ShowImgPath = "res://assets/images/maps/snow/showImg.png",
                NoCollReward = 8,
                UnlockConditions = "西部风情得两星以上",
            }
        },
        {
            MapCode.Five, new MapData
            {
                MapCode = MapCode.Five,
                MapName = "拉力长廊",
                Laps = 1,
                Level = 5,
                MaxTimeout = 120,
                MapPath = "res://preform/map/map_5/Map5.tscn",
                MinPath = "res://assets/images/maps/5/min_map.png",
                UnlockConditions = "雪地获得一星以上",
                Rewards = new Dictionary<float, int>
                {
                    { 50, 5 },
                    { 42, 10 },
                    { 34, 20 }
                },
                ShowImgPath = "res://assets/images/maps/5/show.png",
                RankId = "wm8ly5x7w71or6rwtk",
                NoCollReward = 10
            }
        }
    };
}
