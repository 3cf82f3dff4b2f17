/*
 * Trigger area that starts hidden and not monitoring; after ShowConner, a car entering plays a
 * sound, hides the area again and emits CarEntered.
 */
using Godot;

namespace play_car.preform.map.conner_light;

public partial class ConnerLight : Area2D
{
    [Export] AudioStreamPlayer2D _enter;
    [Signal] public delegate void CarEnteredEventHandler();
    public override void _Ready()
    {
        base._Ready();
        HideConner();
    }
    private void _on_body_entered(Node2D body)
    {
        if (body is preform.car.BaseCars)
        {
            _enter.Play();
            HideConner();
            EmitSignal(SignalName.CarEntered);
        }
    }

    public void HideConner()
    {
        Hide();
        // Deferred because Godot rejects changing Monitoring directly inside a physics callback
        // such as body_entered.
        SetDeferred(Area2D.PropertyName.Monitoring, false);
    }

    public void ShowConner()
    {
        Show();
        SetDeferred(Area2D.PropertyName.Monitoring, true);
    }
}
