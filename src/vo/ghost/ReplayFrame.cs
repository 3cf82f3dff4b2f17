using Godot;

namespace play_car.vo.ghost;

// 拍摄帧
public struct ReplayFrame
{
    // 时间差
    public double Delta;

    // 是否向左转？
    public bool Left;

    // 是否向右转？
    public bool Right;

    // 角度
    public float Rotation;

    // 位置
    public Vector2 Position;
}
