using System;
using System.IO;
using System.Linq;
using Godot;
using play_car.global_node;
using play_car.preform.car;
using play_car.preform.car.smoke;
using play_car.preform.map;
using play_car.preform.map.map_prop.fireworks;
using play_car.preform.map.map_prop.traffic_light;
using play_car.preform.sprite_stack;
using play_car.scene.map_list.min_map;
using play_car.vo;
using play_car.vo.user_data;

namespace play_car.tests;

/// <summary>
/// The layouts the race code looks up by path, built from the project's own classes as their scenes
/// would hold them and packed under the scenes' paths (scenes are not written). Pack them after the
/// game boots, since a boot empties the resource cache.
/// </summary>
public static class Layouts
{
    /// <summary>Packs a layout under a scene path, its root named after the scene.</summary>
    public static void Pack(Node root, string path)
    {
        root.Name = Path.GetFileNameWithoutExtension(path);
        var packed = new PackedScene();
        packed.Pack(root);
        packed.TakeOverPath(path);
    }

    /// <summary>The MapsData entry whose scene is the map class.</summary>
    public static MapData Data(Type map) => MapsData.AllMaps.Values.Single(m => Path.GetFileNameWithoutExtension(m.MapPath) == map.Name);

    /// <summary>Every car of the catalogue: the car class with its SpriteStack, collision shape, markers and smoke.</summary>
    public static void Cars()
    {
        foreach (var data in CarsData.AllCars.Values)
        {
            var stem = Path.GetFileNameWithoutExtension(data.CarNodePath);
            var type = typeof(BaseCars).Assembly.GetTypes()
                .Single(t => t.Name == stem && typeof(BaseCars).IsAssignableFrom(t));
            var car = (BaseCars)Activator.CreateInstance(type);
            var stack = new SpriteStack { Name = "SpriteStack" };
            var shape = new CollisionShape2D { Name = "CollisionShape2D" };
            car.AddChild(stack);
            car.AddChild(shape);
            stack.Set("_collisionShape", shape);
            shape.AddChild(new Marker2D { Name = "L", Position = new Vector2(-12, -8) });
            shape.AddChild(new Marker2D { Name = "R", Position = new Vector2(-12, 8) });
            shape.AddChild(new CarSmoke { Name = "LSmoke" });
            shape.AddChild(new CarSmoke { Name = "RSmoke" });
            Pack(car, data.CarNodePath);
        }
    }

    /// <summary>
    /// A map of class T at its MapsData path: StartPos, a TrafficLight whose timer's timeout reaches
    /// _on_timer_timeout, CheckPoint holding Area2Ds named 1..checkpoints, and Prop with Fireworks.
    /// </summary>
    public static T Map<T>(int checkpoints = 3, Action<T> extra = null) where T : BaseMap, new()
    {
        var map = new T();
        map.AddChild(new Marker2D { Name = "StartPos", Position = new Vector2(100, 200), RotationDegrees = 90 });
        var light = new TrafficLight { Name = "TrafficLight" };
        var timer = new Timer { Name = "Timer", WaitTime = 1 };
        light.AddChild(timer);
        light.Set("_timer", timer);
        timer.Connect(Timer.SignalName.Timeout, new Callable(light, "_on_timer_timeout"), (uint)GodotObject.ConnectFlags.Persist);
        map.AddChild(light);
        var checkPoint = new Node2D { Name = "CheckPoint" };
        for (var i = 1; i <= checkpoints; i++)
        {
            checkPoint.AddChild(new Area2D { Name = i.ToString(), Position = new Vector2(100 * i, 0) });
        }

        map.AddChild(checkPoint);
        var prop = new Node2D { Name = "Prop" };
        prop.AddChild(new Fireworks { Name = "Fireworks" });
        map.AddChild(prop);
        extra?.Invoke(map);
        Pack(map, Data(typeof(T)).MapPath);
        return map;
    }

    /// <summary>
    /// Packs the cars and map T (with extra), then from the main menu chooses T in MapList and the
    /// first car in CarList and presses start, as a player does.
    /// </summary>
    public static T Race<T>(Game game, Action<T> extra = null) where T : BaseMap, new()
    {
        Cars();
        Map(3, extra);
        var code = Data(typeof(T)).MapCode;
        GlobalManager.ResourceNode.GetUserData().UnlockMaps.Add(code);
        Game.Press(game.Scene, "_on_start_game_pressed");
        game.Frames();
        var tile = Game.Get<Node>(game.Scene, "_box").GetChildren().OfType<MinMap>().Single(m => m.Data.MapCode == code);
        Game.Press(tile, "_on_gui_input", Game.Click);
        Game.Press(game.Scene, "_on_select_map_pressed");
        game.Frames();
        Game.Press(Game.Get<Node>(game.Scene, "_carInfo"), "_on_start_game_pressed");
        game.Frames();
        return game.Scene.GetChildren().OfType<T>().Single();
    }

    /// <summary>Plays the physics engine: the player's car enters these checkpoints of the map in turn.</summary>
    public static void Cross(Node map, params int[] checkpoints)
    {
        foreach (var point in checkpoints)
        {
            map.GetNode($"CheckPoint/{point}").EmitSignal(Area2D.SignalName.BodyEntered, GlobalManager.GameDataNode.PlayerCar);
        }
    }
}
