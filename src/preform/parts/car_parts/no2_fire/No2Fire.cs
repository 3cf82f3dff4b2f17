/*
 * At start, calls the car's UpdateNo2 with its No2Capacity and true.
 */
using Godot;

namespace play_car.preform.parts.car_parts.no2_fire;
public partial class No2Fire : BaseCarPart
{

	protected override void StartActivate()
	{
		base.StartActivate();
		Car.UpdateNo2(Car.No2Capacity, true);
	}
}
