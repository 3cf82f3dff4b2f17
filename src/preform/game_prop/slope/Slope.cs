/*
 * Makes a car entering this area jump by an exported height, 20 by default.
 */
using Godot;

namespace play_car.preform.game_prop.slope;

public partial class Slope : Area2D
{
    private void _on_body_entered(Node body)
    {
        if (body is car.BaseCars cars)
        {
            cars.Jump(_height);
        }
    }

    [Export] private float _height = 20f;
}
