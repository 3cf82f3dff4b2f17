/*
 * Holds the game's fixed catalog of car parts and offers two ways to use it. GetPartDataByCode
 * looks up a part's stat record in AllParts, while GetBasePartByCode builds a fresh BasePart node
 * from one shared loaded scene and initializes it with the code. Both read static state that is
 * built when the type initializes: the scene is loaded once, and the dictionary is filled from its
 * initializer. Callers need no setup step, because C# runs both field initializers before any
 * static member is used.
 */
using System.Collections.Generic;
using Godot;
using play_car.preform.parts;
namespace play_car.vo;

/// <summary>
/// Only static members are declared here, and being abstract, the class cannot be instantiated, so
/// it is used purely through the type name.
/// </summary>
public abstract class PartsData
{
    /// <summary>
    /// 挂载到车辆body中的配件
    /// </summary>
    /// <param name="code"></param>
    /// <returns></returns>
    public static BasePart GetBasePartByCode(PartCode code)
    {
        // Every call makes a new node instance from the same cached PackedScene, so two calls with
        // the same code give two independent nodes. The returned node is not added to any tree
        // here, so the caller owns it and must attach or free it.
        BasePart part = _scene.Instantiate<BasePart>();
        // InitData receives the code before the node is returned, so the caller gets an
        // already-configured part. The node is still outside the scene tree at this point.
        part.InitData(code);
        return part;
    }
    /// <summary>
    /// 用于加到车辆数值需要增加配件的时候会讲配件的数据进行累加
    /// 不能将配件本身挂载到车辆上，
    /// </summary>
    /// <param name="code"></param>
    /// <returns></returns>
    public static PartData GetPartDataByCode(PartCode code)
    {
        // A code with no entry in AllParts yields null rather than throwing, because PartData is a
        // class and GetValueOrDefault returns default. The result is the shared catalog instance,
        // not a copy, so changing its fields changes that part for every later lookup.
        return AllParts.GetValueOrDefault(code);
    }

    /// <summary>
    /// The scene is loaded once, when the type initializes. Being a static field declared before
    /// AllParts, it is initialized first, and every GetBasePartByCode call reuses it.
    /// </summary>
    private static PackedScene _scene = GD.Load<PackedScene>("res://preform/parts/BasePart.tscn");
    
    /// <summary>
    /// Each key must equal the Code set inside its own entry. Because a collection initializer
    /// calls Add, a repeated key throws while the type initializes, which makes every member of
    /// PartsData unusable. Every entry sets Price explicitly, which replaces the random default
    /// that PartData assigns in its own initializer. Stats left unset stay 0, so they add nothing
    /// when summed onto a car. Some values are negative and lower a stat: for example, DieselEngine
    /// gives Speed -5 and Acc 18, a net trade of top speed for acceleration. Only AirFilter,
    /// No2Fire and No2Create carry a NodePath; the rest are pure stat modifiers. Only No2Fire and
    /// No2Create set PriceType to Diamond, and the others keep the enum's default value.
    /// </summary>
    public static Dictionary<PartCode, PartData> AllParts = new Dictionary<PartCode, PartData>()
    {
        {
            PartCode.RainTyre, new PartData()
            {
                Code = PartCode.RainTyre,
                Name = "雨胎",
                Speed = 5f, Drift = 0.002f,
                Path = "res://assets/images/parts/54.png",
                Price = 29
            }
        }, // 54

        {
            PartCode.SportTyre, new PartData()
            {
                Code = PartCode.SportTyre,
                Name = "运动轮胎",
                Speed = 10, Acc = 5,
                Path = "res://assets/images/parts/55.png", Price = 49
            }
        }, // 55

        {
            PartCode.SnowType, new PartData()
            {
                Code = PartCode.SnowType,
                Name = "雪地胎",
                Speed = 8, Drift = 0.004f,
                Path = "res://assets/images/parts/56.png", Price = 39
            }
        }, // 56

        {
            PartCode.SpringSuspension, new PartData()
            {
                Code = PartCode.SpringSuspension,
                Name = "弹簧避震",
                Acc = 5, Drift = -0.001f,
                Path = "res://assets/images/parts/36.png", Price = 39
            }
        }, // 36

        {
            PartCode.AdvancedSuspension, new PartData()
            {
                Code = PartCode.AdvancedSuspension,
                Name = "高级避震",
                Speed = 8, Acc = 3, Drift = 0.001f,
                Path = "res://assets/images/parts/34.png", Price = 59
            }
        }, // 34

        {
            PartCode.SportSuspension, new PartData()
            {
                Code = PartCode.SportSuspension,
                Name = "运动避震",
                Speed = 15, Drift = -0.002f,
                Path = "res://assets/images/parts/35.png", Price = 69
            }
        }, // 35

        {
            PartCode.AirFilter, new PartData()
            {
                Code = PartCode.AirFilter,
                Name = "空气滤芯", Describe = "起步时给车辆增加30速度，每隔1.5 秒速度减少5，持续4次",
                Path = "res://assets/images/parts/2.png",
                NodePath = "res://preform/parts/car_parts/air_filter/AirFilter.tscn",
                Price = 129
            }
        }, // 2

        {
            PartCode.No2Fire, new PartData()
            {
                Code = PartCode.No2Fire,
                Name = "氮气火花塞", Describe = "车辆起步时将氮气充满",
                Path = "res://assets/images/parts/23.png",
                NodePath = "res://preform/parts/car_parts/no2_fire/No2Fire.tscn",
                No2Cap = 10f,
                Price = 9, PriceType = PriceType.Diamond
            }
        }, // 23

        {
            PartCode.OldSteeringWheel, new PartData()
            {
                Code = PartCode.OldSteeringWheel, Name = "老旧方向盘",
                Speed = 5, SteeringSpeed = 10,
                Path = "res://assets/images/parts/82.png", Price = 39
            }
        }, // 82

        {
            PartCode.SportSteeringWheel, new PartData()
            {
                Code = PartCode.SportSteeringWheel, Name = "运动方向盘",
                Acc = 8, SteeringSpeed = 20,
                Path = "res://assets/images/parts/83.png", Price = 69
            }
        }, // 83

        {
            PartCode.SmallTailWing, new PartData()
            {
                Code = PartCode.SmallTailWing, Name = "小尾翼",
                Acc = 5, Drift = 0.001f,
                Path = "res://assets/images/parts/69.png", Price = 59
            }
        }, // 69

        {
            PartCode.SportTailWing, new PartData()
            {
                Code = PartCode.SportTailWing, Name = "运动尾翼",
                Speed = 10, Acc = 6, Drift = 0.001f,
                Path = "res://assets/images/parts/70.png", Price = 89
            }
        }, // 70

        {
            PartCode.DieselEngine, new PartData()
            {
                Code = PartCode.DieselEngine, Name = "柴油引擎",
                Speed = -5f, Acc = 18f,
                Path = "res://assets/images/parts/73.png", Price = 79
            }
        }, // 73

        {
            PartCode.RotaryEngine, new PartData()
            {
                Code = PartCode.RotaryEngine, Name = "转子引擎",
                Speed = 20, Acc = 6, Drift = -0.002f,
                Path = "res://assets/images/parts/79.png", Price = 199
            }
        }, // 79

        {
            PartCode.No2Create, new PartData()
            {
                Code = PartCode.No2Create, Name = "氮气发生器",
                Path = "res://assets/images/parts/22.png",
                PriceType = PriceType.Diamond,
                Describe = "每隔3秒增加5点氮气",
                No2Strength = 0.1f,
                Price = 9,
                NodePath = "res://preform/parts/car_parts/no2_pump/No2Pump.tscn"
            }
        }, // 22

        {
            PartCode.NitrogenCylinder, new PartData()
            {
                Code = PartCode.NitrogenCylinder, Name = "氮气瓶",
                No2Cap = 15, Path = "res://assets/images/parts/29.png", Price = 69
            }
        }, // 29

        {
            PartCode.Turbocharger, new PartData()
            {
                Code = PartCode.Turbocharger, Name = "机械涡轮",
                Speed = 10, Acc = 15, Drift = -0.001f,
                Path = "res://assets/images/parts/1.png", Price = 99
            }
        }, // 1

        {
            PartCode.ExcavatorCover, new PartData()
            {
                Code = PartCode.ExcavatorCover, Name = "挖孔机盖",
                Speed = 8, Acc = 8, Drift = -0.001f,
                Path = "res://assets/images/parts/68.png", Price = 79
            }
        }, // 68

        {
            PartCode.SportsBrake, new PartData()
            {
                Code = PartCode.SportsBrake, Name = "运动卡钳",
                Drift = 0.002f, SteeringSpeed = 15,
                Path = "res://assets/images/parts/14.png", Price = 69
            }
        }, // 14

        {
            PartCode.SportsInstrument, new PartData()
            {
                Code = PartCode.SportsInstrument, Name = "运动仪表",
                Speed = 8, No2Cap = 10,
                Path = "res://assets/images/parts/81.png", Price = 39
            }
        }, // 81

        {
            PartCode.PowerBattery, new PartData()
            {
                Code = PartCode.PowerBattery, Name = "动力电池",
                No2Strength = 0.15f, No2Cap = 10,
                Path = "res://assets/images/parts/8.png", Price = 69
            }
        }, // 8

        {
            PartCode.SolidStateBattery, new PartData()
            {
                Code = PartCode.SolidStateBattery, Name = "固态电池",
                No2Cap = 5, No2Strength = 0.2f,
                Path = "res://assets/images/parts/7.png", Price = 159
            }
        }, // 7

        {
            PartCode.AirSuspension, new PartData()
            {
                Code = PartCode.AirSuspension, Name = "空气悬挂",
                Acc = 5, Drift = 0.001f, SteeringSpeed = 10,
                Path = "res://assets/images/parts/28.png", Price = 99
            }
        }, // 28

        {
            PartCode.ManualGearbox, new PartData()
            {
                Code = PartCode.ManualGearbox, Name = "手动变速箱",
                Speed = 5, Acc = 5,
                Path = "res://assets/images/parts/74.png", Price = 49
            }
        }, // 74

        {
            PartCode.AluminumAlloyWheelHub, new PartData()
            {
                Code = PartCode.AluminumAlloyWheelHub, Name = "铝合金轮毂", Speed = 6, Acc = 3, Drift = 0.001f,
                Path = "res://assets/images/parts/53.png", Price = 59
            }
        }, // 53
    };
}
