/*
 * Each frame, maps the device's gravity X reading to a target angle and eases the sprite's
 * rotation toward it. GetSteeringWheel reads the stored angle.
 */
using Godot;

namespace play_car.preform.steering_wheel.wheel;

public partial class Wheel : Sprite2D
{
	private float _currentAngle = 0f;
	private const float MaxAngle = 90f;
	private const float GravityRange = 2.5f;
	private const float SmoothSpeed = 8f;
	private const float DeadZone = 0.05f;
	private bool _left;
	private bool _right;

	public override void _Process(double delta)
	{
		var gravity = Input.GetGravity();
		UpdateRotation(gravity.X, (float)delta);
	}

	private void UpdateRotation(float x, float delta)
	{
		if (Mathf.Abs(x) < DeadZone) x = 0;
		x = Mathf.Clamp(x, -GravityRange, GravityRange);
		// Maps clamped gravity from -2.5..2.5 onto -90..90 degrees: for x = 1.25, the fraction is
		// 0.75 and the target is 45.
		float targetAngle = Mathf.Lerp(-MaxAngle, MaxAngle, (x + GravityRange) / (GravityRange * 2));
		_currentAngle = Mathf.Lerp(_currentAngle, targetAngle, SmoothSpeed * delta);
		RotationDegrees = _currentAngle;
	}

	public float GetSteeringWheel()
	{
		return _currentAngle / 180;
	}
}
