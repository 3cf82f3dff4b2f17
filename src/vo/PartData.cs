using Godot;
namespace play_car.vo;

/// <summary>
/// A stat that is left unset is 0, so it has no effect when bonuses are added to a car.
/// </summary>
public class PartData
{
    /// <summary>
    /// 配件的编码
    /// </summary>
    public PartCode Code { get; set; }
    /// <summary>
    /// 配件的名字
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// 货币类型
    /// </summary>
    public PriceType PriceType { get; set; }
    /// <summary>
    /// 配件图片的路径
    /// </summary>
    public string Path { get; set; }
    /// <summary>
    /// 车辆加速
    /// </summary>
    public float Speed { get; set; }
    /// <summary>
    /// 车辆加速度
    /// </summary>
    public float Acc { get; set; }
    /// <summary>
    /// 容量
    /// </summary>
    public float No2Cap { get; set; }
    /// <summary>
    /// 漂移力
    /// </summary>
    public float Drift { get; set; }
    /// <summary>
    /// 氮气充能速度
    /// </summary>
    public float No2Strength { get; set; }
    /// <summary>
    /// 车辆转弯速度
    /// </summary>
    public float SteeringSpeed { get; set; }
    /// <summary>
    /// 描述
    /// </summary>
    public string Describe { get; set; }
    /// <summary>
    /// 配件的脚本目录
    ///  主要用于加到车辆body中
    /// </summary>
    public string NodePath { get; set; }
    /// <summary>
    /// 价格
    /// </summary>
    public int Price { get; set; } = GD.RandRange(10, 100);
}
