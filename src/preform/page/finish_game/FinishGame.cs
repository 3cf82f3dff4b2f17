/*
 * Shows the end-of-race results page: it fades in, then either rebuilds a stored replay result or
 * scores a new race for record, stars, ranking and collisions. Live scoring buffers reward items
 * in a list, adds their sum to the player's coins, and only then puts them on screen, saving a
 * copy into the InputHistory so a replay can show the same page. Replay results are only shown,
 * never paid out again. The buttons hand control back to GameData or the scene manager.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using play_car.preform.page.finish_game.grade_item;
using play_car.global_node;
using play_car.preform.page.finish_game.reward_item;
using play_car.preform.page.finish_game.reward_star;
using play_car.preform.page.finish_game.video_reward;
using play_car.vo.ghost;
using play_car.vo.user_data;
using play_car.util;

namespace play_car.preform.page.finish_game;

public partial class FinishGame : CanvasLayer
{
	[Export] private TextureRect _bgPanel;
	[Export] private RichTextLabel _title;
	[Export] private VBoxContainer _gradeList;
	[Export] private GpuParticles2D _fireworks;
	[Export] private VBoxContainer _rewardList;
	[Export] private RewardStar _rewardStar;
	[Export] private AudioStreamPlayer2D _crowdSound;
	[Export] private VideoButton _videoButton;
	[Export] private Label _taskTimeLabel;
	[Export] private Label _punishTimeLabel;
	[Export] private Label _nextLevelLabel;
	[Export] private HBoxContainer _nextLevelHBox;
	[Export] private Button _replayButton;

	/// <summary>
	/// Reward items are built here but held in _rewardItems; _totalReward is what adds them to the
	/// tree.
	/// </summary>
	private PackedScene _rewardScene = GD.Load<PackedScene>("res://preform/page/finish_game/reward_item/RewardItem.tscn");
	private MapData _mapData;
	private List<RewardHistory> _rewardHistories = new();
	private List<RewardItem> _rewardItems = new();
	private GameData _gameData;
	public int StarLevel { get; private set; }

	private PackedScene _scene = GD.Load<PackedScene>("res://preform/page/finish_game/grade_item/GradeItem.tscn");

	public override void _Ready()
	{
		base._Ready();
		// Starts transparent, then the tween waits one second and fades it in over half a second.
		_bgPanel.Modulate = new Color(1, 1, 1, 0);
		var tween = GetTree().CreateTween();
		tween.TweenInterval(1);
		tween.TweenProperty(_bgPanel, "modulate", new Color(1, 1, 1, 1), 0.5f)
			.From(new Color(1, 1, 1, 0));
		_videoButton.Hide();

		_gameData = GlobalManager.GameDataNode;
		
		// Clears any GradeItem and RewardItem children already in the lists before rows are added;
		// QueueFree removes them at the end of the frame.
		foreach (var c in _gradeList.GetChildren(false))
		{
			if (c is GradeItem)
			{
				c.QueueFree();
			}
		}
		
		foreach (var c in _rewardList.GetChildren(false))
		{
			if (c is RewardItem )
			{
				c.QueueFree();
			}
		}

		// The reward signal is connected only when the TapTapGlobal node exists, so without it the
		// video button stays hidden.
		var tapTapGlobal = GetNodeOrNull<TapTapGlobal>("/root/TapTapGlobal");
		if (tapTapGlobal != null)
		{
			tapTapGlobal.Connect(TapTapGlobal.SignalName.RewardResult, new Callable(this, "RewardResult"));
		}
	}

	/// <summary>
	/// Shows the video button only when the ad reports success with the Load status.
	/// </summary>
	private void RewardResult(int code, bool success)
	{
		if (success && code == (int)RewardStatus.Load)
		{
			_videoButton.Show();
		}
	}

	private void CreateRewardItem(string name, int reward, int count = -1)
	{
		var item = _rewardScene.Instantiate<RewardItem>();
		item.InitData(name, reward, count);
		_rewardItems.Add(item);
	}

	/// <summary>
	/// With replay set, the page is rebuilt from inputHistory alone: no coins, no ad and no new
	/// ranking fetch.
	/// </summary>
	public void RaceResults(MapData mapData, float task, int collCount, List<GhostData> ghostData, bool replay,
		InputHistory inputHistory)
	{
		if (replay)
		{
			_title.Text = inputHistory.ResultText;
			_taskTimeLabel.Text = StringUtil.TaskTimeToString(inputHistory.Timestamp);
			_punishTimeLabel.Text = inputHistory.CollCount.ToString();
			foreach (var g in inputHistory.Grades)
			{
				var node = _scene.Instantiate<GradeItem>();
				_gradeList.AddChild(node);
				node.InitData(
					g.Rank,
					g.UserName,
					g.CostTime,
					g.Self);
			}

			foreach (var r in inputHistory.RewardItems)
			{
				var item = _rewardScene.Instantiate<RewardItem>();
				item.InitData(r.Name, r.Reward, r.Count);
				_rewardList.AddChild(item);
			}
			_rewardStar.InitStar(inputHistory.StarLevel);
			// A stored NextLevelTime of zero means there is no faster star level left to show.
			if (inputHistory.NextLevelTime != 0)
			{
				_nextLevelLabel.Text = StringUtil.TaskTimeToString(inputHistory.NextLevelTime);
			}
			else
			{
				_nextLevelHBox.Hide();
			}
			return;
		}

		_mapData = mapData;

		var bastTime = GlobalManager.ResourceNode.GetUserData().GetMapBastTime(_mapData.MapCode, _mapData.Laps);

		// A task time of zero means time ran out, so no rewards, ranking or history are produced.
		if (task == 0)
		{
			_replayButton.Hide();
			_title.Text = "[wave]时间耗尽";
			return;
		}

		// While daily reward uses remain, a reward ad is requested instead of adding the fixed
		// chest item worth 3.
		if (GlobalManager.ResourceNode.GetUserData().GetDayRewardCount() > 0)
		{
			GamePlatformHandler.LoadRewardAd();
		}
		else
		{
			CreateRewardItem("宝箱开启", 3);
		}
		
		_taskTimeLabel.Text = StringUtil.TaskTimeToString(task);
		_punishTimeLabel.Text = collCount.ToString();

		// Each collision adds one unit to the time used for the record, stars and ranking, but the
		// labels above show the raw values.
		task += collCount;

		// A stored best of zero counts as no record yet; a time equal to the best keeps the
		// default title.
		if (task < bastTime || bastTime == 0)
		{
			_crowdSound.Play();
			_title.Text = "[wave]!!新记录!!";
			CreateRewardItem("破记录", 5);
		}
		else if (task > bastTime)
		{
			_title.Text = "[wave]完成比赛";
		}

		// Every reward item must be created before _totalReward runs, because items added later
		// are neither summed nor shown.
		CalculateReward(task, inputHistory);

		var grades = CalculateRanking(task, ghostData);

		inputHistory.Grades = grades;
		inputHistory.ResultText = _title.Text;
		inputHistory.CollCount = collCount;
		CreateRewardItem("碰撞次数", collCount == 0 ? _mapData.NoCollReward : 0, collCount);

		_totalReward(inputHistory);
	}

	private void _totalReward(InputHistory inputHistory)
	{
		// The sum is taken before the total item is added, so the total does not count itself.
		var reward = 0;
		foreach (var r in _rewardItems)
		{
			reward += r.GetReward();
		}

		CreateRewardItem("总计", reward);

		GlobalManager.ResourceNode.UpdateCoin(reward);
		
		foreach (var r in _rewardItems)
		{
			_rewardList.AddChild(r);
			_rewardHistories.Add(new RewardHistory
			{
				Name = r.GetRewardName(),
				Count = r.GetCount(),
				Reward = r.GetReward()
			});
		}

		inputHistory.RewardItems = _rewardHistories;
	}

	/// <summary>
	/// Rewards map threshold times to coin amounts; each threshold below the time costs one star.
	/// With keys 60, 75, 90 and a time of 70, key 60 drops starNum to 2 and sets last to 60, then
	/// 75 stops the loop and its amount is paid.
	/// </summary>
	private void CalculateReward(float task, InputHistory inputHistory)
	{
		var rewards = _mapData.Rewards;

		if (rewards == null || rewards.Count == 0)
		{
			return;
		}

		float rewardKey = 0;
		float last = 0;
		var starNum = rewards.Count;
		foreach (var kv in rewards.OrderBy(kv => kv.Key))
		{
			if (kv.Key >= task)
			{
				rewardKey = kv.Key;
				break;
			}

			last = kv.Key;
			starNum--;
		}

		StarLevel = starNum;
		// last stays zero when the first threshold already covers the time, meaning full stars and
		// no next level to show.
		if (last != 0)
		{
			_nextLevelLabel.Text = StringUtil.TaskTimeToString(last);
		}
		else
		{
			_nextLevelHBox.Hide();
		}
		
		inputHistory.NextLevelTime = last;
		inputHistory.StarLevel = starNum;

		if (starNum == 0)
		{
			return;
		}

		if (starNum == 3)
		{
			_fireworks.Emitting = true;
		}

		// When every threshold is below the time, rewardKey stays at zero and starNum has already
		// returned zero, so this lookup only runs with a real key.
		rewards.TryGetValue(rewardKey, out var reward);
		CreateRewardItem($"{starNum} 星", reward);
		_rewardStar.InitStar(starNum);
	}

	/// <summary>
	/// The player's own entry is added to the given list, the list is sorted fastest first, and
	/// ranks follow that order from 1.
	/// </summary>
	private List<UserGrade> CalculateRanking(float task, List<GhostData> ghostData)
	{
		ghostData ??= new List<GhostData>();
		var rankId = _mapData.RankId;
		var data = GlobalManager.ResourceNode.GetUserData();
		ghostData.Add(new GhostData
		{
			UserName = data.UserName,
			UserId = data.UserId,
			Date = task
		});
		ghostData = ghostData.OrderBy((g => g.Date)).ToList();
		

		var grades = new List<UserGrade>();
		var selfRank = 0;
		for (var i = 0; i < ghostData.Count; i++)
		{
			var g = ghostData[i];
			var node = _scene.Instantiate<GradeItem>();
			_gradeList.AddChild(node);
			var isSelf = false;
			// Only the player's non-ghost entry is marked as self; ghost entries are renamed
			// before display and saving.
			if (g.UserId == data.UserId && !g.Ghost)
			{
				selfRank = i + 1;
				node.InitData(i + 1, g.UserName, g.Date, true);
				isSelf = true;
			}
			else
			{
				if (g.Ghost)
				{
					g.UserName = "幽灵";
				}

				node.InitData(i + 1, g.UserName, g.Date, false);
			}

			grades.Add(new UserGrade
			{
				Rank = i + 1,
				Self = isSelf,
				UserName = g.UserName,
				CostTime = g.Date
			});
		}

		// A selfRank of 1 with more than one racer means first place, and a selfRank equal to the
		// count means last place, which skips the nearby rank fetch.
		if (ghostData.Count > 1 && selfRank < ghostData.Count)
		{
			if (selfRank == 1)
			{
				_crowdSound.Play();
			}

			GamePlatformHandler.GetNearbyRank(rankId, true);
		}

		// The rank reward is 3 coins per racer behind the player: with 4 racers and rank 2 it pays
		// 3 × 2 = 6.
		if (ghostData.Count >= 3)
		{
			CreateRewardItem("排名", 3 * (ghostData.Count - selfRank), selfRank);
		}

		return grades;
	}

	private string TimeFormat(float elapsedTime)
	{
		if (elapsedTime == 0)
		{
			return "---无记录---";
		}

		// For 125.25 this gives 02:05:250; zero returns the no-record text.
		var minutes = (int)(elapsedTime / 60);
		var seconds = (int)(elapsedTime % 60);
		var milliseconds = (int)((elapsedTime - (int)elapsedTime) * 1000);
		return minutes.ToString("00") + ":" + seconds.ToString("00") + ":" + milliseconds.ToString("000");
	}

	private void _on_go_home_pressed()
	{
		SceneManager.GoHome();
	}

	private void _on_try_agan_pressed()
	{
		// The false and true passed here are the only difference from the replay handler below;
		// the page then frees itself.
		_gameData.StateCarHandler(GameState.Ready, false);
		QueueFree();
	}

	private void _on_replay_pressed()
	{
		_gameData.StateCarHandler(GameState.Ready, true);
		QueueFree();
	}
	
	private void _on_rank_page_pressed()
	{
		// OpenRank's result picks the click or error sound.
		if (GamePlatformHandler.OpenRank(_mapData.RankId))
		{
			GlobalManager.AudioNode.ButtonClickSound.Play();
		}
		else
		{
			GlobalManager.AudioNode.ErrorClickSound.Play();
		}
	}
}
