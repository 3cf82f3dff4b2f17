/*
 * Static setup for a newly created car. It assigns collision layers and draw order, and sets the
 * working Temp factors to their base values. It creates the sound players that CarHandleUtil later
 * reads, and adds a steering wheel only on the peer with multiplayer authority. Finally it turns
 * on the lights and adds a hidden shadow sprite.
 */
using Godot;
using play_car.preform.steering_wheel;

namespace play_car.preform.car;

/**
 * 车辆静态初始化工具
 */
public abstract class CarInitUtil
{
    /// <summary>
    /// Loaded once when the class is first used and shared by every car.
    /// </summary>
    private static readonly PackedScene _packedScene = GD.Load<PackedScene>("res://preform/steering_wheel/SteeringWheel.tscn");

    // 初始化
    public static void InitCar(BaseCars car)
    {
        // 设置碰撞层
        car.SetCollisionLayerValue(1, false);
        // The car sits only on layer 3 and collides with layers 2 and 8.
        car.SetCollisionLayerValue(3, true);
        // 设置碰撞遮罩
        car.SetCollisionMaskValue(1, false);
        car.SetCollisionMaskValue(2, true);
        car.SetCollisionMaskValue(8, true);

        // 设置图层，使得车的图层更高
        car.ZIndex = 2;
        
        // 设置转向系数
        car.TempAcceleration = car.AccelerationFactor;
        // These match the values CarHandleUtil restores when a boost ends.
        car.TempDriftFactor = car.DriftFactor;
        
        car.HitWallSound = new AudioStreamPlayer2D();
        car.HitWallSound.Stream = GD.Load<AudioStream>("res://assets/audio/prop_audio/hit/hit_big.mp3");
        car.AddChild(car.HitWallSound);

        // Non-authority cars get no wheel here, so their SteeringWheel is not created by this
        // method.
        if (car.IsMultiplayerAuthority())
        {
            // 添加方向盘
            car.SteeringWheel = _packedScene.Instantiate<SteeringWheel>();

            car.AddChild(car.SteeringWheel);
            // The wheel is added to the tree before it is initialised against the car.
            car.SteeringWheel.InitSteeringWheel(car);
        }

        // 开启灯
        car.OpenLight();

        AudioHandle(car);

        car.CarShadow = new Sprite2D
        {
            Texture = GD.Load<Texture2D>("res://assets/images/cars/shadow.png"),
            Visible = false
        };
        car.AddChild(car.CarShadow);
    }

    /// <summary>
    /// Drift, engine and idle sounds autoplay once in the tree. The No2 start sound does not;
    /// StartAccelerate plays it.
    /// </summary>
    private static void AudioHandle(BaseCars car)
    {
        car.DriftSound = new AudioStreamPlayer2D();
        car.DriftSound.Stream = GD.Load<AudioStream>(car.DriftSoundPath);
        car.DriftSound.Autoplay = true;
        car.AddChild(car.DriftSound);

        car.EngineSound = new AudioStreamPlayer2D();
        car.EngineSound.Stream = GD.Load<AudioStream>(car.EngineSoundPath);
        car.EngineSound.Autoplay = true;
        car.AddChild(car.EngineSound);

        car.IdleSpeedSound = new AudioStreamPlayer2D();
        car.IdleSpeedSound.Stream = GD.Load<AudioStream>(car.IdleSpeedSoundPath);
        car.IdleSpeedSound.Autoplay = true;
        car.AddChild(car.IdleSpeedSound);

        car.No2Sound = new AudioStreamPlayer2D();
        car.No2Sound.Stream = GD.Load<AudioStream>(car.No2StartSoundPath);
        car.AddChild(car.No2Sound);
    }
}
