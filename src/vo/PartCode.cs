namespace play_car.vo;


// 配件编码
public enum PartCode
{
    // 胎型
    RainTyre, // 雨胎
    SportTyre, // 运动胎

    // 避震
    SpringSuspension, // 弹簧避震
    AdvancedSuspension, // 高级避震
    SportSuspension, // 运动避震

    // 方向盘
    OldSteeringWheel, // 老式方向盘
    PowerBattery, // 动力电池
    SportSteeringWheel, // 赛车方向盘

    // 尾翼
    SmallTailWing, // 小型尾翼
    SportTailWing, // 运动尾翼

    // 引擎
    DieselEngine, // 柴油发动机
    RotaryEngine, // 转子发动机

    // 氮气
    NitrogenCylinder, // 氮气缸


    Turbocharger, // 涡轮增压

    // 机身
    ExcavatorCover, // 挖机侧盖

    
    SportsBrake, // 运动制动
    
    
    // 动力电池
    SolidStateBattery, // 固态电池

    AirSuspension, // 空气避震


    // 变速箱
    ManualGearbox, // 手动变速器

    // 轮毂
    AluminumAlloyWheelHub, //铝合金轮毂

    
    //仪表
    SportsInstrument, //运动仪表

    SnowType, // 雪地胎

    /// <summary>
    /// These are stored as integers in saved part lists, so append new entries only at the end.
    /// </summary>
    No2Create, // 生成求助石头

    No2Fire, // 急速火焰

    AirFilter, // 空气滤清器
}


/// <summary>
/// 价格类型
/// </summary>
public enum PriceType
{
    // 金币 钻石
    Coin,
    /// <summary>
    /// This enum distinguishes the two currencies used in shop prices.
    /// </summary>
    Diamond
}
