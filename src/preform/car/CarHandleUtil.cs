/*
 * Drives a car each frame either from live input or from a recorded replay, and both paths share
 * one boost flag, `_startAccelerate`. CarInputControlled reads left/right from the keyboard or the
 * on-screen wheel and appends a ReplayFrame to History. It then hands control to one of three
 * schemes, picked by UserResource.OptType, which move SteeringInput and spend nitro.
 * ApplyReplayFrame steps through History.HistoryInput with `_index`, restoring position and
 * rotation and replaying boost effects. Call ClearIndex before replaying to rewind and cancel any
 * active boost. AddSkidMark spawns skid marks on a timer and sets the drift sound.
 */
using Godot;
using play_car.vo.ghost;
using play_car.global_node;
using System.Collections.Generic;

namespace play_car.preform.car;

/**
 * 车辆动态相关工具
 */
public class CarHandleUtil
{
    // 车辆
    private readonly BaseCars _car;

    // 是否启动
    private bool _startAccelerate;

    /// <summary>
    /// Public so callers can read the recorded frames, grades and result text, or replace them
    /// before a replay.
    /// </summary>
    public InputHistory History;

    /// <summary>
    /// Position of the next frame to replay. Only ApplyReplayFrame advances it, and only ClearIndex
    /// rewinds it.
    /// </summary>
    private int _index;
    /// <summary>
    /// Seconds since the last pair of skid marks. At 60 fps (delta ≈ 0.0167) a pair is placed about
    /// every third AddSkidMark call.
    /// </summary>
    private float _skidTimer;
    /// <summary>
    /// Also used in AddSkidMark as the amplitude of the drift sound's pitch wobble.
    /// </summary>
    private const float SkidInterval = 0.05f;

    public CarHandleUtil(BaseCars car)
    {
        _car = car;
        History = new InputHistory();
    }

    /// <summary>
    /// Rewinds the replay and undoes boost state: zoom and smoke through StopAccelerate, plus
    /// SpeedInc back to 1.
    /// </summary>
    public void ClearIndex()
    {
        _index = 0;
        if (_startAccelerate) StopAccelerate();
        _car.SpeedInc = 1;
        _skidTimer = 0;
    }

    public void ClearHistory()
    {
        History.HistoryInput.Clear();
        History.Grades.Clear();
        History.ResultText = "";
    }

    /// <summary>
    /// Peeks at the current frame without advancing. Past the end it returns a default ReplayFrame
    /// instead of throwing.
    /// </summary>
    public ReplayFrame GetFrameHistory()
    {
        if (_index >= History.HistoryInput.Count)
        {
            return new();
        }

        return History.HistoryInput[_index];
    }

    /// <summary>
    /// Once the index reaches the frame count this is a no-op, so the replay holds its last state.
    /// </summary>
    public void ApplyReplayFrame()
    {
        if (_index >= History.HistoryInput.Count)
        {
            return;
        }

        var frame = History.HistoryInput[_index];
        var delta = frame.Delta;

        _car.Stack.SetRadian(frame.Rotation);
        _car.Position = frame.Position;

        // In a replay, holding both directions means boost whatever OptType or nitro level was
        // live. It spends no No2 and leaves SpeedInc and the Temp factors alone.
        if (frame.Left && frame.Right)
        {
            if(!_startAccelerate) StartAccelerate();
            _car.RightSmoke.GasEmit(true);
            _car.LeftSmoke.GasEmit(true);
            // The lerp weight is delta*2: at delta 0.016 the volume closes about 3% of its gap to
            // 0 dB each frame.
            _car.EngineSound.VolumeDb = Mathf.Lerp(_car.EngineSound.VolumeDb, 0, (float)delta * 2);
        }
        else
        {
            if (_startAccelerate)
            {
                StopAccelerate();
            }

            _car.RightSmoke.RecoverSmoke();
            _car.LeftSmoke.RecoverSmoke();
            _car.EngineSound.VolumeDb = Mathf.Lerp(_car.EngineSound.VolumeDb, -30f, (float)delta * 1f);
        }

        // 更新
        _index += 1;
    }

    public void CarInputControlled(double delta)
    {
        // A direction counts as held if either the keyboard action or the steering wheel reports
        // it.
        var left = Input.IsActionPressed("left") || _car.SteeringWheel.IsLeft;
        var right = Input.IsActionPressed("right") || _car.SteeringWheel.IsRight;
        // Recorded before any control is applied, so each frame stores the position and rotation
        // from before this frame's input. Frames are recorded for every OptType, and the separate
        // no2 button is not stored.
        History.HistoryInput.Add(new ReplayFrame
        {
            Left = left,
            Right = right,
            Position = _car.Position,
            Delta = delta,
            Rotation = _car.Stack.StackRotation
        });

        // An OptType other than 1–3 records the frame but applies no control.
        switch (UserResource.OptType)
        {
            case 1:
                Opt1((float)delta, left, right);
                break;
            case 2:
                var no2 = Input.IsActionPressed("no2") || _car.SteeringWheel.IsNo2;
                Opt2((float)delta, left, right, no2);
                break;
            case 3:
                // Analog scheme: the wheel's steering value is used directly, and nitro reads only
                // the wheel's button, not the keyboard action.
                Opt3((float) delta, _car.SteeringWheel.GetSteering(), _car.SteeringWheel.IsNo2);
                break;
        }
    }

    private void Opt3(float delta, float steering, bool no2)
    {
        No2Button(delta, no2);
        _car.SteeringInput = steering;
    }

    /// <summary>
    /// SteeringInput moves by delta each frame, so going from 0 to full lock takes about one
    /// second. Holding both keys cancels out (−delta then +delta) before the clamp.
    /// </summary>
    private void Opt2(float delta, bool left, bool right, bool no2)
    {
        No2Button(delta, no2);
        if (!left && !right)
        {
            SteeringBackToCenter(delta);
            return;
        }
        if (left)
        {
            _car.SteeringInput -= delta;
        }
        if (right)
        {
            _car.SteeringInput += delta;
        }
        _car.SteeringInput = Mathf.Clamp(_car.SteeringInput, -1f, 1f);
    }
    

    /// <summary>
    /// Two-key scheme: pressing both keys means nitro while No2 remains.
    /// </summary>
    private void Opt1(float delta, bool left, bool right)
    {
        if (left & right && _car.No2 > 0)
        {
            No2Accelerate(delta);
            return;
        }

        _car.EngineSound.VolumeDb = Mathf.Lerp(_car.EngineSound.VolumeDb, -30, delta * 1);
        // On the first frame without boost, speed and the Temp factors go back to their base
        // values.
        if (_startAccelerate)
        {
            StopAccelerate();
            _car.SpeedInc = 1;
            _car.TempAcceleration = _car.AccelerationFactor;
            _car.TempDriftFactor = _car.DriftFactor;

        }

        // With both keys held and no nitro left, steering keeps its current value and does not
        // recenter.
        if (left & right)
        {
            return;
        }

        if (!left && !right)
        {
            SteeringBackToCenter(delta);
            return;
        }

        if (left)
        {
            _car.SteeringInput -= delta;
        }
        if (right)
        {
            _car.SteeringInput += delta;
        }
        _car.SteeringInput = Mathf.Clamp(_car.SteeringInput, -1f, 1f);
    }

    /// <summary>
    /// Nitro handling shared by schemes 2 and 3. When the boost is released it fades the engine and
    /// restores the base factors, as Opt1 does.
    /// </summary>
    private void No2Button(float delta, bool no2)
    {
        if (no2 && _car.No2 > 0)
        {
            No2Accelerate(delta);
            return;
        }

        _car.EngineSound.VolumeDb = Mathf.Lerp(_car.EngineSound.VolumeDb, -30, delta * 1);
        if (_startAccelerate)
        {
            StopAccelerate();
            _car.SpeedInc = 1;
            _car.TempAcceleration = _car.AccelerationFactor;
            _car.TempDriftFactor = _car.DriftFactor;
        }
    }

    public bool GetAcceleration()
    {
        return _startAccelerate;
    }


    /// <summary>
    /// Only sets the flag and the sound and camera effects. Callers set SpeedInc and the Temp
    /// factors themselves.
    /// </summary>
    private void StartAccelerate()
    {
        _car.No2Sound.Play();
        
        _startAccelerate = true;
        _car.EngineSound.Seek(0);
        _car.CarCamera.SetZoom(new Vector2(0.8f, 0.8f));
    }

    /// <summary>
    /// Does not restore SpeedInc or the Temp factors. Each caller that needs them reset does so
    /// after this call.
    /// </summary>
    private void StopAccelerate()
    {
        _startAccelerate = false;
        _car.Stack.Position = Vector2.Zero;
        _car.CarCamera.SetZoom(new Vector2(1f, 1f));
        _car.RightSmoke.RecoverSmoke();
        _car.LeftSmoke.RecoverSmoke();
    }

    /// <summary>
    /// Burns 15*delta*No2Strength per frame: at delta 0.016 and strength 1.5 that is 0.36 per
    /// frame.
    /// </summary>
    private void No2Accelerate(float delta)
    {
        if (_car.No2 <= 0)
        {
            return;
        }

        float incr = 15 * delta * _car.No2Strength;
        _car.UpdateNo2(-incr, false);

        // The No2Strength multipliers are applied once, on the first frame of the boost, not
        // compounded each frame.
        if (!_startAccelerate)
        {
            StartAccelerate();
            _car.SpeedInc = _car.No2Strength;
            _car.TempAcceleration = _car.AccelerationFactor * _car.No2Strength;
            _car.TempDriftFactor = _car.DriftFactor * _car.No2Strength;
        }

        // 镜头抖动
        float factor = _car.PreviousVelocity.Length() == 0 ? 1 : _car.PreviousVelocity.Length() / _car.MaxSpeed;
        // Shake scales with speed as a fraction of MaxSpeed: at half speed it is 0.5*0.6 = 0.3. A
        // stationary car gets factor 1, the full 0.6.
        _car.CarCamera.Shake(factor * 0.6f);

        // 转向回中
        SteeringBackToCenter(delta, 10f);

        // Smoke and engine ramp are set after steering recenters at strength 10, faster than the
        // default 8.
        _car.RightSmoke.GasEmit(true);
        _car.LeftSmoke.GasEmit(true);
        _car.EngineSound.VolumeDb = Mathf.Lerp(_car.EngineSound.VolumeDb, 0, delta * 2);
    }

    /// <summary>
    /// The lerp weight is delta*strength*DriftFactor*50: at delta 0.016, strength 8 and DriftFactor
    /// 0.05 the weight is 0.32 per frame. Below 0.01 the input snaps to exactly 0.
    /// </summary>
    private void SteeringBackToCenter(float delta, float strength = 8.0f)
    {
        if (Mathf.Abs(_car.SteeringInput) > 0.01f)
        {
            _car.SteeringInput = Mathf.Lerp(_car.SteeringInput, 0, delta * strength * _car.DriftFactor * 50);
        }
        else
        {
            _car.SteeringInput = 0;
        }
    }

    /// <summary>
    /// With smoke false, no smoke is emitted. With ratio ≤ 0 the drift sound keeps its previous
    /// volume and pitch.
    /// </summary>
    public void AddSkidMark(float delta, bool smoke = true, float ratio = 0)
    {
        if (smoke)
        {
            _car.LeftSmoke.GasEmit(false);
            _car.RightSmoke.GasEmit(false);
        }

        if (ratio > 0)
        {
            // The volume maps ratio onto dB: 0.5 gives −3 dB and 1 gives 0 dB.
            _car.DriftSound.VolumeDb = -6 + 6 * ratio;
            // The pitch oscillates 0.7 ± 0.05, with a period of about 1.26 s (2π × 200 ms).
            _car.DriftSound.PitchScale = 0.7f + Mathf.Cos(Time.GetTicksMsec() / 200.0f) * SkidInterval;

        }

        _skidTimer += delta;
        if (_skidTimer < SkidInterval)
        {
            return;
        }

        // One mark at each rear marker's global position, created through the shared object node.
        GlobalManager.ObjectNode.CreateSkidMark(_car.LeftMarker.GlobalPosition);
        GlobalManager.ObjectNode.CreateSkidMark(_car.RightMarker.GlobalPosition);
        _skidTimer = 0;
    }
}
