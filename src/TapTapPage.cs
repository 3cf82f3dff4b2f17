/*
 * Forwards button presses to the TapTapGodot node at /root/TapTap for login, account info,
 * leaderboards, cloud saves and rewarded ads. Two handlers instead download a file through
 * FileUtil or return home. _Ready must run first, since it resolves _taptap and subscribes to
 * RewardResult. Ads go InitAd, then LoadRewardAd, then PlayRewardAd: a successful Load result
 * shows _playAdButton, and a successful Earned result hides it and shows a tip.
 */
using Godot;
using play_car.global_node;
using play_car.util;

public partial class TapTapPage : Control
{
	private TapTapGodot _taptap;
	private string _rankId = "4t1c1a6adsaysd01jx";
	[Export]
	private Button _playAdButton;
	public override void _Ready()
	{
		base._Ready();
		_taptap = GetNode<TapTapGodot>("/root/TapTap");

		// The signal carries the status as a plain int, so it is compared against RewardStatus
		// values cast to int; results with success false change nothing.
		_taptap.Connect(TapTapGodot.SignalName.RewardResult,Callable.From((int code, bool success) =>
		{
			if(code == (int)RewardStatus.Load && success)
			{
				_playAdButton.Visible = true;
			}
			if(code == (int)RewardStatus.Earned && success)
			{
				_playAdButton.Visible = false;
				GlobalManager.MsgTips("获得奖励成功 金币+23 钻石+1");
			}
		}));
	}
	private void _on_login_pressed()
	{
		_taptap.TapTapLogin();
	}

	private void _on_logout_pressed()
	{
		_taptap.TapTapLogout();
	}

	private void _on_get_account_pressed()
	{
		_taptap.TapTapGetAccountInfo();
	}

	private void _on_rank_add_pressed()
	{
		_taptap.UpdateLeaderboardScore(_rankId,35000f);
	}

	private void _on_rank_list_pressed()
	{
		_taptap.GetLeaderboardScore(_rankId);
	}

	private void _on_rank_page_pressed()
	{
		_taptap.OpenLeaderboardPage(_rankId);
	}

	private void _on_rank_ner_pressed()
	{
		_taptap.GetNearbyScore(_rankId,3);
	}

	private void _on_create_cloud_save_pressed()
	{
		var path = ProjectSettings.GlobalizePath("user://user_data.tres");

		GD.Print("存档路径：", path);
		_taptap.CreateCloudSave(path,"user_data","玩家存档");
	}

	private void _on_cloud_list_pressed()
	{
		_taptap.GetCloudList();
	}

	private void _on_down_cloud_pressed()
	{
		_taptap.DownloadCloudSave("15dc627aabba16abaf71dcfdab2b5b19","15dc627aabba16abaf71dcfdab2b5b19");
	}


	private void _on_update_cloud_pressed()
	{
		var path = ProjectSettings.GlobalizePath("user://user_data.tres");
		_taptap.UpdateCloudSave("15dc627aabba16abaf71dcfdab2b5b19",path,"user_data");
	}


	private void _on_del_cloud_pressed()
	{
		_taptap.DeleteCloudSave("f5de86077f78401db55476d7e16fef76");
	}

	private void _on_download_file_pressed()
	{
		FileUtil.DownloadFile("ditu1","UeAgSldQRy8SPC8Ye2axpg==");
	}

	private void _on_close_pressed()
	{
		SceneManager.GoHome();
	}

	private void _on_ad_init_pressed()
	{
		GD.Print("taptap 点击初始化按钮");
		_taptap.InitAd();
	}

	private void _on_ad_pressed()
	{
		// GD.RandRange picks a random integer from 20 to 100, both ends included.
		_taptap.LoadRewardAd(GD.RandRange(20,100));
	}

	private void _on_play_ad_pressed()
	{
		_taptap.PlayRewardAd();
	}
}
