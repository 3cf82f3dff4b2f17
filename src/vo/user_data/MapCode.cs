namespace play_car.vo.user_data;

/// <summary>
/// 赛道编码
/// </summary>
public enum MapCode
{
    /// <summary>
    /// These values are stored as integers in unlocks and best times, so append new maps only at
    /// the end.
    /// </summary>
    Test, // 测试地图（新手赛道，已解锁）
    Zero, // 0号地图（手机天鹅，直播地图）
    RainyRunway, // 雨天跑道
    Two, // 2号赛道
    GiantStoneIsland, // 巨石岛
    West, // 牛仔省
    Snow, // 雪地（待解锁）
    Desert,  // 沙漠（解锁购买）
    Five  // 5号
}

/// <summary>
/// 天气
/// </summary>
public enum Weather
{
    // 晴天 雪天 雨天
    Sunny,
    Snow,
    Rain
}
