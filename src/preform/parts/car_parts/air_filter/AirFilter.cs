/*
 * Raises the car's MaxSpeed by 30 at start, then takes 5 off on each of four timer ticks. It ends
 * 10 above where it began (30 − 4×5).
 */
using Godot;

namespace play_car.preform.parts.car_parts.air_filter;
public partial class AirFilter : BaseCarPart
{
	[Export] private Timer _timer;
	private int _count = 0;

	protected override void StartActivate()
	{
		base.StartActivate();
		_count = 0;
		Car.MaxSpeed += 30f;
		_timer.Start();
	}

	protected override void StopActivate()
	{
		base.StopActivate();
		_timer.Stop();
	}


	private void _on_timer_timeout()
	{
		Car.MaxSpeed -= 5;
		_count++;
		if (_count >= 4)
		{
			_timer.Stop();
		}
	}
}
