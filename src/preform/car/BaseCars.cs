/*
 * Abstract 2D car body that builds its driving stats from car data plus installed part bonuses,
 * then moves itself each physics tick according to a game state pushed in by a global StartCar
 * signal. _Ready finds child nodes, loads and applies the stats, runs CarInitUtil, creates
 * CarHandleUtil and only then subscribes, because the Ready state handler relies on CarUtil and
 * CarCamera. In the Start state the physics step accelerates toward a speed cap, bleeds off
 * sideways speed to make drifts, fills the No2 gauge while drifting and reacts to wall hits. In
 * the Over state the car coasts to a stop, and between states input comes from replay frames or
 * local controls through CarUtil.
 */
using Godot;
using play_car.global_node;
using play_car.preform.car.game_camera;
using play_car.preform.car.smoke;
using play_car.preform.parts.car_parts;
using play_car.preform.sprite_stack;
using play_car.preform.steering_wheel;
using play_car.util;
using play_car.vo;
using play_car.vo.user_data;
using System;
using Godot.Collections;
using CarData = play_car.vo.user_data.CarData;

namespace play_car.preform.car;

public abstract partial class BaseCars : CharacterBody2D
{
    public CarCamera CarCamera;
    public AudioStreamPlayer2D DriftSound;
    public AudioStreamPlayer2D EngineSound;
    public AudioStreamPlayer2D IdleSpeedSound;
    public AudioStreamPlayer2D No2Sound;
    public SpriteStack Stack;
    public CollisionShape2D CarCollision;
    public Marker2D LeftMarker,RightMarker;
    public CarSmoke LeftSmoke,RightSmoke;
    /// <summary>
    /// Working copies that the Start physics step reads; they are reset from AccelerationFactor and
    /// DriftFactor in the Ready case.
    /// </summary>
    public float TempAcceleration, TempDriftFactor;
    public AudioStreamPlayer2D HitWallSound;
    public float SteeringInput;

    /// <summary>
    /// Sideways part of Velocity, set in the physics step and read by UpdateDrift in the same tick.
    /// </summary>
    private Vector2 _rightVelocity;

    /// <summary>
    /// Holds the last drift amount above the threshold and decays by 3 per second, so drifting
    /// stays on briefly after the slide weakens.
    /// </summary>
    private float _driftCoyote;
    private bool _isDrifting;
    private GameState _stateCar;
    public CarHandleUtil CarUtil;
    public SteeringWheel SteeringWheel;
    public Sprite2D CarShadow;
    private bool _replay;
    public abstract CarCodes CarCode { get; protected set; }

    #region Attribute

    /// <summary>
    /// Gauge kept within 0..No2Capacity by UpdateNo2 and set to half capacity on every Ready.
    /// </summary>
    public float No2 { get; private set; }

    /// <summary>
    /// Counts only hits that pass the speed and cooldown filters in CollisionHandle; reset on
    /// Ready.
    /// </summary>
    public int CollisionsCount { get; private set; }

    #endregion

    public override void _Ready()
    {
        base._Ready();
        // Must run before LoadCarData, which calls Stack.Init.
        InitBaseNode();
        LoadCarData();
        CarInitUtil.InitCar(this);
        CarUtil = new CarHandleUtil(this);
        GlobalManager.GameDataNode.Connect(GameData.SignalName.StartCar, new Callable(this, nameof(ConnectGameState)));
        // Car sprites are drawn above the shadow.
        Stack.ZIndex = 2;
        CarShadow.ZIndex = 1;
    }

    /// <summary>
    /// Resolves children by fixed relative paths; markers and smoke sit under the collision shape,
    /// so they follow its transform.
    /// </summary>
    private void InitBaseNode()
    {
        Stack = GetNodeOrNull<SpriteStack>("./SpriteStack");
        CarCollision = GetNodeOrNull<CollisionShape2D>("./CollisionShape2D");
        LeftMarker = GetNodeOrNull<Marker2D>("./CollisionShape2D/L");
        RightMarker = GetNodeOrNull<Marker2D>("./CollisionShape2D/R");
        LeftSmoke = GetNodeOrNull<CarSmoke>("./CollisionShape2D/LSmoke");
        RightSmoke = GetNodeOrNull<CarSmoke>("./CollisionShape2D/RSmoke");
        Stack.SetCollisionShape(CarCollision);
    }

    /// <summary>
    /// Adds a signed change to DriftFactor; a result at or below zero becomes 0.005, e.g. 0.015 -
    /// 0.02 gives 0.005. Within this class the physics step reads TempDriftFactor, which is copied
    /// from DriftFactor only in the Ready case.
    /// </summary>
    public void UpdateDriftFactor(float factor)
    {
        DriftFactor += factor;
        if (DriftFactor <= 0.0f)
        {
            DriftFactor = 0.005f;
        }
    }

    /// <summary>
    /// The camera should be set before the Ready state arrives, since that case calls
    /// CarCamera.ClearData.
    /// </summary>
    public void SetCamera(CarCamera camera)
    {
        camera.InitFollow(this);
        CarCamera = camera;
    }

    private void LoadCarData()
    {
        var userData = GlobalManager.ResourceNode.GetUserData();
        var carData = CarsData.GetCarDataByCode(CarCode);
        var parts = userData.GetCarParts(CarCode);
        // Bonuses are applied to the result of CopyCarData, because PartsSup adds them in place.
        var carCopy = play_car.vo.user_data.CarData.CopyCarData(carData);
        PartsSup(carCopy, parts);
        AccelerationFactor = carCopy.AccelerationFactor;
        DriftFactor = carCopy.DriftFactor;
        MaxSpeed = carCopy.MaxSpeed;
        SteeringSpeed = carCopy.SteeringSpeed;
        No2Capacity = carCopy.No2;
        No2Strength = carCopy.No2Strength;
        Stack.Init(carCopy.SpritePath, carCopy.DefaultX);
        // Taken after part bonuses, so a reset at Ready keeps the upgraded top speed.
        DefaultMaxSpeed = carCopy.MaxSpeed;
        // Parts with a scene path also get a child node, initialised with this car before being
        // added.
        foreach (var part in parts)
        {
            var data = PartsData.GetPartDataByCode(part);
            if (!string.IsNullOrEmpty(data.NodePath))
            {
                var carPart = GD.Load<PackedScene>(data.NodePath).Instantiate<BaseCarPart>();
                carPart.InitCar(this);
                AddChild(carPart);
            }
        }
    }

    /// <summary>
    /// Velocity at the start of a Start tick, used by CollisionHandle as the impact speed because
    /// MoveAndSlide has already changed Velocity.
    /// </summary>
    public Vector2 PreviousVelocity { get; private set; }

    #region Physics

    /// <summary>
    /// Ready resets per-race values and keeps the collision shape disabled until Start; recorded
    /// history is cleared only for a live run, so a replay keeps its frames.
    /// </summary>
    private void ConnectGameState(long state, bool replay)
    {
        _stateCar = (GameState)state;
        switch (_stateCar)
        {
            case GameState.Ready:
                IdleSpeedSound.Play();
                _replay = replay;
                if (!replay)
                {
                    CarUtil.ClearHistory();
                }

                MaxSpeed = DefaultMaxSpeed;
                No2 = No2Capacity / 2.0f;
                TempAcceleration = AccelerationFactor;
                TempDriftFactor = DriftFactor;
                _driftCoyote = 0.0f;
                _isDrifting = false;
                _height = 0.0f;
                CarUtil.ClearIndex();
                CarCamera.ClearData();
                // Deferred so the change lands outside the running physics step.
                CarCollision.SetDeferred("disabled", true);
                CollisionsCount = 0;
                break;
            case GameState.Start:
                CarCollision.SetDeferred("disabled", false);
                break;
            case GameState.Over:
                IdleSpeedSound.Stop();
                break;
        }
    }

    public override void _PhysicsProcess(double delta)
    {
        //跳跃动画
        if (_height > 0)
        {
            Stack.Position = new Vector2(0, -_height);
            //影子
            float scale = Mathf.Lerp(1.0f, 0.6f, _height / 20.0f);
            CarShadow.Scale = new Vector2(scale, scale);
        }

        if (_stateCar == GameState.Over)
        {
            // Velocity keeps decaying toward zero and is snapped to zero below 10, so the coasting
            // ends.
            Velocity = Velocity.Lerp(Vector2.Zero, (float)(delta * 1.0f));
            EngineSound.VolumeDb = Mathf.Lerp(EngineSound.VolumeDb, -30.0f, (float)delta * 1.0f);
            DriftSound.VolumeDb = Mathf.Lerp(DriftSound.VolumeDb, -30.0f, (float)delta * 8.0f);
            if (Velocity.Length() < 10)
            {
                Velocity = Vector2.Zero;
            }
            else
            {
                MoveAndSlide();
            }

            return;
        }
        else if (_stateCar == GameState.Start & !_replay)
        {
            PreviousVelocity = Velocity;
            // Target speed is MaxSpeed times SpeedInc, e.g. 200 * 1.0 = 200.
            var speed = GetTemMaxSpeed();
            if (Velocity.Length() < speed)
            {
                // Accelerates along the collision shape's X axis, which serves as the car's
                // facing.
                var inc = CarCollision.Transform.X * TempAcceleration * (float)delta;
                Velocity += inc;
            }
            else if (Velocity.Length() > speed)
            {
                // Above the cap it brakes at 15% of AccelerationFactor, e.g. 200 * 0.15 = 30 units
                // per second squared.
                var dec = CarCollision.Transform.X * AccelerationFactor * (float)delta;
                Velocity -= dec * 0.15f;
            }

            var forwardVelocity = CarCollision.Transform.X * Velocity.Dot(CarCollision.Transform.X);
            //漂移
            _rightVelocity = -CarCollision.Transform.Y * Velocity.Dot(-CarCollision.Transform.Y);
            if (Velocity.Length() > 0.001f)
            {
                // Removes the TempDriftFactor fraction of sideways speed each tick; at 0.015 the
                // car keeps 98.5%, so a lower factor gives longer slides.
                _rightVelocity = _rightVelocity.Lerp(Vector2.Zero, TempDriftFactor);
                Velocity = forwardVelocity + _rightVelocity;
            }

            if (SteeringInput != 0)
            {
                // Input 1 at 250 degrees per second over a 1/60 s tick turns the stack about 4.2
                // degrees.
                Stack.IncrRotation(SteeringInput * Mathf.DegToRad(SteeringSpeed) * (float)delta);
            }

            UpdateDrift((float)delta);
            // A non-finite velocity is zeroed instead of being passed to MoveAndSlide.
            if (Velocity.IsFinite())
            {
                MoveAndSlide();
            }
            else
            {
                Velocity = Vector2.Zero;
            }

            CollisionHandle();
        }

        //车辆控制
        if (_replay)
        {
            // Runs in every state but Over, which returns earlier.
            CarUtil.ApplyReplayFrame();
        }
        // Only the car this peer controls takes its input; the others have no SteeringWheel.
        else if (IsMultiplayerAuthority())
        {
            CarUtil.CarInputControlled(delta);
        }
    }

    /// <summary>
    /// Time in milliseconds from Time.GetTicksMsec; -1 lets the first hit through the 500 ms
    /// cooldown.
    /// </summary>
    private double _lastCollisionTime = -1;
    private const double CollisionCooldown = 500;

    /// <summary>
    /// Looks only at the first slide collision and returns whether a hit was counted.
    /// </summary>
    private bool CollisionHandle()
    {
        if (GetSlideCollisionCount() > 0)
        {
            //屏蔽低速碰撞
            var collision = GetSlideCollision(0);
            var speed = PreviousVelocity.Length();
            // Impact speed under 30 is ignored, as is a hit within 500 ms of the last one.
            if (speed < 30)
                return false;
            //时间屏蔽器
            var now = Time.GetTicksMsec();
            if (now - _lastCollisionTime < CollisionCooldown)
                return false;
            _lastCollisionTime = now;
            // Sound and vibration are skipped while the sound still plays, but the count and
            // bounce still apply.
            if (!HitWallSound.IsPlaying())
            {
                VibrateUtil.VibrateHandheld(80, 0.4f);
                HitWallSound.Play();
            }

            CollisionsCount += 1;
            // 获取碰撞的法线
            var collisionNormal = collision.GetNormal();

            // 根据碰撞的法线计 算反射向量（简化处理）
            Velocity += collisionNormal * speed * 0.1f;
            // Pushes out along the normal by 10% of impact speed, then keeps 60% of velocity.
            Velocity *= 0.6f;
            // Shake scales with impact over MaxSpeed, e.g. 100 / 200 * 6 = 3.
            CarCamera.Shake(((speed / MaxSpeed) * 6.0f) + 0.0f);
            Stack.LightShake();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Drift amount is sideways speed over total speed, clamped to 0..1. At 0.7 with threshold 0.6
    /// the timer is set to 0.7, then weaker drift drains it in about 0.23 s; at exactly zero the
    /// timer holds its value.
    /// </summary>
    private void UpdateDrift(float delta)
    {
        float driftAmount = 0.0f;
        // 计算漂移
        if (Velocity.Length() > 0.001f)
        {
            driftAmount = _rightVelocity.Length() / Velocity.Length();
            driftAmount = Mathf.Clamp(driftAmount, 0.0f, 1.0f);
        }

        // Coyote 时间处理
        if (driftAmount > DriftAmountToDrift)
        {
            _driftCoyote = driftAmount;
        }
        else if (driftAmount > 0.0f)
        {
            _driftCoyote -= delta * 3.0f;
        }

        _isDrifting = _driftCoyote > 0.0f;

        if (_isDrifting)
        {
            CarUtil.AddSkidMark(delta, true, driftAmount);
            // While no boost is active, drifting fills No2 by driftAmount * 30 per second, e.g.
            // 0.8 gives 24 per second.
            if (!SteeringWheel.IsNo2)
            {
                var amount = driftAmount * 30.0f * delta;
                UpdateNo2(amount);
            }
        }
        else
        {
            // Drift sound fades toward -30 dB; smoke recovers only when not accelerating.
            DriftSound.VolumeDb = Mathf.Lerp(DriftSound.VolumeDb, -30.0f, delta * 8.0f);
            if (CarUtil.GetAcceleration() == false)
            {
                LeftSmoke.RecoverSmoke();
                RightSmoke.RecoverSmoke();
            }
        }
    }

    #endregion

    #region Method

    public void OpenLight()
    {
        Stack.EnableLight(true);
    }

    public void InitRotation(float angle)
    {
        Stack.SetAngle(angle);
    }

    /// <summary>
    /// Gauge changes only in the Start state unless force is set.
    /// </summary>
    public virtual void UpdateNo2(float amount, bool force = false)
    {
        if (_stateCar == GameState.Start | force)
        {
            No2 = Mathf.Clamp(No2 + amount, 0f, No2Capacity);
        }
    }

    private float GetTemMaxSpeed()
    {
        // SpeedInc scales the cap without touching MaxSpeed.
        return MaxSpeed * SpeedInc;
    }

    #endregion

    #region Jump

    private float _height; // 高度
    private Tween _tween; // 缓动效果

    /// <summary>
    /// A jump starting while airborne is ignored. The tween raises _height over 0.15 s and lowers
    /// it over 0.15 s, and the physics step turns _height into the stack offset.
    /// </summary>
    public void Jump(float high)
    {
        if (_height > 0)
            return;
        _tween?.Kill();
        CarShadow.Show();
        // Shadow rotation is matched once at takeoff.
        CarShadow.Rotation = Stack.StackRotation;
        _tween = CreateTween();
        _tween.TweenProperty(this, "_height", high, 0.15f).SetTrans(Tween.TransitionType.Bounce).SetEase(Tween.EaseType.Out);
        _tween.TweenProperty(this, "_height", 0.0f, 0.15f).SetTrans(Tween.TransitionType.Bounce).SetEase(Tween.EaseType.Out);
        // Shadow is hidden once the tween finishes.
        _tween.Finished += OnLanded;
    }

    private void OnLanded()
    {
        CarShadow.Hide();
    }

    #endregion

    #region Sound

    /// <summary>
    /// Virtual so each car type can use its own sounds.
    /// </summary>
    public virtual string DriftSoundPath { get; protected set; } = "res://assets/audio/car_audio/drift/drift_long.wav";
    public virtual string EngineSoundPath { get; protected set; } = "res://assets/audio/car_audio/speed_up/2.wav";
    public virtual string IdleSpeedSoundPath { get; protected set; } = "res://assets/audio/car_audio/engine/8.wav";
    public virtual string No2StartSoundPath { get; protected set; } = "res://assets/audio/car_audio/no2/no2.wav";

    #endregion

    #region

    /// <summary>
    /// Defaults that LoadCarData replaces with the car's data plus part bonuses.
    /// </summary>
    public float No2Strength = 1.3f;
    public float No2Capacity = 100;
    public float AccelerationFactor = 200.0f;
    public float DriftFactor { get; set; } = 0.015f;
    public float SteeringSpeed = 250.0f;

    [Export] public float DriftAmountToDrift = 0.6f;
    /// <summary>
    /// Restored into MaxSpeed on every Ready, so changes to MaxSpeed during a run do not carry
    /// over.
    /// </summary>
    public float DefaultMaxSpeed = 200.0f;
    public float MaxSpeed = 200;
    public float SpeedInc = 1.0f;

    #endregion

    /// <summary>
    /// Adds each known part's stat changes to carData in place and returns the same object; unknown
    /// codes are skipped and a repeated code adds its bonus again.
    /// </summary>
    public virtual play_car.vo.user_data.CarData PartsSup(play_car.vo.user_data.CarData carData, Array<PartCode> parts)
    {
        foreach (var code in parts)
        {
            if (PartsData.AllParts.TryGetValue(code, out var value))
            {
                carData.AccelerationFactor += value.Acc;
                carData.DriftFactor += value.Drift;
                carData.MaxSpeed += value.Speed;
                carData.No2 += value.No2Cap;
                carData.No2Strength += value.No2Strength;
                carData.SteeringSpeed += value.SteeringSpeed;
            }
        }

        return carData;
    }
}
