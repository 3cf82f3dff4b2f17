/*
 * Static prop that plays its hit sound whenever a car body enters its area.
 */
using Godot;

namespace play_car.preform.game_prop;

public partial class BaseHitProp : StaticBody2D
{
    [Export] private AudioStreamPlayer2D _hitSound;
    private Tween _lightTween;

    private void _on_area_2d_body_entered(Node2D body)
    {
        if (body is preform.car.BaseCars)
        {
            // The sound is optional, so an unassigned player is skipped.
            _hitSound?.Play();
        }
    }
    
}
