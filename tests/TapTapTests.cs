/*
 * Drives the game's TapTap integration with the game booted as an Android phone. Every SDK call
 * the game makes is recorded in game.TapTap.Calls, and the tests answer by emitting the SDK's
 * result signals themselves: login, cloud save, rank, compliance and reward. Helpers read the
 * recorded calls by method name, build account JSON and cloud-save texts, and emit those signals.
 * The tests then check the follow-up calls, saved files, tips and scene changes. The cases cover
 * login and cloud-save syncing, ghost uploads to a local GhostServer, ghost downloads for nearby
 * ranks, achievements, the compliance gate, reward ads and the TapTap page's buttons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using GhostServerStandIn;
using Godot;
using play_car.global_node;
using play_car.preform.car;
using play_car.preform.map.map_0;
using play_car.preform.page.finish_game;
using play_car.preform.page.finish_game.video_reward;
using play_car.scene.car_list;
using play_car.scene.login;
using play_car.scene.map_list;
using play_car.scene.setting.cloud_save_list;
using play_car.scene.setting.cloud_save_list.cloud_save_item;
using play_car.util;
using play_car.vo;
using play_car.vo.ghost;
using play_car.vo.rank_data;
using play_car.vo.user_data;
using Xunit;

namespace play_car.tests;

/// <summary>
/// Jobs 16 to 19: the TapTap platform. The game boots as the phone; the SDK stand-in refuses every
/// call, and the test plays the SDK by emitting its success results on /root/TapTap.
/// </summary>
public class TapTapTests
{
    /// <summary>
    /// This is the tip shown for each menu button pressed before compliance is passed. The
    /// compliance test expects it once per press, four times in all.
    /// </summary>
    private const string Warn = "无法进入游戏 请先通过防沉迷认证";

    private static object[][] Calls(Game game, string method)
    {
        // The lock is held while filtering, so the result is a snapshot array of each matching
        // call's arguments, in call order, that later calls cannot change.
        lock (game.TapTap.Calls)
        {
            return game.TapTap.Calls.Where(c => c.Method == method).Select(c => c.Args).ToArray();
        }
    }

    /// <summary>
    /// Formats a call as "Method(a, b)" so that expected and recorded calls compare as plain
    /// strings, with numbers and strings formatted the same way on both sides.
    /// </summary>
    private static string Text(string method, object[] args) => $"{method}({string.Join(", ", args)})";

    /// <summary>
    /// The name is "N" plus the openId, so "p1" gives "Np1". The login tests later expect this
    /// value as the stored UserName.
    /// </summary>
    private static string Account(string openId, string kid = "") =>
        JsonSerializer.Serialize(new TapTapUserInfo { name = "N" + openId, openId = openId, kid = kid, macKey = "m" });

    /// <summary>
    /// Emits a LoginResult with code 1, success true, the account JSON and an empty tag. This is
    /// the reply to a plain login.
    /// </summary>
    private static void Login(Game game, string openId) =>
        game.TapTap.EmitSignal(TapTapGodot.SignalName.LoginResult, 1, true, Account(openId), "");

    /// <summary>
    /// The code picks the cloud step being answered. In these tests 1 answers a create and carries
    /// the new id, 2 carries the save list as JSON, 3 carries a downloaded save's text, and 6 with
    /// success false reports a failure.
    /// </summary>
    private static void Cloud(Game game, int code, string data, string id = "", bool success = true) =>
        game.TapTap.EmitSignal(TapTapGodot.SignalName.CloudSaveResult, code, success, data, id);

    /// <summary>A save file as the cloud keeps it: the user data file's text.</summary>
    private static string SaveText(Game game, UserData data)
    {
        // Saves through ResourceSaver and reads back the raw file text. That text is what a
        // download result delivers to the game to parse.
        Assert.Equal(Error.Ok, ResourceSaver.Save(data, "user://cloud.tres"));
        return File.ReadAllText(Path.Combine(game.UserDir, "cloud.tres"));
    }

    [Fact]
    public void LoginPageShowsUntilSignedInAndTheLoginStoresThePlayer()
    {
        using var game = new Game(os: "Android");
        var page = GD.Load<PackedScene>("res://scene/login/LoginPage.tscn").Instantiate<LoginPage>();
        game.Scene.AddChild(page);
        // Adding the page asks once for account info. With no answer, the page stays hidden until
        // a frame passes and only then shows.
        Assert.Single(Calls(game, "TapTapGetAccountInfo"));
        Assert.False(page.Visible);
        game.Frames();
        Assert.True(page.Visible);

        Game.Press(page, "_on_login_pressed");
        game.Frames();
        // Pressing login only calls TapTapLogin. The page stays up and no cloud list is requested
        // until a LoginResult arrives.
        Assert.Single(Calls(game, "TapTapLogin"));
        Assert.True(page.Visible);
        Assert.Empty(Calls(game, "GetCloudList"));

        Login(game, "p1");
        Assert.False(page.Visible);
        Assert.Single(Calls(game, "GetCloudList"));
        // The file is loaded with CacheMode.Ignore, so the check sees what was written to disk
        // rather than the cached object.
        var saved = ResourceLoader.Load<UserData>("user://user_data.tres", null, ResourceLoader.CacheMode.Ignore);
        Assert.Equal(("p1", "Np1"), (saved.UserId, saved.UserName));
        Game.NoErrors();
    }

    [Fact]
    public void CloudSaveListCreatesOrRestoresTheSave()
    {
        using var game = new Game(os: "Android");
        var resource = GlobalManager.ResourceNode;
        var path = resource.GetUserDataPath();
        Login(game, "p1");
        // An empty cloud list leads to creating a save from the local user data file, with the
        // name user_data and the title shown.
        Cloud(game, 2, "[]");
        Assert.Equal(new object[] { path, "user_data", "玩家存档" }, Calls(game, "CreateCloudSave").Single());
        // The create reply's id s1 becomes the data's Uuid, and UpdateTime is stamped with the
        // current time, checked to within 5 s.
        Cloud(game, 1, "", "s1");
        Assert.Equal("s1", resource.GetUserData().Uuid);
        Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - resource.GetUserData().UpdateTime, 0, 5);

        // A list holding one save leads to downloading that save by its uuid and fileId.
        Cloud(game, 2, "[{\"uuid\":\"c1\",\"fileId\":\"f1\"}]");
        Assert.Equal(new object[] { "c1", "f1" }, Calls(game, "DownloadCloudSave").Single());
        // The cloud copy has the same Version, 500 coins and a jeep. After the restore, the coins
        // and Uuid c1 come from the cloud, but UserId and UserName stay p1/Np1 from the login, and
        // the result is written to user_data.tres.
        var cloud = new UserData { GoldCoin = 500, Version = resource.GetUserData().Version };
        cloud.AddCar(CarCodes.Jeep);
        Cloud(game, 3, SaveText(game, cloud), "c1");
        var restored = resource.GetUserData();
        Assert.Equal((500, "c1", "p1", "Np1"), (restored.GoldCoin, restored.Uuid, restored.UserId, restored.UserName));
        Assert.Equal(500, ResourceLoader.Load<UserData>("user://user_data.tres", null, ResourceLoader.CacheMode.Ignore).GoldCoin);
        Assert.Contains("存档加载成功", game.Tips());

        // A download that is not a save file keeps the player's data.
        Cloud(game, 3, "<html>502 Bad Gateway</html>", "c3");
        Assert.Equal("云存档解析失败", game.Tips().Last());
        // A bad download shows a tip and leaves both the in-memory data object and the saved file
        // unchanged: 500 coins and only the jeep.
        Assert.Same(restored, resource.GetUserData());
        var kept = ResourceLoader.Load<UserData>("user://user_data.tres", null, ResourceLoader.CacheMode.Ignore);
        Assert.Equal(500, kept.GoldCoin);
        Assert.Equal(new[] { CarCodes.Jeep }, kept.CarsData.Keys);

        // With Version one higher, the downloaded save c2 is not applied. Instead c2 is deleted
        // and a new save is created, which makes two creates, and the same data object remains.
        cloud.Version++;
        Cloud(game, 3, SaveText(game, cloud), "c2");
        Assert.Equal(new object[] { "c2" }, Calls(game, "DeleteCloudSave").Single());
        Assert.Equal(2, Calls(game, "CreateCloudSave").Length);
        Assert.Same(restored, resource.GetUserData());

        // A code 6 failure for c1 creates a third save and resets the data to first-run values: 0
        // coins and only the Yellow car.
        Cloud(game, 6, "400002", "c1", false);
        Assert.Equal(3, Calls(game, "CreateCloudSave").Length);
        Assert.Equal(0, resource.GetUserData().GoldCoin);
        Assert.Equal(new[] { CarCodes.Yellow }, resource.GetUserData().CarsData.Keys.ToArray());
        Game.NoErrors();
    }

    [Fact]
    public void SeveralCloudSavesOpenTheListAndUpdatesWaitNinetySeconds()
    {
        using var game = new Game(os: "Android");
        var resource = GlobalManager.ResourceNode;
        var data = resource.GetUserData();
        data.Uuid = "c2";
        // Two saves in the list open the CloudSaveList scene after a frame, with rows in list
        // order. Setting data.Uuid to c2 marks c2 as the save in use.
        Cloud(game, 2, "[{\"uuid\":\"c1\",\"fileId\":\"f1\",\"update_time\":1700000000},{\"uuid\":\"c2\",\"fileId\":\"f2\"}]");
        game.Frames();
        var rows = Game.Get<VBoxContainer>(Assert.IsType<CloudSaveList>(game.Scene), "_vbox").GetChildren()
            .OfType<CloudSaveItem>().ToArray();
        Assert.Equal(new[] { "c1", "c2" }, rows.Select(r => r.GetUuid()));
        Game.Press(rows[0], "_on_download_pressed");
        Assert.Equal(new object[] { "c1", "f1" }, Calls(game, "DownloadCloudSave").Single());
        // Deleting the save in use, c2, is refused with a tip and no SDK call. Deleting c1 goes
        // through.
        Game.Press(rows[1], "_on_delete_pressed");
        Assert.Empty(Calls(game, "DeleteCloudSave"));
        Assert.Equal(new[] { "该存档当前正在使用 无法删除" }, game.Tips());
        Game.Press(rows[0], "_on_delete_pressed");
        Assert.Equal(new object[] { "c1" }, Calls(game, "DeleteCloudSave").Single());

        // Uploads wait 90 s after UpdateTime. At 80 s old, saving uploads nothing. At 95 s old,
        // the first save uploads to c2 and the save right after it does not, so an upload restarts
        // the wait.
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        data.UpdateTime = now - 80;
        resource.SaveUserData();
        Assert.Empty(Calls(game, "UpdateCloudSave"));
        data.UpdateTime = now - 95;
        resource.SaveUserData();
        resource.SaveUserData();
        Assert.Equal(new object[] { "c2", resource.GetUserDataPath(), "user_data" }, Calls(game, "UpdateCloudSave").Single());
        Game.NoErrors();
    }

    [Fact]
    public void FinishesUploadTheirGhostAndNearbyRanksDownloadTheOthers()
    {
        // The local server maps each kid to a player id. The game's ghost host setting is then
        // pointed at the server's URL.
        using var server = new GhostServer();
        server.Players["k-me"] = "me";
        server.Players["k-rival"] = "rival";
        using var game = new Game(os: "Android");
        ProjectSettings.SetSetting("play_car/ghost_server/host", server.Url);
        var rank = MapsData.GetMapDataByCode(MapCode.GiantStoneIsland).RankId;
        var ghost = $"user://ghosts_{MapCode.GiantStoneIsland}_1.json";
        var players = new[] { "me", "rival" };
        // For each player: log in, save a ghost timed 60.5 + i seconds, and see the score sent in
        // milliseconds (60500, then 61500). The game then asks for account info with a tag.
        // Replying with code 2, a kid of "k-" plus the name, and that tag lets the upload proceed,
        // and the server ends up holding a byte-for-byte copy of the local ghost file.
        for (var i = 0; i < players.Length; i++)
        {
            Login(game, players[i]);
            GhostStorage.SaveGhost(new List<GhostFrame>(), MapCode.GiantStoneIsland, 1, CarCodes.Yellow, 60.5f + i, rank, true);
            Game.Until(() => Calls(game, "TapTapGetAccountInfo").Length == i + 1);
            Assert.Equal(new object[] { rank, 60500f + 1000 * i }, Calls(game, "UpdateLeaderboardScore")[i]);
            var tag = (string)Calls(game, "TapTapGetAccountInfo")[i][0];
            game.TapTap.EmitSignal(TapTapGodot.SignalName.LoginResult, 2, true, Account(players[i], "k-" + players[i]), tag);
            Game.Until(() => server.File(rank, players[i]) != null);
            Assert.Equal(File.ReadAllBytes(ProjectSettings.GlobalizePath(ghost)), server.File(rank, players[i]));
        }

        // These game-over calls, with 120 and with an empty rank id, make no further leaderboard
        // or account calls: both counts stay at 2.
        GamePlatformHandler.GameOverHandle(ghost, rank, 120);
        GamePlatformHandler.GameOverHandle(ghost, "", 50);
        Assert.Equal(2, Calls(game, "UpdateLeaderboardScore").Length);
        Assert.Equal(2, Calls(game, "TapTapGetAccountInfo").Length);

        Login(game, "me");
        var folder = ProjectSettings.GlobalizePath($"user://ghost/{rank}");
        Directory.CreateDirectory(folder);
        // A stray old.json is planted so the download step can be seen clearing the folder.
        File.WriteAllText(Path.Combine(folder, "old.json"), "{}");
        var ranks = JsonSerializer.Serialize(players.Select(p => new RankItem { userId = p }));
        // A rank list of code 2 holding both players downloads only the other player's ghost,
        // named by FileUtil.Base64UrlEncode of the id. It skips the logged-in player "me".
        game.TapTap.EmitSignal(TapTapGodot.SignalName.RankResult, 2, ranks, rank);
        var rival = Path.Combine(folder, FileUtil.Base64UrlEncode("rival") + ".json");
        Game.Until(() => File.Exists(rival) && new FileInfo(rival).Length == server.File(rank, "rival").Length);
        // After the file matches the server's length, the test waits another 200 ms so a late
        // extra file or leftover would show in the listing.
        Thread.Sleep(200);
        Assert.Equal(new[] { rival }, Directory.GetFiles(folder));
        Assert.Equal(server.File(rank, "rival"), File.ReadAllBytes(rival));
        // LoadGhost returns the downloaded rival entry with Ghost false.
        Assert.Contains(GhostStorage.LoadGhost(MapCode.GiantStoneIsland, 1, rank), g => g.UserId == "rival" && !g.Ghost);
        Game.NoErrors();
    }

    [Fact]
    public void RankResultsAskForThePlayersRankAndShowIt()
    {
        using var game = new Game(os: "Android");
        // Code 3 asks for the current player's standing on r1. Code 4 replies carry the rank, and
        // each one shows a tip with that rank.
        game.TapTap.EmitSignal(TapTapGodot.SignalName.RankResult, 3, "", "r1");
        Assert.Equal(new object[] { "r1" }, Calls(game, "GetCurrentPlayerLeaderboard").Single());
        game.TapTap.EmitSignal(TapTapGodot.SignalName.RankResult, 4, "{\"rank\":5}", "r1");
        // Rank 5 unlocks nothing. Rank 1 unlocks one achievement and advances a step achievement
        // by 1.
        Assert.Empty(Calls(game, "UnlockAchievement"));
        game.TapTap.EmitSignal(TapTapGodot.SignalName.RankResult, 4, "{\"rank\":1}", "r1");
        Assert.Equal(new[] { "世界排名：5", "世界排名：1" }, game.Tips());
        Assert.Equal(new object[] { "019c03b57ea573d8ad44b8502b2af66d" }, Calls(game, "UnlockAchievement").Single());
        Assert.Equal(new object[] { "019c59e4e3aa73efa1fb23644a9d536d", 1 }, Calls(game, "UnlockStepAchievement").Single());
        Game.NoErrors();
    }

    [Fact]
    public void TheMenuWaitsForComplianceAndTheMapListAsksForRanks()
    {
        using var game = new Game(os: "Android");
        var index = game.Scene;
        // Before compliance, the four gated buttons make a single TapTapCompliance call, keep the
        // menu, and show the warning once per press.
        foreach (var button in new[] { "_on_garage_pressed", "_on_setting_pressed", "_on_shop_pressed", "_on_start_game_pressed" })
        {
            Game.Press(index, button);
        }

        Assert.Single(Calls(game, "TapTapCompliance"));
        game.Frames();
        Assert.Same(index, game.Scene);
        Assert.Equal(Enumerable.Repeat(Warn, 4), game.Tips());

        // The map is set up front so MapList has one once the held start-game press goes through.
        MapList._mapData = MapsData.GetMapDataByCode(MapCode.GiantStoneIsland);
        // A passing compliance result carries out the pending start and stores IsCompliance both
        // in memory and in the config's settings section.
        game.TapTap.EmitSignal(TapTapGodot.SignalName.Compliance, true);
        game.Frames();
        Assert.IsType<MapList>(game.Scene);
        Assert.True(UserResource.IsCompliance);
        Assert.True((bool)GlobalManager.ResourceNode.GetConfigData().GetValue("settings", "IsCompliance", false));

        var rank = MapList._mapData.RankId;
        Game.Press(game.Scene, "_on_ranking_list_pressed");
        // The ranking button opens the map's public leaderboard page.
        Assert.Equal(new object[] { rank, "public" }, Calls(game, "OpenLeaderboardPage").Single());
        Game.Press(game.Scene, "_on_select_map_pressed");
        // Choosing a map asks for the 3 nearby scores on the map's rank id; the request happens
        // asynchronously, hence Game.Until. After a frame the scene is CarList.
        Game.Until(() => Calls(game, "GetNearbyScore").Length == 1);
        Assert.Equal(new object[] { rank, 3 }, Calls(game, "GetNearbyScore")[0]);
        game.Frames();
        Assert.IsType<CarList>(game.Scene);
        Game.NoErrors();
    }

    [Fact]
    public void AchievementsReachTheSdkOnlyOnThePhone()
    {
        // On the desktop build, coin changes and the rank button reach the SDK not at all.
        using (var desktop = new Game())
        {
            GlobalManager.ResourceNode.UpdateCoin(5);
            Game.Press(desktop.Scene, "_on_rank_button_pressed");
            Assert.Empty(desktop.TapTap.Calls);
        }

        using var game = new Game(os: "Android");
        Game.Press(game.Scene, "_on_rank_button_pressed");
        Assert.Single(Calls(game, "OpenAchievementPage"));
        var resource = GlobalManager.ResourceNode;
        // On the phone, these actions give, in order, two one-off unlocks and four step calls with
        // amounts 5, 2, 1 and 1. The spend UpdateCoin(-3, -1) adds no step.
        resource.UpdateCoin(5, 2);
        resource.UpdateCoin(-3, -1);
        resource.BuyPart(PartsData.AllParts.Values.First());
        resource.BuyCar(CarsData.AllCars[CarCodes.Jeep]);
        resource.BuyCar(CarsData.AllCars[CarCodes.Blue]);
        new Map0().Call("FinishGame", 1, 30f);
        Assert.Equal(new[] { "019c59e1a54575f2aa736eb108f2c2b1", "019bf81cc67f718697174b57e425c8c0" },
            Calls(game, "UnlockAchievement").Select(a => (string)a[0]));
        Assert.Equal(new[] { ("019c03b96bb8710c89fb1229222c7a8e", 5), ("019c59e0057b71999ce7ef613451db6b", 2), ("019c59e2207d728bb0ceb04412e02f3e", 1), ("019c59e2207d728bb0ceb04412e02f3e", 1) },
            Calls(game, "UnlockStepAchievement").Select(a => ((string)a[0], (int)a[1])));
        Game.NoErrors();
    }

    [Fact]
    public void ALoadedRewardAdShowsTheVideoButtonAndAnEarnedOnePaysOnce()
    {
        using var game = new Game(os: "Android");
        var finish = GD.Load<PackedScene>("res://preform/page/finish_game/FinishGame.tscn").Instantiate<FinishGame>();
        game.Scene.AddChild(finish);
        var ghosts = new List<GhostData> { new() { UserId = "rival", UserName = "rival", Date = 80 } };
        var map = MapsData.GetMapDataByCode(MapCode.GiantStoneIsland);
        // A stray old.json is planted in the map's ghost folder before the results page runs.
        Directory.CreateDirectory(ProjectSettings.GlobalizePath($"user://ghost/{map.RankId}"));
        File.WriteAllText(ProjectSettings.GlobalizePath($"user://ghost/{map.RankId}/old.json"), "{}");
        // Showing results asks for the 3 nearby scores on the map's rank id.
        finish.RaceResults(map, 50, 0, ghosts, false, new InputHistory());
        Game.Until(() => Calls(game, "GetNearbyScore").Length == 1);
        Assert.Equal(new object[] { map.RankId, 3 }, Calls(game, "GetNearbyScore")[0]);

        var video = Game.Get<VideoButton>(finish, "_videoButton");
        var data = GlobalManager.ResourceNode.GetUserData();
        var (coins, diamonds) = (data.GoldCoin, data.Diamond);
        Assert.False(video.Visible);
        // A Load result with false keeps the video button hidden. Load with true shows it.
        game.TapTap.EmitSignal(TapTapGodot.SignalName.RewardResult, (int)RewardStatus.Load, false);
        Assert.False(video.Visible);
        game.TapTap.EmitSignal(TapTapGodot.SignalName.RewardResult, (int)RewardStatus.Load, true);
        Assert.True(video.Visible);
        Game.Press(video, "_on_pressed");
        Assert.Single(Calls(game, "PlayRewardAd"));
        game.Frames();
        // Pressing the button plays the ad but pays nothing yet. Payment waits for an Earned
        // result.
        Assert.Equal((coins, diamonds), (data.GoldCoin, data.Diamond));
        game.TapTap.EmitSignal(TapTapGodot.SignalName.RewardResult, (int)RewardStatus.Earned, true);
        // Two Earned results pay once: +23 coins and +1 diamond, today's reward count is 1, and
        // the button hides.
        game.TapTap.EmitSignal(TapTapGodot.SignalName.RewardResult, (int)RewardStatus.Earned, true);
        Assert.Equal((coins + 23, diamonds + 1), (data.GoldCoin, data.Diamond));
        Assert.Equal(1, data.DayRewardCount[DateTime.Now.ToString("yyyy-MM-dd")]);
        Assert.False(video.Visible);
        Game.NoErrors();
    }

    [Fact]
    public void TapTapPageButtonsReachTheSdkAndFollowTheAdResults()
    {
        using var game = new Game(os: "Android");
        Game.Press(game.Scene, "_on_tap_tap_pressed");
        game.Frames();
        var page = Assert.IsType<TapTapPage>(game.Scene);
        // These are the fixed rank and save ids that the page's buttons pass to the SDK.
        const string rank = "4t1c1a6adsaysd01jx", save = "1548e8053dd13427b38579cb801f4633";
        var path = ProjectSettings.GlobalizePath("user://user_data.tres");
        var expected = new (string Button, string Method, object[] Args)[]
        {
            ("_on_login_pressed", "TapTapLogin", []),
            ("_on_logout_pressed", "TapTapLogout", []),
            ("_on_get_account_pressed", "TapTapGetAccountInfo", [""]),
            ("_on_rank_add_pressed", "UpdateLeaderboardScore", [rank, 35000f]),
            ("_on_rank_list_pressed", "GetLeaderboardScore", [rank]),
            ("_on_rank_page_pressed", "OpenLeaderboardPage", [rank, "public"]),
            ("_on_rank_ner_pressed", "GetNearbyScore", [rank, 3]),
            ("_on_create_cloud_save_pressed", "CreateCloudSave", [path, "user_data", "玩家存档"]),
            ("_on_cloud_list_pressed", "GetCloudList", []),
            ("_on_down_cloud_pressed", "DownloadCloudSave", [save, save]),
            ("_on_update_cloud_pressed", "UpdateCloudSave", [save, path, "user_data"]),
            ("_on_del_cloud_pressed", "DeleteCloudSave", ["f5de86077f78401db55476d7e16fef76"]),
            ("_on_ad_init_pressed", "InitAd", []),
            ("_on_play_ad_pressed", "PlayRewardAd", []),
        };
        // Every button is pressed once, in list order. The recorded calls must match the list
        // exactly, in order, before the final ad call.
        foreach (var (button, _, _) in expected)
        {
            Game.Press(page, button);
        }

        Game.Press(page, "_on_ad_pressed");
        Assert.Equal(expected.Select(e => Text(e.Method, e.Args)), game.TapTap.Calls.SkipLast(1).Select(c => Text(c.Method, c.Args)));
        Assert.Equal("LoadRewardAd", game.TapTap.Calls.Last().Method);
        // _on_ad_pressed ends with LoadRewardAd, whose first argument lies between 20 and 100.
        Assert.InRange((int)game.TapTap.Calls.Last().Args[0], 20, 100);

        var play = Game.Get<Button>(page, "_playAdButton");
        // With the play button hidden by hand, a frame does not show it again. Only the ad results
        // change it.
        play.Visible = false;
        game.Frames();
        Assert.False(play.Visible);
        game.TapTap.EmitSignal(TapTapGodot.SignalName.RewardResult, (int)RewardStatus.Load, true);
        Assert.True(play.Visible);
        // Earned with false leaves the button visible. Earned with true hides it and shows the
        // reward tip.
        game.TapTap.EmitSignal(TapTapGodot.SignalName.RewardResult, (int)RewardStatus.Earned, false);
        Assert.True(play.Visible);
        game.TapTap.EmitSignal(TapTapGodot.SignalName.RewardResult, (int)RewardStatus.Earned, true);
        Assert.False(play.Visible);
        Assert.Equal("获得奖励成功 金币+23 钻石+1", game.Tips().Last());
        Game.NoErrors();
    }
}
