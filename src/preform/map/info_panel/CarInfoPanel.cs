/*
 * Race HUD layer that each frame shows the car's No2 amount and fill bar, keeps the lap label as
 * count over the map's lap total, hosts the race timer and opens a pause page. The owner calls
 * InitMaxTime before the panel enters the tree, since _Ready hands _maxTime to the timer, and
 * calls InitCar before the first frame or ClearData. A StartCar signal switches replay mode, in
 * which the left and right indicators mirror recorded frames instead of staying hidden.
 */
using Godot;
using play_car.preform.map.map_1;
using play_car.global_node;
using play_car.preform.car;
using play_car.preform.page.pause_page;
using play_car.preform.map.info_panel.race_timer;
using play_car.vo.user_data;
using ColorRect = Godot.ColorRect;
using play_car.vo.ghost;

namespace play_car.preform.map.info_panel;

public partial class CarInfoPanel : CanvasLayer
{
	[Export] Label _no2;
	[Export] public RaceTimer GameTimer;
	[Export] Label _roundCount;
	[Export] TextureProgressBar _no2Bar;
	[Export] Label _left;
	[Export] Label _right;
	PackedScene _pauseScene = GD.Load<PackedScene>("res://preform/page/pause_page/PausePage.tscn");
	BaseCars _car;
	BaseMap _map;
	float _maxTime;
	bool _replay;

	public override void _Ready()
	{
		base._Ready();
		GameTimer.Init(_maxTime);
		GlobalManager.GameDataNode.Connect(GameData.SignalName.StartCar, new Callable(this, MethodName.GameStateCallBack));
	}


	private void GameStateCallBack(long state, bool replay)
	{
		GameState myState = (GameState)state;

		if (myState == GameState.Start)
		{
			_replay = replay;
			if (replay)
			{
				// Replay leaves the indicators visible so _Process can set them from recorded
				// frames.
				return;
			}
			_left.Hide();
			_right.Hide();
		}
		else if (myState == GameState.Over)
		{
			_replay = false;
			_left.Hide();
			_right.Hide();
		}
	}

	public void InitMaxTime(float maxTime)
	{
		_maxTime = maxTime;
	}

	public void InitCar(BaseMap map, BaseCars car)
	{
		_map = map;
		_car = car;
	}

	public void ClearData()
	{
		_roundCount.Text = "圈数:" + 0.ToString() + "/" + _map.MaxRoundCount.ToString();
		GameTimer.ResetTimer();
	}

	public override void _Process(double delta)
	{
		base._Process(delta);
		_no2.Text = _car.No2.ToString("0");
		// Percentage fill, e.g. 30 of 60 gives 50.
		_no2Bar.Value = _car.No2 / _car.No2Capacity * 100;
		if (_replay)
		{
			ReplayFrame frame = _car.CarUtil.GetFrameHistory();
			_left.Visible = frame.Left;
			_right.Visible = frame.Right;
		}
	}

	public void UpdateRoundCount(int roundCount)
	{
		_roundCount.Text = "圈数:" + roundCount.ToString() + "/" + _map.MaxRoundCount.ToString();
	}

	private void _on_pause_pressed()
	{
		if (GlobalManager.GameDataNode.State != GameState.Over)
		{
			PausePage page = _pauseScene.Instantiate<PausePage>();
			AddChild(page);
		}
	}
}
