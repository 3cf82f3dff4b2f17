/*
 * Base for car parts that react to the StartCar signal. InitCar stores the car and subscribes to
 * the signal. After that, each Ready, Start or Over state that is not a replay calls the matching
 * virtual hook.
 */
using Godot;
using play_car.global_node;
using play_car.preform.car;

namespace play_car.preform.parts.car_parts;
public partial class BaseCarPart : Node
{
	protected BaseCars Car;
	public void InitCar(BaseCars car)
	{
		Car = car;
		GlobalManager.GameDataNode.Connect(GameData.SignalName.StartCar, new Callable(this, MethodName.ConnectGameState));

	}

	private void ConnectGameState(long gameState, bool replay)
	{
		if (replay)
			return;

		GameState state = (GameState)gameState;
		if (state == GameState.Ready)
		{
			InitActivate();
		}
		else if (state == GameState.Start)
		{
			StartActivate();
		}
		else if (state == GameState.Over)
		{
			StopActivate();
		}
	}

	protected virtual void InitActivate() { }

	protected virtual void StartActivate() { }

	protected virtual void StopActivate() { }


}
