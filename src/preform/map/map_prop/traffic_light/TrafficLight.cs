/*
 * Runs the start countdown. A Ready state from the game data signal shows the light and starts the
 * timer. Each tick plays a beep and fades the sprite in, and the zero tick switches the frame and
 * sends Start.
 */
using Godot;
using play_car.global_node;

namespace play_car.preform.map.map_prop.traffic_light;

public partial class TrafficLight : Node2D
{
	[Export]
	private Sprite2D _sprite;
	[Export]
	private Timer _timer;
	[Export]
	private AudioStreamPlayer2D _lightSound;
	[Export]
	private AudioStreamPlayer2D _readyGoSound;
	[Export]
	private AudioStreamPlayer2D _lightEndSound;
	private GameData _gameData;
	private int _countdown = 3;
	private bool _replay;
	private Tween _tween;

    public override void _Ready()
    {
        base._Ready();
		_gameData = GlobalManager.GameDataNode;
		// The signal carries the state as a long plus the replay flag, which is stored and later
		// passed back with Start.
		_gameData.Connect(GameData.SignalName.StartCar, Callable.From<long, bool>(ConnectGameState));
    }
    /// <summary>
    /// 游戏运行状态
    /// </summary>
    /// <param name="state"></param>
	private void ConnectGameState(long state, bool replay)
	{
		_replay = replay;
		switch ((GameState)state)
		{
            case GameState.Ready:
                StartLight();
                break;
            case GameState.Over:
                _replay = false;
                break;
		}
	}
    /// <summary>
    /// 计时器计时器
    /// </summary>
    private void _on_timer_timeout()
	{
		// With the countdown reset to 3, ticks see 3, 2 and 1 (beep), then 0 (go and Start), then
		// -1, which stops the timer and hides the light.
		if (_countdown < 0)
		{
			_timer.Stop();
			Hide();
			return;
		}
		else if (_countdown == 0)
		{
			_lightEndSound.Play();
			_readyGoSound.Play();
			_sprite.Frame = 2;
			GlobalManager.GameDataNode.StateCarHandler(GameState.Start, _replay);

		}
		else
			_lightSound.Play();

		// Killing the previous tween keeps two fade-ins from fighting over modulate.
		_tween?.Kill();
		_tween = GetTree().CreateTween();
		_tween.SetEase(Tween.EaseType.InOut);
		_tween.SetTrans(Tween.TransitionType.Sine);
		_tween.TweenProperty(_sprite, "modulate", new Color(1, 1, 1, 1), 0.2F).From(new Color(1, 1, 1, 0));
		_countdown--;
	}
	/// <summary>
	/// 音频播放结束
	/// </summary>
    private void _on_ready_go_finished()
    {
		Hide();
    }
    /// <summary>
    /// 开启红绿灯倒计时
    /// </summary>
    private void StartLight()
	{
		Show();
		_countdown = 3;
		_lightSound.Play();
		_timer.Start();
		_sprite.Frame = 1;
	}
}
