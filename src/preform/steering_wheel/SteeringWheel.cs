/*
 * Holds the touch and button flags for left, right and IsNo2, and passes steering reads through to
 * the tilt-driven Wheel. _Ready shows the one control panel chosen by UserResource.OptType. The
 * touch handlers set a flag on press, with a short vibration, and clear it on release. The bool
 * handlers copy the pressed state straight across.
 */
using Godot;
using play_car.global_node;
using play_car.preform.car;
using play_car.preform.steering_wheel.wheel;
using play_car.util;

namespace play_car.preform.steering_wheel;

public partial class SteeringWheel : CanvasLayer
{
	public bool IsLeft;
	public bool IsRight;
	public bool IsNo2;
	public float Steering;
	[Export] private Control _opt1;
	[Export] private Control _opt2;
	[Export] private Control _opt3;
	[Export] private Wheel _wheel;
	[Export] private Control _brake;
	private BaseCars _cars;
	[Export] private Sprite2D _breakUp;
	[Export] private Sprite2D _breakDown;


	public void InitSteeringWheel(BaseCars cars)
	{
		_cars = cars;
	}

	public override void _Ready()
	{
		base._Ready();
		_opt1.Hide();
		_opt2.Hide();
		_opt3.Hide();
		// Any OptType other than 1, 2 or 3 leaves all three panels hidden.
		switch (UserResource.OptType)
		{
			case 1:

				_opt1.Show();
				break;
			case 2:

				_opt2.Show();
				break;
			case 3:

				_opt3.Show();
				break;
		}
	}


	public float GetSteering()
	{
		// This is the wheel's smoothed angle divided by 180, so it stays within -0.5 to 0.5.
		return _wheel.GetSteeringWheel();
	}

	private void _on_left_gui_input(InputEvent @event)
	{
		// Only screen-touch events change the flag; every other input event is ignored.
		if (@event is InputEventScreenTouch touch)
		{
			if (touch.Pressed)
			{
				VibrateUtil.OptVibrate(30, 0.2f);
				IsLeft = true;
				return;
			}

			IsLeft = false;
		}
	}

	private void _on_right_gui_input(InputEvent @event)
	{
		if (@event is InputEventScreenTouch touch)
		{
			if (touch.Pressed)
			{
				VibrateUtil.OptVibrate(30, 0.2f);
				IsRight = true;
				return;
			}

			IsRight = false;
		}
	}

	private void _on_no2_button_pressed(bool pressed)
	{
		IsNo2 = pressed;
	}


	private void _on_right_button_pressed(bool pressed)
	{
		IsRight = pressed;
	}

	private void _on_left_button_pressed(bool pressed)
	{
		IsLeft = pressed;
	}
}
