/*
 * Drives a car's exhaust effects. _Ready caches the gas material and sets the fire shader's color.
 * GasEmit starts the gas particles and can also show the fire. RecoverSmoke turns both off.
 */
using Godot;

namespace play_car.preform.car.smoke;

public partial class CarSmoke : Node2D
{
    [Export]
    private GpuParticles2D _smoke;

    [Export]
    private GpuParticles2D _gas;

    [Export]
    private Panel _fire;

    [Export]
    private Color _fireColor = new Color(1, 0.7f, 0, 1);

    private ParticleProcessMaterial _gasMaterial;
    private ShaderMaterial _fireShader;

    public override void _Ready()
    {
        base._Ready();
        _gasMaterial = _gas.ProcessMaterial as ParticleProcessMaterial;

        _fireShader = _fire.GetMaterial() as ShaderMaterial;
        // The ?. skips setting the color when the fire panel has no ShaderMaterial.
        _fireShader?.SetShaderParameter("fire_color", _fireColor);
    }

    public void GasEmit(bool fire = false)
    {
        _gas.Emitting = true;
        if (fire)
        {
            _fire.Show();
        }
    }

    public void RecoverSmoke()
    {
        _gas.Emitting = false;
        _fire.Hide();
    }
}
