/*
 * Each frame, this rotates a pointer and updates a label to show the player car's speed.
 */
using Godot;

namespace play_car.preform.map.info_panel.speed_bar;

public partial class SpeedBar : TextureRect
{
    [Export] private Label _speedLabel;
    [Export] private TextureRect _pointer;

    public override void _Process(double delta)
    {
        base._Process(delta);
        var car = global_node.GlobalManager.GameDataNode.PlayerCar;
        if (car == null) return;
        float velocity = car.Velocity.Length();
        var speedRatio = velocity / (car.MaxSpeed * car.No2Strength);
        // Full scale is max speed times boost strength. At speed 75 with a max of 100 and strength
        // 1.5, the ratio is 0.5 and the angle is 155.
        float angle = 40f + 230f * speedRatio;
        _pointer.RotationDegrees = angle;
        _speedLabel.Text = velocity.ToString(".");
    }
}
