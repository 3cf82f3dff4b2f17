/*
 * Maps the device's gravity reading along Y onto a 0–100 brake bar each frame, clamping readings
 * outside −5 to −3; GetValue returns that bar value.
 */
using Godot;

namespace play_car.preform.ui.brake_tool;

public partial class BrakeTool : Control
{
    [Export] private TextureProgressBar _brakeBar;
    private float _min = -5;
    private float _max = -3;

    public override void _Process(double delta)
    {
        base._Process(delta);
        float v = Input.GetGravity().Y;
        if (v > _max)
        {
            _brakeBar.Value = 100;
        }
        else if (v < _min)
        {
            _brakeBar.Value = 0;
        }
        else
        {
            // For example, v = −4 gives (1 / 2) × 100 = 50.
            _brakeBar.Value = (v - _min) / (_max - _min) * 100;
        }
    }

    public float GetValue()
    {
        return (float)_brakeBar.Value;
    }
}
