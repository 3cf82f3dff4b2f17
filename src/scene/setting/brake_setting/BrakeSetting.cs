using Godot;

namespace play_car.scene.setting.brake_setting;
public partial class BrakeSetting : ColorRect
{
    [Export]
    private Label _labelX;
    [Export]
    private Label _labelY;
    // Called when the node enters the scene tree for the first time.
    public override void _Ready()
    {
        base._Ready();
    }

    // Called every frame. 'delta' is the elapsed time since the previous frame.
    public override void _Process(double delta)
    {
        base._Process(delta);
        // Input.GetGravity only reports values on devices with an accelerometer; elsewhere both
        // labels show zero.
        var grav = Input.GetGravity();
        // Three decimals keep the label width steady as readings change every frame.
        _labelX.Text = grav.X.ToString("0.000");
        _labelY.Text = grav.Y.ToString("0.000");
    }

    private void _on_close_button_pressed()
    {
        QueueFree();
    }
}
