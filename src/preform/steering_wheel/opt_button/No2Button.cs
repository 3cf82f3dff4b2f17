/*
 * Touch button that fades its background from the exported colour to transparent white on ready.
 * On each touch it swaps the up and down images and emits ButtonPressed with the touch state, and
 * it also vibrates on press.
 */
using Godot;
using play_car.util;

namespace play_car.preform.steering_wheel.opt_button;

public partial class No2Button : ColorRect
{
	[Export] private TextureRect _up;

	[Export] private TextureRect _down;

	[Export] private Color _color;
	

	public override void _Ready()
	{
		base._Ready();
		Color = _color;
		// The 0.5 second sine fade runs three times, and each pass starts again from _color.
		GetTree()
			.CreateTween()
			.SetEase(Tween.EaseType.InOut)
			.SetTrans(Tween.TransitionType.Sine)
			.SetLoops(3)
			.TweenProperty(this, "color", new Color(1f, 1f, 1f, 0f), 0.5)
			.From(_color);
	}


    [Signal]
    private delegate void ButtonPressedEventHandler(bool pressed);

    private void _on_gui_input(InputEvent @event)
    {
        // Only screen touch events are handled, so mouse clicks and other input do nothing.
        if (@event is InputEventScreenTouch touch)
        {
            if (touch.Pressed)
            {
                _up.Hide();
                _down.Show();
                EmitSignal(SignalName.ButtonPressed, true);
                VibrateUtil.OptVibrate(30, 0.2f);
            }
            else
            {
                _up.Show();
                _down.Hide();
                EmitSignal(SignalName.ButtonPressed, false);
            }
        }
    }
}
