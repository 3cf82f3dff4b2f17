using Godot;
using play_car.preform.game_prop;

namespace play_car.preform.game_prop.tire;

public partial class Tire : BaseHitProp 
{
	
}
