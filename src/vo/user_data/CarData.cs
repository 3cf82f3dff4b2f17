using System;
using System.Text.Json;
using Godot;
using Godot.Collections;
using play_car.preform.car;
using play_car.preform.parts;

namespace play_car.vo.user_data;

public partial class CarData : GodotObject
{
    /// <summary>
    /// Stats that are not set in an initializer stay 0, except the defaults declared below:
    /// DefaultX 32, No2Strength 1.3 and Price 120.
    /// </summary>
    public string Name { get; set; }
    
    /// <summary>
    /// 车辆编码
    /// </summary>
    public CarCodes CarCode { get; set; }
    /// <summary>
    /// 车得描述
    /// </summary>
    public string Describe  { get; set; }
    /// <summary>
    /// 车辆底盘精灵的图片路径
    /// </summary>
    public string SpritePath { get; set; }
    /// <summary>
    /// 车辆展示图片
    /// </summary>
    public string CarShow { get; set; }

    /// <summary>
    /// 车辆默认的x的缩放大小
    /// </summary>
    public float DefaultX { get; set; } = 32;
    /// <summary>
    /// 基础加速度
    /// </summary>
    public float AccelerationFactor { get; set; }
    /// <summary>
    /// 漂移力
    /// </summary>
    public float DriftFactor { get; set; }
    /// <summary>
    /// 车辆加速
    /// </summary>
    public float MaxSpeed { get; set; } 
    /// <summary>
    /// 氮气量
    /// </summary>
    public float No2 { get; set; }
    /// <summary>
    /// 氮气充能速度
    /// </summary>
    public float No2Strength { get; set; } = 1.3f;
    /// <summary>
    /// 转弯速度
    /// </summary>
    public float SteeringSpeed { get; set; }
    /// <summary>
    /// 车辆场景路径
    /// </summary>
    public string CarNodePath { get; set; }
    /// <summary>
    /// 配件槽
    /// </summary>
    public int SlotCount { get; set; }
   
    /// <summary>
    /// 货币类型
    /// </summary>
    public PriceType PriceType { get; set; }
    public int Price { get; set; } = 120;

    /// <summary>
    /// 复制一个对象
    /// </summary>
    /// <param name="car"></param>
    public static  CarData CopyCarData(CarData car)
    {
        // Copies the stat and display fields only. CarShow, CarNodePath and SlotCount are not
        // copied, so on the copy they are null or 0.
        return new CarData()
        {
            CarCode = car.CarCode,
            Name = car.Name,
            Price = car.Price,
            PriceType = car.PriceType,
            SpritePath = car.SpritePath,
            AccelerationFactor = car.AccelerationFactor,
            DriftFactor = car.DriftFactor,
            MaxSpeed = car.MaxSpeed,
            No2 = car.No2,
            SteeringSpeed = car.SteeringSpeed,
            No2Strength = car.No2Strength,
            DefaultX = car.DefaultX,
            Describe = car.Describe
        };
    }
    
    /// <summary>
    /// 得到接车当前数据 默认是原始数据 仓库取出的要计算一个加上配件后的值
    /// </summary>
    /// <param name="car"></param>
    /// <param name="parts"></param>
    /// <returns></returns>
    public static  CarData GetCurrentData(CarData car, Array<PartCode> parts)
    {
        // With no parts, this returns the same instance rather than a copy. A caller that edits
        // the result edits the original.
        if(parts == null || parts.Count == 0)
            return car;
        
        // Bonuses are applied to a copy so the base record stays unchanged.
        CarData newCar = CopyCarData(car);
        // Loads the scene path from the original car, because the copy has no CarNodePath. A null
        // or wrong path makes GD.Load or Instantiate fail.
        BaseCars carNode = GD.Load<PackedScene>(car.CarNodePath).Instantiate<BaseCars>();
        // PartsSup writes the part bonuses into newCar, not into the scene instance.
        carNode.PartsSup(newCar, parts);
        // 计算完删除这个车辆对象
        carNode.QueueFree();
        return newCar;
    }

    // 泛型深拷贝方法
    public static T DeepCopy<T>(T obj)
    {
        // This round-trips obj through System.Text.Json, so only what the serializer writes and
        // reads survives the copy.
        string json = JsonSerializer.Serialize(obj);
        return JsonSerializer.Deserialize<T>(json);
    }
}
