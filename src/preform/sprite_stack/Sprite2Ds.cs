/*
 * Sprite2D that loops through its horizontal sheet frames, stepping one frame every FrameTime
 * seconds.
 */
using Godot;

namespace play_car.preform.sprite_stack;

public partial class Sprite2Ds : Sprite2D
{
	public float FrameTime = 0.2f;

	private double _timer = 0;
	private int _totalFrames = 0;

	public override void _Ready()
	{
		base._Ready();
		_totalFrames = Hframes;
	}

	public override void _Process(double delta)
	{
		base._Process(delta);

		// Sheets with zero or one column never animate.
		if (_totalFrames <= 1)
			return;

		_timer += delta;
		if (_timer >= FrameTime)
		{
			_timer = 0;
			// With 4 columns, frame 3 wraps to 0.
			Frame = (Frame + 1) % _totalFrames;
		}
	}
}
