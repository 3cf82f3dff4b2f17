/*
 * Player save state as a Godot resource: currency, owned cars with their parts, unlocked maps,
 * per-map best times and a daily reward counter. Best times are stored as strings tagged with the
 * ranking cycle they were set in, so they read back as zero once the cycle changes. The daily
 * counter is keyed by the local date and restarts whenever a new date is seen.
 */
using System;
using System.Collections.Generic;
using Godot;
using play_car.preform.car;
using play_car.util;

namespace play_car.vo.user_data;

public partial class UserData : Resource
{
    public static string Platform { get; private set; } = "TapTap";
    [Export]
    public string Uuid;
    [Export]
    public long UpdateTime;
    [Export]
    public int Version { get; set; }
    [Export]
    public string UserId;
    [Export]
    public string UserName;
    [Export]
    public int GoldCoin;
    [Export]
    public int Diamond;
    [Export]
    public Godot.Collections.Dictionary<CarCodes, Godot.Collections.Array<PartCode>> CarsData = new();
    [Export]
    public Godot.Collections.Array<MapCode> UnlockMaps = new();
    /// <summary>
    /// Private but exported, so it is saved with the resource; keys look like
    /// "&lt;map&gt;_&lt;laps&gt;" and values like "12_45.123".
    /// </summary>
    [Export]
    private Godot.Collections.Dictionary<string, string> _mapBastTime = new();
    [Export]
    public Godot.Collections.Array<PartCode> Parts = new();
    [Export]
    public Godot.Collections.Dictionary<string, int> DayRewardCount = new();
    private int _maxReward = 0;
    public void UpdateMapBastTime(MapCode mapCode, int laps, float time)
    {
        var key = mapCode.ToString() + "_" + laps.ToString();
        // The time is rounded to three decimals, so 45.1234 set in cycle 12 is stored as
        // "12_45.123".
        var value = StringUtil.GetRankingCycle().ToString() + "_" + time.ToString("0.000");
        _mapBastTime[key] = value;
    }
    public float GetMapBastTime(MapCode mapCode, int laps)
    {
        var key = mapCode.ToString() + "_" + laps.ToString();
        var value = _mapBastTime.GetValueOrDefault(key, "");
        if (string.IsNullOrEmpty(value))
        {
            return 0;
        }
        var split = value.Split("_");
        if (split.Length != 2)
        {
            return 0;
        }

        if (!int.TryParse(split[0], out var cycle))
        {
            return 0;
        }
        if (!float.TryParse(split[1], out float time))
        {
            return 0;
        }

        // A time from another ranking cycle counts as no record, so each cycle starts from zero.
        if (StringUtil.GetRankingCycle() == cycle)
        {
            return time;
        }
        return 0;
    }

    public void AddCar(CarCodes carCode)
    {
        // Adding a car already owned leaves its parts list untouched.
        if (!CarsData.TryGetValue(carCode, out _))
        {
            CarsData.Add(carCode, new Godot.Collections.Array<PartCode>());
        }
    }

    public Godot.Collections.Array<PartCode> GetCarParts(CarCodes carCode)
    {
        // Returns null for a car never passed to AddCar.
        CarsData.TryGetValue(carCode, out var carParts);
        return carParts;
    }

    public int AddDayRewardCount()
    {
        var date = DateTime.Now.ToString("yyyy-MM-dd");
        if (DayRewardCount.TryGetValue(date, out int count))
        {
            DayRewardCount[date] = count + 1;
        }
        else
        {
            // A missing date means a new day, so entries for older dates are dropped and counting
            // restarts at one.
            DayRewardCount.Clear();
            DayRewardCount.Add(date, 1);
        }
        
        return _maxReward - DayRewardCount[date];
    }

    public int GetDayRewardCount()
    {
        var date = DateTime.Now.ToString("yyyy-MM-dd");
        if (DayRewardCount.TryGetValue(date, out int count))
        {
            return _maxReward - count;
        }
        // Even this read records today with a zero count, dropping older dates.
        DayRewardCount.Clear();
        DayRewardCount.Add(date, 0);
        return _maxReward;
    }
}
