/*
 * Runs a timer from start until game over. Each tick calls the car's UpdateNo2 with 5 and false.
 */
using Godot;

namespace play_car.preform.parts.car_parts.no2_pump;
public partial class No2Pump : BaseCarPart
{
	[Export] private Timer _timer;

	protected override void StartActivate()
	{
		base.StartActivate();
		_timer.Start();
	}

	protected override void StopActivate()
	{
		base.StopActivate();
		_timer.Stop();
	}

	private void _on_timer_timeout()
	{
		Car.UpdateNo2(5f, false);
	}
}
