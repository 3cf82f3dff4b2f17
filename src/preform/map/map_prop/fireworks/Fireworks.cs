/*
 * Starts the particle emission and its sound together when Shot is called.
 */
using Godot;

namespace play_car.preform.map.map_prop.fireworks;

public partial class Fireworks : GpuParticles2D
{
	[Export]
	private AudioStreamPlayer2D _sound;
	public void Shot()
	{
		Emitting = true;
		_sound.Play();
	}
}
