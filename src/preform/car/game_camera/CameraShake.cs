/*
 * Produces a decaying screen shake by moving this node to smooth noise offsets each frame; Shake
 * raises the strength, and _Process eases it toward zero.
 */
using System;
using Godot;

namespace play_car.preform.car.game_camera;

public partial class CameraShake : Node2D
{
    private FastNoiseLite _noise = new FastNoiseLite();
    private float _shakeTime = 0.0f;
    private float _shakeStrength = 0.0f;
    private float _shakeDecay = 5.0f;
    private float _shakeSpeed = 20.0f;
    
    private Vector2 _originalOffset;

    public override void _Ready()
    {
        _noise.NoiseType = FastNoiseLite.NoiseTypeEnum.Simplex;
        _noise.Frequency = 2.0f;
    }

    public override void _Process(double delta)
    {
        base._Process(delta);

        if (_shakeStrength > 0)
        {
            _shakeTime += (float)delta * _shakeSpeed;
			
            var offsetX = _noise.GetNoise1D(_shakeTime) * _shakeStrength;
            // Sampling the same noise 100 units further along gives Y a pattern separate from X.
            var offsetY = _noise.GetNoise1D(_shakeTime + 100f) * _shakeStrength;
			
            Position = new Vector2(offsetX, offsetY);
            
            // The strength shrinks geometrically: at 60 fps the factor is about 0.083, so each
            // frame keeps roughly 92% of it.
            _shakeStrength = Mathf.Lerp(_shakeStrength, 0, (float)delta * _shakeDecay);
        }
        else
        {
            Position = Vector2.Zero;
        }
    }

    /// <summary>
    /// 屏幕振动
    /// </summary>
    /// <param name="strength"></param>
    public void Shake(float strength)
    {
        // Max stops a weaker request from cutting short a stronger shake already running.
        _shakeStrength = Math.Max(_shakeStrength, strength);
    }
}
