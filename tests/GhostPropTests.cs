/*
 * Runs whole races through the Game and Layouts helpers, firing checkpoint and body-entered
 * signals by hand and moving time in frames or seconds. It then checks what the game did: the
 * ghost file it writes and the ghost cars it loads and replays, Map0's chain of corner lights, the
 * slope, portal and tire props, the rain and snow settings, and the timed car parts. Scenes that
 * the tests build in code are wired with Persist connections before Layouts.Pack, so their
 * handlers survive packing. Again reloads GameScene to start the next race with whatever data the
 * previous race left behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Godot;
using play_car.global_node;
using play_car.preform.car;
using play_car.preform.car.dir_tag;
using play_car.preform.car.ghost_car;
using play_car.preform.game_prop.portal.a;
using play_car.preform.game_prop.slope;
using play_car.preform.game_prop.tire;
using play_car.preform.map;
using play_car.preform.map.conner_light;
using play_car.preform.map.info_panel;
using play_car.preform.map.map_0;
using play_car.preform.map.map_1;
using play_car.preform.map.map_5;
using play_car.preform.map.map_prop.fireworks;
using play_car.preform.map.map_snow;
using play_car.preform.page.finish_game;
using play_car.preform.page.finish_game.reward_item;
using play_car.preform.parts.car_parts;
using play_car.preform.parts.car_parts.air_filter;
using play_car.preform.parts.car_parts.no2_pump;
using play_car.preform.sprite_stack;
using play_car.vo;
using play_car.vo.ghost;
using play_car.vo.user_data;
using Xunit;

namespace play_car.tests;

/// <summary>Jobs 11 and 13: ghost cars, Map0's corner lights, map props, weather and car parts.</summary>
public class GhostPropTests
{
    /// <summary>
    /// This is a property, so each use reads the car of the race running now rather than one
    /// captured before a reload.
    /// </summary>
    private static BaseCars Car => GlobalManager.GameDataNode.PlayerCar;

    /// <summary>
    /// Persist makes Godot keep the connection when the node is packed into a scene, so the handler
    /// still fires on the instances the game loads from the packed file.
    /// </summary>
    private static void Wire(GodotObject from, StringName signal, GodotObject to, string handler) =>
        from.Connect(signal, new Callable(to, handler), (uint)GodotObject.ConnectFlags.Persist);

    /// <summary>Opens GameScene again on the chosen map and car.</summary>
    private static T Again<T>(Game game)
    {
        game.Tree.ChangeSceneToFile("res://scene/game/GameScene.tscn");
        // Godot applies a scene change later rather than at once, so one frame lets the new
        // GameScene enter the tree and build its map.
        game.Frames();
        // This assumes the map is GameScene's first child; the cast through object lets any T be
        // asked for, and a wrong T throws InvalidCastException.
        return (T)(object)game.Scene.GetChild(0);
    }

    /// <summary>The ghost file once the worker has written one that passes done.</summary>
    private static GhostData Saved(string file, Func<GhostData, bool> done)
    {
        // data keeps the last value read; SpinUntil retries until done passes or 10 s go by, and a
        // timeout fails the assert.
        GhostData data = default;
        Assert.True(System.Threading.SpinWait.SpinUntil(() =>
        {
            try
            {
                data = JsonSerializer.Deserialize<GhostData>(File.ReadAllText(file));
                return done(data);
            }
            catch (Exception e) when (e is IOException or JsonException)
            {
                // A file that is still missing or half written throws one of these exceptions,
                // which counts as not ready yet rather than failing the test.
                return false;
            }
        }, 10000));
        return data;
    }

    [Fact]
    public void TheNextRaceLoadsTheGhostsThatFollowTheirFrames()
    {
        using var game = new Game();
        var map = Layouts.Race<Map5>(game);
        // The first race on Map5 has no recording to load, so it starts with no ghost.
        Assert.Empty(map.GetChildren().OfType<GhostCar>());
        game.Seconds(4.5);
        // Crossing checkpoint 1 after the countdown sets off the fireworks; crossing 2, 3 and back
        // to 1 completes the race, after which the file named for map Five appears.
        Layouts.Cross(map, 1);
        Assert.True(map.GetNode<Fireworks>("Prop/Fireworks").Emitting);
        game.Seconds(4);
        Layouts.Cross(map, 2, 3, 1);
        var own = Path.Combine(game.UserDir, "ghosts_Five_1.json");
        // This waits for a recording of more than 10 frames, because the worker writes it some
        // time after the finish.
        var first = Saved(own, g => g.Frames.Count > 10);

        // Another player's ghost, as the leaderboard download stores it.
        var rank = Path.Combine(game.UserDir, "ghost", MapsData.GetMapDataByCode(MapCode.Five).RankId);
        Directory.CreateDirectory(rank);
        File.WriteAllText(Path.Combine(rank, "other.json"), JsonSerializer.Serialize(new GhostData
        {
            CarCode = CarCodes.Jeep,
            Frames = new List<GhostFrame> { new() { X = 10, Y = 20, Time = 1 }, new() { X = 110, Y = 70, Rotation = 1, Time = 2 } },
        }));
        // The second race loads both the player's own recording and the downloaded one.
        map = Again<Map5>(game);
        var ghosts = map.GetChildren().OfType<GhostCar>().ToList();
        Assert.Equal(2, ghosts.Count);
        // There is one minimap tag per ghost inside the NavigationMap's SubViewport.
        var tags = Game.Get<SubViewport>(map.GetNode("NavigationMap"), "_sub").GetChildren().Cast<Node2D>().ToList();
        Assert.Equal(2, tags.Count);
        var timer = map.GetNode<CarInfoPanel>("CarInfoPanel").GameTimer;
        // The stack is captured here so that its StackRotation can be checked against the frames'
        // Rotation.
        var stack = Game.Get<SpriteStack>(ghosts[0], "_spriteStack");

        // The countdown holds the race time at 0, where the recording began: each ghost stands on its first frame.
        game.Frames(2);
        Assert.Equal(new Vector2(10, 20), ghosts[0].GlobalPosition);
        Assert.Equal(first.Frames[0].GetPosition(), ghosts[1].GlobalPosition);
        Assert.All(tags, t => Assert.True(t.Position.IsFinite()));

        // Then each follows its frames by the race time: before, between (1 to 2 s) and after them.
        game.Seconds(4.5);
        Assert.Equal(new Vector2(10, 20), ghosts[0].GlobalPosition);
        // After 0.75 s more the race clock lies between the Jeep ghost's frames at 1 s and 2 s,
        // and share is the fraction of that second passed. For example, a clock of 1.4 gives share
        // 0.4, an expected position of (50, 40) and a rotation of 0.4.
        game.Seconds(0.75);
        var share = timer.GetTime() - 1;
        Assert.InRange(share, 0.1f, 0.9f);
        Assert.Equal(10 + 100 * share, ghosts[0].GlobalPosition.X, 2);
        Assert.Equal(20 + 50 * share, ghosts[0].GlobalPosition.Y, 2);
        Assert.Equal(share, stack.StackRotation, 2);
        game.Seconds(1.25);
        // Past its last frame the ghost holds that frame: (110, 70) and rotation 1.
        Assert.Equal(new Vector2(110, 70), ghosts[0].GlobalPosition);
        Assert.Equal(1, stack.StackRotation, 4);

        // A run slower than the best time still replaces the loaded ghost it beats, and ranks
        // second of three: 3 for the one racer behind.
        GlobalManager.ResourceNode.UpdateMapBastTime(MapCode.Five, 1, 0.5f);
        // Crossing 1, 2, 3 and 1 finishes this second race.
        Layouts.Cross(map, 1, 2, 3, 1);
        // This waits until the own ghost file is rewritten with a Date below the first
        // recording's.
        Saved(own, g => g.Date < first.Date);
        var finish = map.GetChildren().OfType<FinishGame>().Single();
        // This finds the reward row named 排名 among the finish page's rewards.
        var row = Game.Get<Node>(finish, "_rewardList").GetChildren().OfType<RewardItem>().Single(r => r.GetRewardName() == "排名");
        Assert.Equal((3, 2), (row.GetReward(), row.GetCount()));

        // With UserResource.Ghost off, Try Again must free every old ghost and load a single one
        // at (10, 20), the downloaded ghost's first frame.
        UserResource.Ghost = false;
        Game.Press(finish, "_on_try_agan_pressed");
        game.Frames(2);
        // Freed ghosts fail IsInstanceValid, so none of the earlier list may still be alive.
        Assert.DoesNotContain(ghosts, GodotObject.IsInstanceValid);
        Assert.Equal(new Vector2(10, 20), Assert.Single(map.GetChildren().OfType<GhostCar>()).GlobalPosition);

        // With Enemy off and Ghost on, only the player's own recording loads, and at race time 0
        // it stands on StartPos, where that recording began.
        UserResource.Ghost = true;
        UserResource.Enemy = false;
        map = Again<Map5>(game);
        game.Frames();
        Assert.Equal(map.GetNode<Node2D>("StartPos").GlobalPosition, Assert.Single(map.GetChildren().OfType<GhostCar>()).GlobalPosition);
        Game.NoErrors();
    }

    [Fact]
    public void Map0CornerLightsLeadTheCarLightByLightAndTheLastFinishes()
    {
        using var game = new Game();
        var map = Layouts.Race<Map0>(game, m =>
        {
            // Three lights 400 px apart at y -300, each wired to its own _on_body_entered, stand
            // in for the map's corner lights.
            var conner = new Node2D { Name = "Conner" };
            for (var i = 0; i < 3; i++)
            {
                var light = new ConnerLight { Name = $"Light{i}", Position = new Vector2(400 * i, -300) };
                Wire(light, Area2D.SignalName.BodyEntered, light, "_on_body_entered");
                conner.AddChild(light);
            }

            m.AddChild(conner);
        });
        var lights = map.GetNode("Conner").GetChildren().Cast<ConnerLight>().ToList();
        var tag = Car.GetChildren().OfType<DirTag>().Single();
        // No light shows before the countdown ends.
        Assert.DoesNotContain(lights, l => l.Visible);
        game.Seconds(4.5);
        for (var i = 0; i < lights.Count; i++)
        {
            // Only light i is shown and monitoring: the expected list is true at index i alone, so
            // for i = 1 it reads false, true, false.
            Assert.Equal(lights.Select((_, j) => j == i), lights.Select(l => l.Visible && l.Monitoring));
            // The car's DirTag points at the lit light: its rotation equals the angle of the
            // vector from the tag to that light.
            Assert.Equal((lights[i].GlobalPosition - tag.GlobalPosition).Angle(), tag.Rotation, 4);
            Assert.Equal(GameState.Start, GlobalManager.GameDataNode.State);
            // Faking the car's entry moves the lead to the next light; the race stays in Start
            // until the last light is reached.
            lights[i].EmitSignal(Area2D.SignalName.BodyEntered, Car);
            game.Frames();
        }

        // Entering the third light ends the race and opens a single FinishGame page.
        Assert.Equal(GameState.Over, GlobalManager.GameDataNode.State);
        Assert.Single(map.GetChildren().OfType<FinishGame>());
        Game.NoErrors();
    }

    [Fact]
    public void SlopeJumpsPortalMovesAndTireSoundsForTheCar()
    {
        using var game = new Game();
        var map = Layouts.Race<Map5>(game, m =>
        {
            var slope = new Slope { Name = "Slope" };
            Wire(slope, Area2D.SignalName.BodyEntered, slope, "_on_body_entered");
            var portal = new PortalA { Name = "PortalA", Position = new Vector2(50, 50) };
            var exit = new AnimatedSprite2D { Name = "PortalB", Position = new Vector2(900, 700) };
            portal.AddChild(exit);
            // Set fills the fields that the handlers read, here the portal's exit and the tire's
            // sound, as the scene file would.
            portal.Set("_portalB", exit);
            var tire = new Tire { Name = "Tire" };
            var hit = new AudioStreamPlayer2D { Name = "HitSound", Stream = new AudioStream() };
            tire.AddChild(hit);
            tire.Set("_hitSound", hit);
            // Both props react through a child Area2D whose body_entered goes to the owner's
            // handler.
            foreach (var owner in new Node[] { portal, tire })
            {
                var area = new Area2D { Name = "Area2D" };
                owner.AddChild(area);
                Wire(area, Area2D.SignalName.BodyEntered, owner, "_on_area_2d_body_entered");
            }

            m.GetNode("Prop").AddChild(slope);
            m.GetNode("Prop").AddChild(portal);
            m.GetNode("Prop").AddChild(tire);
        });
        var car = Car;
        // Entering the slope starts a jump: six frames in, the shadow shows and the sprite stack
        // has risen more than 10 px.
        map.GetNode("Prop/Slope").EmitSignal(Area2D.SignalName.BodyEntered, car);
        game.Frames(6);
        Assert.True(car.CarShadow.Visible);
        Assert.True(car.Stack.Position.Y < -10);
        // By 0.3 s later the jump is over: the shadow is hidden and the stack is back at height 0.
        game.Seconds(0.3);
        Assert.False(car.CarShadow.Visible);
        Assert.Equal(0, car.Stack.Position.Y, 1);

        map.GetNode("Prop/PortalA/Area2D").EmitSignal(Area2D.SignalName.BodyEntered, car);
        game.Seconds(0.6);
        // The exit sits at local (900, 700) inside a portal at (50, 50), so within 0.6 s the car
        // lands at global (950, 750) with its stack scale back at 1.
        Assert.Equal(new Vector2(950, 750), car.GlobalPosition);
        Assert.Equal(Vector2.One, car.Stack.Scale);

        var tire = map.GetNode("Prop/Tire");
        var sound = Game.Get<AudioStreamPlayer2D>(tire, "_hitSound");
        // A body that is not the car leaves the tire silent; only the car plays the hit sound.
        tire.GetNode("Area2D").EmitSignal(Area2D.SignalName.BodyEntered, new StaticBody2D());
        Assert.False(sound.Playing);
        tire.GetNode("Area2D").EmitSignal(Area2D.SignalName.BodyEntered, car);
        Assert.True(sound.Playing);
        Game.NoErrors();
    }

    [Fact]
    public void RainAndSnowAddTheirOverlayAndLowerGrip()
    {
        using var game = new Game();
        Layouts.Race<Map1>(game);
        // Map1's rain sets the car's drift factor to 0.018 and puts a WeatherRain overlay under
        // the camera.
        Assert.Equal(0.018f, Car.TempDriftFactor, 5);
        Assert.Single(Car.CarCamera.GetCamera.GetChildren().OfType<ColorRect>(), r => r.Name == "WeatherRain");

        // SelectMap points GameScene at the snow map so that Again loads it; there the factor is
        // 0.016 and the overlay is WeatherSnow.
        Layouts.Map<MapSnow>();
        GlobalManager.GameDataNode.SelectMap = GD.Load<PackedScene>(MapsData.GetMapDataByCode(MapCode.Snow).MapPath);
        Again<MapSnow>(game);
        Assert.Equal(0.016f, Car.TempDriftFactor, 5);
        Assert.Single(Car.CarCamera.GetCamera.GetChildren().OfType<ColorRect>(), r => r.Name == "WeatherSnow");
        Game.NoErrors();
    }

    /// <summary>A part scene: the part with, when it ticks, its Timer whose timeout reaches _on_timer_timeout.</summary>
    private static void Part<T>(PartCode code, double wait) where T : BaseCarPart, new()
    {
        var part = new T();
        var timer = new Timer { Name = "Timer", WaitTime = wait };
        part.AddChild(timer);
        // _timer is set by hand as the scene file would set it, and Wire persists the timeout
        // connection so the packed part still ticks.
        part.Set("_timer", timer);
        Wire(timer, Timer.SignalName.Timeout, part, "_on_timer_timeout");
        // The part is packed at the scene path that PartsData lists for its code, so that path now
        // yields this part.
        Layouts.Pack(part, PartsData.GetPartDataByCode(code).NodePath);
    }

    [Fact]
    public void PartsActFromStartToOverAndIdleInReplays()
    {
        using var game = new Game();
        // AirFilter ticks every 1.5 s and No2Pump every 3 s.
        Part<AirFilter>(PartCode.AirFilter, 1.5);
        Part<No2Pump>(PartCode.No2Create, 3);
        var parts = GlobalManager.ResourceNode.GetUserData().CarsData[CarCodes.Yellow];
        // Adding both codes to the yellow car's saved parts list equips them for the next race.
        parts.Add(PartCode.AirFilter);
        parts.Add(PartCode.No2Create);
        var map = Layouts.Race<Map5>(game);
        var car = Car;
        var pump = Game.Get<Timer>(car.GetChildren().OfType<No2Pump>().Single(), "_timer");
        Assert.Single(car.GetChildren().OfType<AirFilter>());
        var (speed, no2) = (car.MaxSpeed, car.No2);
        // Each tuple is (seconds to advance, max speed above base, No2 above base). Together they
        // show the speed bonus at 30 after the first wait, dropping 5 per 1.5 s tick to 20, then
        // reaching 10 and staying there. The pump adds 5 No2 per 3 s tick and nothing before its
        // first tick.
        foreach (var (wait, faster, more) in new[] { (4.1, 30, 0), (1.5, 25, 0), (1.5, 20, 5), (3, 10, 10), (2, 10, 10) })
        {
            game.Seconds(wait);
            Assert.Equal(speed + faster, car.MaxSpeed);
            Assert.Equal(no2 + more, car.No2, 3);
        }

        // Finishing the race stops the pump's timer.
        Layouts.Cross(map, 1, 2, 3, 1);
        Assert.True(pump.IsStopped());
        // In the replay no part acts: after 8 s the max speed is back at base and the pump stays
        // stopped.
        Game.Press(map.GetChildren().OfType<FinishGame>().Single(), "_on_replay_pressed");
        game.Seconds(8);
        Assert.Equal(speed, car.MaxSpeed);
        Assert.True(pump.IsStopped());

        // With No2Fire alone, the car starts the race below capacity and is full by 4.1 s.
        parts.Clear();
        parts.Add(PartCode.No2Fire);
        Again<Map5>(game);
        Assert.True(Car.No2 < Car.No2Capacity);
        game.Seconds(4.1);
        Assert.Equal(Car.No2Capacity, Car.No2);
        Game.NoErrors();
    }
}
