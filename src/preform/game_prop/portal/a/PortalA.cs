/*
 * Teleports a car that enters this portal's area to a linked sprite's position: the car's stack
 * shrinks to zero, the car moves, then the stack grows back, with a sound at each end.
 */
using Godot;
using play_car.preform.car;

namespace play_car.preform.game_prop.portal.a;

public partial class PortalA : Node2D
{
	[Export] private AnimatedSprite2D _portalB;
	[Export] private AudioStreamPlayer2D _inSound;
	[Export] private AudioStreamPlayer2D _outSound;


	private void _on_area_2d_body_entered(Node2D body)
	{
		if (_portalB == null) return;
		if (body is BaseCars car)
		{
			_inSound.Play();
			Tween tween = GetTree().CreateTween().SetEase(Tween.EaseType.InOut)
				.SetTrans(Tween.TransitionType.Back);
			tween.TweenProperty(car.Stack, "scale", new Vector2(0f, 0f), 0.2f).From(new Vector2(1f, 1f));
			// Runs after the shrink and before the regrow, so the car moves while invisible.
			tween.TweenCallback(Callable.From(() =>
			{
				car.GlobalPosition = _portalB.GlobalPosition;
				_outSound.Play();
			}));
			tween.TweenProperty(car.Stack, "scale", new Vector2(1f, 1f), 0.3f).From(new Vector2(0f, 0f));
		}
	}
}
