/*
 * Plays full races through the Game harness. Layouts.Race builds a map with the player car, Start
 * steps frames until the countdown ends, and Finish drives for a set time, optionally hitting
 * walls, then crosses every lap's checkpoints so the map reaches GameState.Over and shows one
 * FinishGame page. Small helpers read that page's title, labels, reward rows and ranking, and the
 * tests compare them with the user data: coins, best times, ghost files, unlocked maps and cars.
 * Best times and ghosts appear later than the page does, so tests poll with Game.Until or sleep
 * briefly before checking that nothing changed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Godot;
using play_car.global_node;
using play_car.preform.car;
using play_car.preform.car.game_camera;
using play_car.preform.map;
using play_car.preform.map.info_panel;
using play_car.preform.map.map_0;
using play_car.preform.map.map_1;
using play_car.preform.map.map_3;
using play_car.preform.map.map_4;
using play_car.preform.map.map_desert;
using play_car.preform.map.map_snow;
using play_car.preform.map.navigation_map;
using play_car.preform.page.finish_game;
using play_car.preform.page.finish_game.reward_item;
using play_car.preform.page.finish_game.grade_item;
using play_car.preform.page.pause_page;
using play_car.scene.setting;
using play_car.vo;
using play_car.vo.user_data;
using Xunit;

namespace play_car.tests;

/// <summary>Jobs 9, 10 and 12: a race from the map and car lists to the results, replay, pause and home.</summary>
public class RaceTests
{
    /// <summary>
    /// These are expression-bodied, so each read fetches the current GameDataNode and its PlayerCar
    /// rather than a value captured before a retry or replay.
    /// </summary>
    private static GameData State => GlobalManager.GameDataNode;

    private static BaseCars Car => State.PlayerCar;

    /// <summary>
    /// Steps frame batches up to 600 times until the state is Start, then asserts it got there, so
    /// a countdown that never ends fails here rather than later.
    /// </summary>
    private static void Start(Game game)
    {
        for (var i = 0; i < 600 && State.State != GameState.Start; i++)
        {
            game.Frames();
        }

        Assert.Equal(GameState.Start, State.State);
    }

    /// <summary>Races for about <paramref name="seconds"/> with some wall hits, then drives every lap.</summary>
    private static FinishGame Finish(Game game, BaseMap map, double seconds, int hits = 0)
    {
        // Timing: 1 s passes after the start, each hit queues a slide collision with normal (-1,
        // 0) and waits 0.6 s, and then the rest of the time passes. Worked: seconds 40 with 1 hit
        // gives 1 + 0.6 + 38.4 = 40 s before any checkpoint is crossed.
        Start(game);
        game.Seconds(1);
        for (var i = 0; i < hits; i++)
        {
            Car.StandInQueueSlideCollision(new Vector2(-1, 0));
            game.Seconds(0.6);
        }

        game.Seconds(seconds - 1 - hits * 0.6);
        // Checkpoint 1 opens lap 1, then each lap is closed by crossing 2, 3 and 1 in order; after
        // MaxRoundCount laps the state must be Over.
        Layouts.Cross(map, 1);
        for (var lap = 0; lap < map.MaxRoundCount; lap++)
        {
            Layouts.Cross(map, 2, 3, 1);
        }

        Assert.Equal(GameState.Over, State.State);
        // Keeping only the valid FinishGame means exactly one live results page must exist.
        return map.GetChildren().OfType<FinishGame>().Single(IsInstanceValid);
    }

    /// <summary>
    /// Method-group wrapper around GodotObject.IsInstanceValid, so it can be passed to Single.
    /// </summary>
    private static bool IsInstanceValid(GodotObject o) => GodotObject.IsInstanceValid(o);

    /// <summary>
    /// Reads the "text" property by name, so it works on any control that has one, such as the
    /// title whose text carries a [wave] tag.
    /// </summary>
    private static string Text(Node node, string label) => (string)Game.Get<GodotObject>(node, label).Get("text");

    /// <summary>
    /// Each reward row as (name, amount), in child order, so the comparisons also check the order
    /// of the rows.
    /// </summary>
    private static (string, int)[] Rewards(FinishGame finish) => Game.Get<Node>(finish, "_rewardList").GetChildren()
        .OfType<RewardItem>().Select(r => (r.GetRewardName(), r.GetReward())).ToArray();

    /// <summary>
    /// Each ranking row as its rank and user name joined by a space, for example "1 " followed by
    /// the player's name.
    /// </summary>
    private static string[] Ranking(FinishGame finish) => Game.Get<Node>(finish, "_gradeList").GetChildren()
        .OfType<GradeItem>().Select(g => Text(g, "_rank") + " " + Text(g, "_userName")).ToArray();

    /// <summary>Drives with the saved steering scheme: 1 the arrows, 2 the arrows and the nitro key, 3 the wheel's tilt and nitro button.</summary>
    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    public void RaceStartsDrivesAndCountsLapsInOrder(int scheme)
    {
        using var game = new Game();
        // The scheme is saved before Layouts.Race builds the map, so the car drives with it.
        GlobalManager.ResourceNode.SaveUserSetting(new() { { UserSettingData.OptType, scheme } });
        var map = Layouts.Race<Map1>(game);
        var car = Car;
        var panel = map.GetChildren().OfType<CarInfoPanel>().Single();
        void Key(string action, bool on)
        {
            if (on)
            {
                Input.ActionPress(action);
            }
            else
            {
                Input.ActionRelease(action);
            }
        }

        // Scheme 1 has no nitro key, so pressing left and right together is read as nitro, which
        // the history check further down expects.
        void Nitro(bool on)
        {
            if (scheme == 3)
            {
                Game.Press(car.SteeringWheel, "_on_no2_button_pressed", on);
                return;
            }

            foreach (var action in scheme == 1 ? new[] { "left", "right" } : new[] { "no2" })
            {
                Key(action, on);
            }
        }

        // Scheme 3 steers by tilt: a gravity x of 2.5 turns right and 0 lets go; the other schemes
        // press the right action.
        void Right(bool on)
        {
            if (scheme == 3)
            {
                Input.StandInSetGravity(new Vector3(on ? 2.5f : 0, 0, 0));
                return;
            }

            Key("right", on);
        }

        // The car starts at (100, 200) in the Ready state, as a child of the map next to one
        // camera and one navigation map.
        Assert.Same(map, car.GetParent());
        Assert.Single(map.GetChildren().OfType<CarCamera>());
        Assert.Single(map.GetChildren().OfType<NavigationMap>());
        Assert.Equal(GameState.Ready, State.State);
        Assert.Equal(new Vector2(100, 200), car.GlobalPosition);

        // The light ticks each second and starts the race on its fourth tick.
        game.Seconds(3.9);
        // At 3.9 s the countdown is still running: collisions are off and the car has not moved.
        Assert.Equal(GameState.Ready, State.State);
        Assert.True(car.CarCollision.Disabled);
        Assert.Equal(Vector2.Zero, car.Velocity);
        game.Seconds(0.2);
        Assert.Equal(GameState.Start, State.State);

        // The car speeds up along its heading (StartPos turns it 90°: down) to its top speed.
        game.Seconds(1.5);
        // The race clock counts from the start, so 1.5 s later it reads between 1.4 and 1.7 s. The
        // car heads down (positive y) at between 150 and MaxSpeed, with x near zero.
        Assert.InRange(panel.GameTimer.GetTime(), 1.4f, 1.7f);
        Assert.False(car.CarCollision.Disabled);
        Assert.InRange(car.Velocity.Y, 150, car.MaxSpeed);
        Assert.InRange(car.Velocity.X, -0.01f, 0.01f);
        Assert.True(car.Position.Y > 300);

        // Nitro burns and lifts the speed cap.
        var no2 = car.No2;
        Nitro(true);
        game.Seconds(0.3);
        // Nitro drains No2, sets SpeedInc to No2Strength and lets the speed pass MaxSpeed.
        Assert.True(car.No2 < no2);
        Assert.Equal(car.No2Strength, car.SpeedInc);
        Assert.True(car.Velocity.Length() > car.MaxSpeed);

        // Right alone steers (the wheel at most half as hard); the drift that follows fills the nitro.
        Nitro(false);
        Right(true);
        no2 = car.No2;
        game.Seconds(1);
        Right(false);
        // Releasing nitro puts SpeedInc back to 1. Steering input lands between 0.9 and 1 for keys
        // and between 0.45 and 0.5 for the wheel; the heading passes pi/2 + 1 and the x velocity
        // drops below -10.
        Assert.Equal(1, car.SpeedInc);
        Assert.InRange(car.SteeringInput, scheme == 3 ? 0.45f : 0.9f, scheme == 3 ? 0.5f : 1f);
        Assert.True(car.Stack.StackRotation > Mathf.Pi / 2 + 1);
        Assert.True(car.Velocity.X < -10);
        Assert.True(car.No2 > no2);
        // Replays read both arrows as nitro, and the arrows alone as steering.
        Assert.Equal(scheme == 1, car.CarUtil.History.HistoryInput.Any(f => f.Left && f.Right));
        Assert.Equal(scheme != 3, car.CarUtil.History.HistoryInput.Any(f => !f.Left && f.Right));

        // Only the next checkpoint in order counts; the start line opens lap 1.
        var rounds = Game.Get<Label>(panel, "_roundCount");
        // Worked: crossing 2 alone leaves 0/3, then 1, 3, 1 gives 1/3 and 2, 3, 1 gives 2/3, with
        // the state still Start because three laps are needed.
        Assert.Equal("圈数:0/3", rounds.Text);
        Layouts.Cross(map, 2);
        Assert.Equal("圈数:0/3", rounds.Text);
        Layouts.Cross(map, 1, 3, 1);
        Assert.Equal("圈数:1/3", rounds.Text);
        Layouts.Cross(map, 2, 3, 1);
        Assert.Equal("圈数:2/3", rounds.Text);
        Assert.Equal(GameState.Start, State.State);
        Game.NoErrors();
    }

    [Fact]
    public void FinishSavesTheBestTimeAndGhostAndPaysTheResults()
    {
        using var game = new Game();
        var map = Layouts.Race<Map0>(game);
        var data = GlobalManager.ResourceNode.GetUserData();
        // The ghost file name holds the map code and lap count; this race is read back as Zero
        // with 1 lap.
        var ghost = Path.Combine(game.UserDir, "ghosts_Zero_1.json");

        // 40 s and a wall hit at speed rank as 41 s: two stars (≤43 s), 30 s for the next.
        var finish = Finish(game, map, 40, 1);
        Assert.Equal(1, Car.CollisionsCount);
        // The best time and the ghost file are written later than the page appears, so the test
        // polls until both exist.
        Game.Until(() => data.GetMapBastTime(MapCode.Zero, 1) > 0 && File.Exists(ghost));
        // Worked: 40 s plus the 1 s penalty shown for the hit gives about 41 s.
        Assert.InRange(data.GetMapBastTime(MapCode.Zero, 1), 40.9f, 41.2f);
        Assert.Equal("[wave]!!新记录!!", Text(finish, "_title"));
        Assert.Equal("1", Text(finish, "_punishTimeLabel"));
        Assert.Equal("00:30.000", Text(finish, "_nextLevelLabel"));
        var stars = Game.Get<Node>(finish, "_rewardStar");
        Assert.Equal(new[] { true, true, false }, new[] { "_star1", "_star2", "_star3" }.Select(s => Game.Get<CanvasItem>(stars, s).Visible));
        // Worked: 3 + 5 + 5 + 0 = 13, all credited to GoldCoin.
        Assert.Equal(new[] { ("宝箱开启", 3), ("破记录", 5), ("2 星", 5), ("碰撞次数", 0), ("总计", 13) }, Rewards(finish));
        Assert.Equal(13, data.GoldCoin);
        Assert.Equal(new[] { "1 " + data.UserName }, Ranking(finish));

        // Try again: a slower clean run is only "完成比赛", ranks behind the ghost and keeps the best.
        Game.Press(finish, "_on_try_agan_pressed");
        Assert.Equal(GameState.Ready, State.State);
        game.Frames();
        Assert.False(IsInstanceValid(finish));
        finish = Finish(game, map, 45);
        Assert.Equal("[wave]完成比赛", Text(finish, "_title"));
        Assert.Equal("00:43.000", Text(finish, "_nextLevelLabel"));
        // Worked: 3 + 3 + 1 = 7, so coins go from 13 to 20, and the ghost from the first run ranks
        // ahead of the player.
        Assert.Equal(new[] { ("宝箱开启", 3), ("1 星", 3), ("碰撞次数", 1), ("总计", 7) }, Rewards(finish));
        Assert.Equal(20, data.GoldCoin);
        Assert.Equal(new[] { "1 幽灵", "2 " + data.UserName }, Ranking(finish));
        // The sleep gives any late save time to land before the check that the slower run left the
        // 41 s best in place.
        Thread.Sleep(200);
        Assert.InRange(data.GetMapBastTime(MapCode.Zero, 1), 40.9f, 41.2f);
        Game.NoErrors();
    }

    [Fact]
    public void RunningOutOfTimeEndsTheRaceWithNothingPaidOrSaved()
    {
        using var game = new Game();
        var map = Layouts.Race<Map3>(game);
        Start(game);
        // At 59.5 s the race is still running; by 60.5 s the time limit has ended it.
        game.Seconds(59.5);
        Assert.Equal(GameState.Start, State.State);
        game.Seconds(1);

        Assert.Equal(GameState.Over, State.State);
        var finish = map.GetChildren().OfType<FinishGame>().Single();
        Assert.Equal("[wave]时间耗尽", Text(finish, "_title"));
        // A timed-out race hides the replay button and lists no rewards.
        Assert.False(Game.Get<Button>(finish, "_replayButton").Visible);
        Assert.Empty(Rewards(finish));
        // The sleep gives any late save time to land, so the checks that follow show that no
        // coins, best time or ghost file came from the 5-lap GiantStoneIsland race.
        Thread.Sleep(200);
        Assert.Equal(0, GlobalManager.ResourceNode.GetUserData().GoldCoin);
        Assert.Equal(0, GlobalManager.ResourceNode.GetMapBastTime(MapCode.GiantStoneIsland, 5));
        Assert.False(File.Exists(Path.Combine(game.UserDir, "ghosts_GiantStoneIsland_5.json")));
        Game.NoErrors();
    }

    [Fact]
    public void PauseReplayAndHome()
    {
        using var game = new Game();
        var map = Layouts.Race<Map0>(game);
        var car = Car;
        var panel = map.GetChildren().OfType<CarInfoPanel>().Single();
        Start(game);
        Input.ActionPress("right");
        game.Seconds(1);
        Input.ActionRelease("right");
        // The frame count and position after 1 s of steering are kept for the replay check.
        var frames = car.CarUtil.History.HistoryInput.Count;
        var position = car.Position;

        // Pause holds the race clock and the car until resume.
        Game.Press(panel, "_on_pause_pressed");
        var pause = panel.GetChildren().OfType<PausePage>().Single();
        var time = panel.GameTimer.GetTime();
        game.Seconds(1);
        Assert.True(game.Tree.Paused);
        // While paused, a second of game time moves neither the race clock nor the car.
        Assert.Equal(time, panel.GameTimer.GetTime());
        Assert.Equal(position, car.Position);
        Game.Press(pause, "_on_resume_pressed");
        game.Frames();
        Assert.False(game.Tree.Paused);
        Assert.False(IsInstanceValid(pause));
        // Resume frees the pause page, and the clock runs on from where it stopped.
        Assert.True(panel.GameTimer.GetTime() > time);

        var finish = Finish(game, map, 5);
        // Once the race is over, pause adds no page.
        Game.Press(panel, "_on_pause_pressed");
        Assert.Empty(panel.GetChildren().OfType<PausePage>());
        var coins = GlobalManager.ResourceNode.GetUserData().GoldCoin;
        var title = Text(finish, "_title");
        var taken = Text(finish, "_taskTimeLabel");
        var rewards = Rewards(finish);

        // Replay: the car follows its recorded frames, not the input, and the results come back unpaid.
        Game.Press(finish, "_on_replay_pressed");
        Assert.Equal(GameState.Ready, State.State);
        // Left is held during the replay, yet after the same number of frames the car stands at
        // the recorded position.
        Input.ActionPress("left");
        game.Frames(frames);
        Input.ActionRelease("left");
        Assert.Equal(position, car.Position);
        Start(game);
        // The replayed finish must show the same title, time and rewards, and GoldCoin must not
        // change.
        finish = Finish(game, map, 1);
        Assert.Equal(title, Text(finish, "_title"));
        Assert.Equal(taken, Text(finish, "_taskTimeLabel"));
        Assert.Equal(rewards, Rewards(finish));
        Assert.Equal(coins, GlobalManager.ResourceNode.GetUserData().GoldCoin);

        // Home leaves the map and clears the global props (the skid marks).
        Assert.NotEmpty(GlobalManager.ObjectNode.GetPropNode().GetChildren());
        Game.Press(finish, "_on_go_home_pressed");
        // After two frames the scene is Index, the map is freed and the prop node is empty.
        game.Frames(2);
        Assert.IsType<play_car.scene.index.Index>(game.Scene);
        Assert.False(IsInstanceValid(map));
        Assert.Empty(GlobalManager.ObjectNode.GetPropNode().GetChildren());
        Game.NoErrors();
    }

    /// <summary>Each map's FinishGame rule: a race just missing it unlocks nothing, one just making it unlocks the next.</summary>
    [Theory]
    [InlineData(typeof(Map0), 56, 0, 54, MapCode.GiantStoneIsland)] // one star (≤55 s), and the Jeep
    [InlineData(typeof(Map3), 20, 1, 52, MapCode.RainyRunway)] // no collision and one star (≤53 s)
    [InlineData(typeof(Map1), 31, 0, 29, MapCode.Desert)] // two stars (≤30 s)
    [InlineData(typeof(MapDesert), 45, 0, 43, MapCode.West)] // two stars (≤44 s)
    [InlineData(typeof(Map4), 54, 0, 52, MapCode.Snow)] // two stars (≤53 s)
    [InlineData(typeof(MapSnow), 53, 0, 51, MapCode.Five)] // one star (≤52 s)
    public void EachMapUnlocksByItsRule(Type type, double missing, int hits, double making, MapCode next)
    {
        using var game = new Game();
        // Race is generic, so it is bound to the row's map type by reflection, with null passed as
        // its second argument.
        var map = (BaseMap)typeof(Layouts).GetMethod(nameof(Layouts.Race))!.MakeGenericMethod(type).Invoke(null, new object[] { game, null });
        var data = GlobalManager.ResourceNode.GetUserData();
        var finish = Finish(game, map, missing, hits);
        // The missing run must unlock neither the next map nor the Jeep.
        Assert.DoesNotContain(next, data.UnlockMaps);
        Assert.DoesNotContain(CarCodes.Jeep, data.CarsData.Keys);

        Game.Press(finish, "_on_try_agan_pressed");
        Finish(game, map, making);
        Assert.Contains(next, data.UnlockMaps);
        // Only Map0 also grants the Jeep.
        Assert.Equal(type == typeof(Map0), data.CarsData.ContainsKey(CarCodes.Jeep));
        // Polls until the saved best for this map's code and lap count drops below making + 0.5 s,
        // for example under 54.5 s for Map0.
        Game.Until(() => data.GetMapBastTime(Layouts.Data(type).MapCode, map.MaxRoundCount) < making + 0.5);
        Game.NoErrors();
    }
}
