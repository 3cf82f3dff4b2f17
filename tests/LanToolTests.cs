/*
 * Plays LAN multiplayer between two scene trees in one process: the test's own Game and a Peer
 * that holds a second tree with its own global nodes and lobby, stepped frame by frame alongside
 * it. Peer.Run points GlobalManager's ObjectNode and RpcMessageNode at the peer's nodes for the
 * length of each call, so code run for the peer finds its own nodes, and puts the host's back even
 * when the call throws. The remaining tests build the car-stacking, steering-wheel and brake-tool
 * scenes in code and pack them with Layouts.Pack. They then drive those scenes with clicks,
 * touches, gravity and frames and check sprites, flags, speed read-outs and camera motion.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Godot;
using play_car.global_node;
using play_car.preform.car;
using play_car.preform.car.game_camera;
using play_car.preform.car.stack;
using play_car.preform.car.test_car;
using play_car.preform.map.info_panel.speed_bar;
using play_car.preform.server;
using play_car.preform.server.room_address;
using play_car.preform.sprite_stack;
using play_car.preform.steering_wheel;
using play_car.preform.steering_wheel.opt_button;
using play_car.preform.steering_wheel.wheel;
using play_car.preform.ui.brake_tool;
using play_car.vo;
using Xunit;

namespace play_car.tests;

/// <summary>Jobs 20 and 21: the LAN room and the tool scenes.</summary>
public class LanToolTests
{
    private const string Lobby = "res://preform/server/ServerPage.tscn";
    /// <summary>
    /// The multiplayer car spawner sits at this path on both trees; the tests look for the spawned
    /// cars under it.
    /// </summary>
    private const string Cars = "/root/GlobalGameObject/PropNode/CarsNode";

    /// <summary>
    /// The other player's game: a second tree holding the nodes its RPCs reach and its lobby. In its
    /// own process the game's statics would point at its own nodes, so they do while it runs.
    /// </summary>
    private sealed class Peer
    {
        /// <summary>
        /// A fresh SceneTree, separate from the Game's; nothing steps it but Frames.
        /// </summary>
        public readonly SceneTree Tree = new();
        public readonly ServerPage Page;
        private readonly GlobalGameObject _objects = new() { Name = "GlobalGameObject" };
        private readonly RpcMessage _rpc = new() { Name = "RpcMessage" };

        /// <summary>
        /// The lobby is built inside Run, and after the global nodes, so anything it reads from
        /// GlobalManager while entering the tree resolves to this peer's nodes.
        /// </summary>
        public Peer() => Page = Run(() =>
        {
            Tree.Root.AddChild(_objects);
            Tree.Root.AddChild(_rpc);
            var page = GD.Load<PackedScene>(Lobby).Instantiate<ServerPage>();
            Tree.Root.AddChild(page);
            return page;
        });

        public T Run<T>(Func<T> action)
        {
            // The current statics are saved first so that the finally restores them, even after a
            // nested or failing call.
            var (objects, rpc) = (GlobalManager.ObjectNode, GlobalManager.RpcMessageNode);
            (GlobalManager.ObjectNode, GlobalManager.RpcMessageNode) = (_objects, _rpc);
            try
            {
                return action();
            }
            finally
            {
                (GlobalManager.ObjectNode, GlobalManager.RpcMessageNode) = (objects, rpc);
            }
        }

        /// <summary>
        /// This wraps an Action into the Func overload; the returned 0 is discarded.
        /// </summary>
        public void Run(Action action) => Run(() =>
        {
            action();
            return 0;
        });

        public void Press(string handler) => Run(() => Game.Press(Page, handler));

        /// <summary>Frames of both games, side by side.</summary>
        public void Frames(Game game, int count = 1)
        {
            // Each round steps the host one frame first, then the peer with physics before process
            // and the same Delta, all under the peer's statics.
            for (var i = 0; i < count; i++)
            {
                game.Frames();
                Run(() =>
                {
                    Tree._PhysicsProcess(Game.Delta);
                    Tree._Process(Game.Delta);
                });
            }
        }

        /// <summary>
        /// This is the peer's multiplayer id, which names its car Player_&lt;id&gt; on both trees.
        /// </summary>
        public int Id => Tree.GetMultiplayer().GetUniqueId();
    }

    private static string Tips(ServerPage page) => Game.Get<Label>(page, "_tipsLabel").Text;

    /// <summary>What the game prints, to its output and its errors, while action runs.</summary>
    private static string Printed(Action action)
    {
        // Both streams go to one writer, so output and errors come back interleaved in the order
        // written; the finally restores the console even when action throws.
        var (output, error) = (Console.Out, Console.Error);
        var log = new StringWriter();
        Console.SetOut(log);
        Console.SetError(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(output);
            Console.SetError(error);
        }

        return log.ToString();
    }

    private static int CreateRoom(ServerPage page)
    {
        Game.Press(page, "_on_create_room_pressed");
        // The port is read from the tips label, which must read 房间: followed by a dotted IPv4
        // address, a colon and digits. The group holds only the port; a label that does not match
        // leaves it empty, and int.Parse then throws.
        return int.Parse(Regex.Match(Tips(page), @"^房间: \d+\.\d+\.\d+\.\d+:(\d+)$").Groups[1].Value);
    }

    [Fact]
    public void CreateRoomJoinAndReadySpawnACarPerPlayerAndBegin()
    {
        using var game = new Game(scene: Lobby);
        Layouts.Cars();
        var host = (ServerPage)game.Scene;
        var port = CreateRoom(host);
        // The room port is expected within 20000 to 40000.
        Assert.InRange(port, 20000, 40000);
        // Once the room exists, the create and join buttons hide and the ready button shows.
        Assert.False(Game.Get<VBoxContainer>(host, "_buttons").Visible);
        Assert.True(Game.Get<Button>(host, "_readyButton").Visible);

        // The host is ready before anyone joins.
        Game.Press(host, "_on_ready_button_pressed");
        // Being ready before anyone joins leaves the lobby up.
        Assert.True(host.Visible);

        // The room's port at an address that is not this machine's reaches no room.
        var other = new Peer();
        var address = Game.Get<TextEdit>(other.Page, "_address");
        address.Text = $"203.0.113.50:{port}";
        other.Press("_on_join_room_pressed");
        // Two rounds of frames let the failed connection report. Afterwards the peer's buttons are
        // back and the host has not even made the spawner at Cars.
        Assert.Contains("连接服务器失败", Printed(() => other.Frames(game, 2)));
        Assert.True(Game.Get<VBoxContainer>(other.Page, "_buttons").Visible);
        Assert.Null(game.Tree.Root.GetNodeOrNull(Cars));

        address.Text = $"127.0.0.1:{port}";
        other.Press("_on_join_room_pressed");
        other.Frames(game, 2);
        Assert.Equal("加入房间成功", Tips(other.Page));
        Assert.True(Game.Get<Button>(other.Page, "_readyButton").Visible);
        // Both trees now hold the spawner, but no car has been spawned yet.
        var hostCars = game.Node<MultiplayerSpawner>(Cars);
        var otherCars = other.Tree.Root.GetNode<MultiplayerSpawner>(Cars);
        Assert.Empty(hostCars.GetChildren());

        // The joined player's ready reaches the host, which spawns a car per player and begins.
        other.Press("_on_ready_button_pressed");
        other.Frames(game, 2);
        // Player_1 is the host, since Godot's high-level multiplayer always gives the server peer
        // id 1; the joined car is named by its own id, and both trees list the cars in the same
        // order.
        var names = new[] { "Player_1", $"Player_{other.Id}" };
        Assert.Equal(names, hostCars.GetChildren().Select(n => (string)n.Name));
        Assert.Equal(names, otherCars.GetChildren().Select(n => (string)n.Name));
        Assert.False(host.Visible);
        Assert.False(other.Page.Visible);

        // Each side steers only its own car.
        Assert.Equal(new[] { true, false }, hostCars.GetChildren().Select(c => ((BaseCars)c).SteeringWheel != null));
        Assert.Equal(new[] { false, true }, otherCars.GetChildren().Select(c => ((BaseCars)c).SteeringWheel != null));
        // Ten more rounds run the synced race, so errors raised later still fail NoErrors.
        other.Frames(game, 10);
        Game.NoErrors();
    }

    /// <summary>
    /// Each case is an address and the exact refusal printed: blank text, no port, an IP with a 300
    /// octet written with a full-width colon, and port 70000, above the 65535 a port can hold. The
    /// third refusal being the IP one shows that the full-width colon gets past the format check.
    /// </summary>
    [Theory]
    [InlineData(" ", "地址为空")]
    [InlineData("127.0.0.1", "地址格式错误")]
    [InlineData("300.0.0.1：8080", "IP格式错误")]
    [InlineData("127.0.0.1:70000", "端口错误")]
    public void JoinBoxRefusesABadAddressBeforeConnecting(string address, string refusal)
    {
        using var game = new Game(scene: Lobby);
        var page = (ServerPage)game.Scene;
        Game.Get<TextEdit>(page, "_address").Text = address;
        // The refusal and its newline must be the only output, so nothing else prints before the
        // check stops the join.
        Assert.Equal(refusal + "\n", Printed(() => Game.Press(page, "_on_join_room_pressed")));
        // No MultiplayerPeer is made, so no connection was tried.
        Assert.Null(page.Multiplayer.MultiplayerPeer);
        Assert.True(Game.Get<VBoxContainer>(page, "_buttons").Visible);
        Game.NoErrors();
    }

    /// <summary>
    /// The test runs with the row inside the lobby and with the row as the whole scene; here the
    /// peer hosts and the test's game joins through the row.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ARoomRowJoinsOnceAndTheGameWaitsForEveryReady(bool inLobby)
    {
        const string Row = "res://preform/server/room_address/RoomAddress.tscn";
        using var game = new Game(scene: inLobby ? Lobby : Row);
        Layouts.Cars();
        // In the lobby case the row is instantiated and put under the lobby's buttons; otherwise
        // the scene is the row itself and page stays null.
        var row = game.Scene as RoomAddress ?? GD.Load<PackedScene>(Row).Instantiate<RoomAddress>();
        var page = game.Scene as ServerPage;
        if (page != null)
        {
            Game.Get<VBoxContainer>(page, "_buttons").AddChild(row);
        }

        var other = new Peer();
        var port = other.Run(() => CreateRoom(other.Page));
        // The first press aims at an address with no room and the second at the loopback address,
        // so the row is pressed twice.
        row.SetAddress($"203.0.113.50:{port}");
        Game.Press(row, "_on_button_pressed");
        other.Frames(game, 2);
        row.SetAddress($"127.0.0.1:{port}");
        Game.Press(row, "_on_button_pressed");
        // The second press leaves a peer set on the row's Multiplayer.
        Assert.NotNull(row.Multiplayer.MultiplayerPeer);
        other.Frames(game, 2);
        // However often the row was pressed, and though a lobby hears the connection too, the host
        // gets one join and makes one spawner.
        Assert.Single(game.Tree.Root.GetNode("GlobalGameObject/PropNode").GetChildren().OfType<MultiplayerSpawner>());
        Assert.Single(other.Tree.Root.GetNode("GlobalGameObject/PropNode").GetChildren().OfType<MultiplayerSpawner>());
        // The row-only case stops here, since it has no lobby with a ready button.
        if (page == null)
        {
            Game.NoErrors();
            return;
        }

        Assert.Equal("加入房间成功", Tips(page));

        // The host's ready alone does not begin the game; the joined player's ready does.
        other.Press("_on_ready_button_pressed");
        other.Frames(game, 2);
        // The peer hosts here, so its ready alone spawns no car and leaves its lobby up.
        Assert.Empty(other.Tree.Root.GetNode(Cars).GetChildren());
        Assert.True(other.Page.Visible);
        // The joiner's ready completes the pair: two cars spawn on each tree and the joiner's
        // lobby hides.
        Game.Press(page, "_on_ready_button_pressed");
        other.Frames(game, 2);
        Assert.Equal(2, game.Node<Node>(Cars).GetChildCount());
        Assert.Equal(2, other.Tree.Root.GetNode(Cars).GetChildCount());
        Assert.False(page.Visible);
        Game.NoErrors();
    }

    /// <summary>A folder of .png slices (a PNG header of the given width) with their .import sidecars.</summary>
    private static string Slices(Game game, params (string Name, int Width)[] files)
    {
        var dir = Path.Combine(game.DataHome, "slices");
        Directory.CreateDirectory(dir);
        foreach (var (name, width) in files)
        {
            // Only the width varies, and (byte)width keeps just its low 8 bits, so widths must be
            // under 256; the tests use 32 and 128.
            var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, (byte)width, 0, 0, 0, 32 };
            File.WriteAllBytes(Path.Combine(dir, name), png);
            File.WriteAllText(Path.Combine(dir, name + ".import"), "");
        }

        return dir;
    }

    [Fact]
    public void TestCarStacksTheFolderSlicesInNumberOrder()
    {
        using var game = new Game();
        var dir = Slices(game, ("car_10.png", 32), ("top.png", 32), ("car_2.png", 32), ("car_1.png", 32));
        // 9.png copies top.png's bytes but gets no .import file, and the expected list leaves it
        // out.
        File.WriteAllBytes(Path.Combine(dir, "9.png"), File.ReadAllBytes(Path.Combine(dir, "top.png")));
        var layout = new TestCar();
        // _path and _rotation are set here as the scene file would set them.
        layout.Set("_path", dir);
        layout.Set("_rotation", 0.5f);
        Layouts.Pack(layout, "res://preform/car/test_car/TestCar.tscn");
        game.Tree.ChangeSceneToFile("res://preform/car/test_car/TestCar.tscn");
        game.Frames();

        var sprites = game.Scene.GetChildren().Cast<Sprite2D>().ToList();
        // Number order puts car_2 before car_10, unlike plain string order, and top, the name
        // without a number, comes last.
        Assert.Equal(new[] { "car_1", "car_2", "car_10", "top" }, sprites.Select(s => Path.GetFileNameWithoutExtension(s.Texture.ResourcePath)));
        // Each slice sits 1 px above the one before it: 0, -1, -2, -3.
        Assert.Equal(new[] { 0f, -1f, -2f, -3f }, sprites.Select(s => s.Position.Y));
        Assert.All(sprites, s => Assert.Equal(0.5f, s.Rotation));
        Game.NoErrors();
    }

    [Fact]
    public void CarSpritesSpinsItsStackWhoseLayersStepTheirFrames()
    {
        using var game = new Game();
        var layout = new CarSprites();
        var slices = new SpriteStack { Name = "SpriteStack" };
        // Slice 0 is 128 wide and slice 1 is 32, both 32 high. The frames 0 to 3 seen below match
        // the wide slice cut into four, while the narrow one stays on frame 0.
        slices.Set("ResourcePath", Slices(game, ("0.png", 128), ("1.png", 32)));
        layout.AddChild(slices);
        layout.Set("_spriteStack", slices);
        Layouts.Pack(layout, "res://preform/car/stack/CarSprites.tscn");
        game.Tree.ChangeSceneToFile("res://preform/car/stack/CarSprites.tscn");
        game.Frames();
        var stack = Game.Get<SpriteStack>(game.Scene, "_spriteStack");
        var (animated, still) = (stack.GetSprites()[0], stack.GetSprites()[1]);
        var frames = new System.Collections.Generic.List<int>();
        // frames[k] holds the frame after k + 2 ticks, counting the tick before the loop.
        for (var i = 0; i < 60; i++)
        {
            game.Frames();
            frames.Add(animated.Frame);
        }

        // Samples 13 ticks apart step through 0, 1, 2 and 3, then wrap to 0.
        Assert.Equal(new[] { 0, 1, 2, 3, 0 }, new[] { 6, 19, 32, 45, 58 }.Select(i => frames[i - 1]));
        // After 61 ticks the stack has turned to rotation 1.
        Assert.Equal(1f, stack.StackRotation, 1e-4f);
        Assert.Equal(0, still.Frame);
        Game.NoErrors();
    }

    [Fact]
    public void JumpCarJumpsOnClickAndNotInTheAir()
    {
        using var game = new Game(scene: "res://preform/car/test_car/JumpCar.tscn");
        var stack = Game.Get<SpriteStack>(game.Scene, "_spriteStack");
        var shadow = Game.Get<Sprite2D>(game.Scene, "_shadowSprite");
        // The shadow starts hidden, so seeing it shown proves the jump began.
        shadow.Hide();
        Input.ParseInputEvent(Game.Click);
        game.Frames(10);
        Assert.True(stack.Position.Y < -10);
        Assert.True(shadow.Visible);
        // In mid-air the shadow shrinks to between 0.6 and 0.95 of its size.
        Assert.InRange(shadow.Scale.X, 0.6f, 0.95f);
        // A second click 10 frames in comes while the car is airborne. 34 frames later the car
        // must be down, with the stack at zero and the shadow at full scale and hidden.
        Input.ParseInputEvent(Game.Click);
        game.Frames(34);
        Assert.Equal(Vector2.Zero, stack.Position);
        Assert.Equal(Vector2.One, shadow.Scale);
        Assert.False(shadow.Visible);
        Game.NoErrors();
    }

    /// <summary>
    /// The GuiInput is emitted straight at the control, bypassing Godot's input routing, so hit
    /// tests and visibility play no part.
    /// </summary>
    private static void Touch(Control area, bool pressed) =>
        area.EmitSignal(Control.SignalName.GuiInput, new InputEventScreenTouch { Pressed = pressed });

    [Fact]
    public void SteeringWheelShowsTheSavedSchemeAndTakesTouchesAndButtons()
    {
        using var game = new Game();
        const uint persist = (uint)GodotObject.ConnectFlags.Persist;
        var layout = new SteeringWheel();
        var opts = new Control[3];
        for (var i = 0; i < 3; i++)
        {
            // Opt1 to Opt3 are the three schemes, each also stored in its _optN field.
            layout.AddChild(opts[i] = new Control { Name = $"Opt{i + 1}" });
            layout.Set($"_opt{i + 1}", opts[i]);
        }

        foreach (var side in new[] { "left", "right" })
        {
            var area = new Control { Name = side };
            opts[0].AddChild(area);
            // Scheme 1 has left and right touch areas wired to the wheel's matching _gui_input
            // handlers.
            area.Connect(Control.SignalName.GuiInput, new Callable(layout, $"_on_{side}_gui_input"), persist);
        }

        foreach (var button in new[] { "left", "right", "no2" })
        {
            var node = new No2Button { Name = button };
            opts[1].AddChild(node);
            // Scheme 2 has three No2Buttons; each handles its own GuiInput and passes
            // ButtonPressed to the wheel's matching handler.
            node.Connect(Control.SignalName.GuiInput, new Callable(node, "_on_gui_input"), persist);
            node.Connect(No2Button.SignalName.ButtonPressed, new Callable(layout, $"_on_{button}_button_pressed"), persist);
        }

        Layouts.Pack(layout, "res://preform/steering_wheel/SteeringWheel.tscn");
        foreach (var scheme in new[] { 1, 2, 3 })
        {
            // For OptType n, only Opt n is visible after the scene loads.
            UserResource.OptType = scheme;
            game.Tree.ChangeSceneToFile("res://preform/steering_wheel/SteeringWheel.tscn");
            game.Frames();
            Assert.Equal(new[] { 1, 2, 3 }.Select(i => i == scheme), new[] { 1, 2, 3 }.Select(i => game.Scene.GetNode<Control>($"Opt{i}").Visible));
        }

        // The scene is left on scheme 3, yet emitted signals still reach the handlers in Opt1 and
        // Opt2, since hidden controls do not block them.
        var wheel = (SteeringWheel)game.Scene;
        bool[] Flags() => new[] { wheel.IsLeft, wheel.IsRight, wheel.IsNo2 };
        // Left and right hold independently: touching both sets both flags, and releasing each
        // clears it.
        Touch(wheel.GetNode<Control>("Opt1/left"), true);
        Assert.Equal(new[] { true, false, false }, Flags());
        Touch(wheel.GetNode<Control>("Opt1/right"), true);
        Assert.Equal(new[] { true, true, false }, Flags());
        Touch(wheel.GetNode<Control>("Opt1/left"), false);
        Touch(wheel.GetNode<Control>("Opt1/right"), false);
        Assert.Equal(new[] { false, false, false }, Flags());

        var no2 = wheel.GetNode<No2Button>("Opt2/no2");
        // Holding no2 sets IsNo2 and swaps the button's _up image for _down; releasing swaps the
        // images back and clears IsNo2 while right stays held.
        Touch(no2, true);
        Touch(wheel.GetNode<Control>("Opt2/right"), true);
        Assert.Equal(new[] { false, true, true }, Flags());
        Assert.False(Game.Get<TextureRect>(no2, "_up").Visible);
        Assert.True(Game.Get<TextureRect>(no2, "_down").Visible);
        Touch(no2, false);
        Touch(wheel.GetNode<Control>("Opt2/left"), true);
        Assert.Equal(new[] { true, true, false }, Flags());
        Assert.True(Game.Get<TextureRect>(no2, "_up").Visible);
        Assert.False(Game.Get<TextureRect>(no2, "_down").Visible);
        Game.NoErrors();
    }

    [Fact]
    public void TiltTurnsTheWheelAndFillsTheBrakeBar()
    {
        using var game = new Game(scene: "res://preform/steering_wheel/SteeringWheel.tscn");
        var steering = (SteeringWheel)game.Scene;
        var wheel = Game.Get<Wheel>(steering, "_wheel");
        var brake = GD.Load<PackedScene>("res://preform/ui/brake_tool/BrakeTool.tscn").Instantiate<BrakeTool>();
        steering.AddChild(brake);
        (float X, float Y, float Angle, float Brake)[] cases = { (1.25f, -4, 45, 50), (0.04f, -2, 0, 100), (-9, -6, -90, 0) };
        // Each case is gravity x and y, then the wheel angle and brake bar expected after 3 s. The
        // angle is steering times 180, so 45° means 0.25 and -90° means -0.5. The bar values 50,
        // 100 and 0 for y -4, -2 and -6 fall on a line of 25 per unit of y.
        foreach (var (x, y, angle, bar) in cases)
        {
            Input.StandInSetGravity(new Vector3(x, y, 0));
            game.Seconds(3);
            Assert.Equal(angle, wheel.RotationDegrees, 1e-3f);
            Assert.Equal(bar, brake.GetValue(), 1e-3f);
        }

        Input.StandInSetGravity(new Vector3(1.25f, 0, 0));
        game.Seconds(3);
        Assert.Equal(0.25f, steering.GetSteering(), 1e-3f);
        // Swinging the tilt to x -9 for one frame moves steering 8/60 of the 0.75 gap from 0.25
        // toward -0.5: 0.25 - 0.1 = 0.15.
        Input.StandInSetGravity(new Vector3(-9, 0, 0));
        game.Frames();
        Assert.Equal(0.25f - 0.75f * 8 / 60, steering.GetSteering(), 1e-3f);
        // The drawn wheel shows the eased angle that steers, not the tilt's target.
        Assert.Equal(steering.GetSteering() * 180, wheel.RotationDegrees, 1e-3f);
        Game.NoErrors();
    }

    [Fact]
    public void SpeedBarReadsThePlayerCarAndTheCameraFollowsZoomsAndShakes()
    {
        using var game = new Game();
        Layouts.Cars();
        var bar = GD.Load<PackedScene>("res://preform/map/info_panel/speed_bar/SpeedBar.tscn").Instantiate<SpeedBar>();
        game.Scene.AddChild(bar);
        var car = GD.Load<PackedScene>(CarsData.AllCars[CarCodes.Yellow].CarNodePath).Instantiate<BaseCars>();
        game.Scene.AddChild(car);
        // The speed bar reads GameDataNode.PlayerCar, so the car is assigned there.
        GlobalManager.GameDataNode.PlayerCar = car;
        car.Velocity = new Vector2(0, 130); // half of MaxSpeed 200 times No2Strength 1.3
        game.Frames();
        // Half the top speed puts the pointer at 155°, and the label shows 130.
        Assert.Equal(155, Game.Get<TextureRect>(bar, "_pointer").RotationDegrees, 1e-3f);
        Assert.Equal("130", Game.Get<Label>(bar, "_speedLabel").Text);

        var camera = GD.Load<PackedScene>("res://preform/car/game_camera/CarCamera.tscn").Instantiate<CarCamera>();
        var target = new Node2D { Position = new Vector2(600, -300) };
        game.Scene.AddChild(target);
        game.Scene.AddChild(camera);
        camera.InitFollow(target);
        camera.SetZoom(new Vector2(0.5f, 0.5f));
        // The limits are cut to whole pixels toward zero: 10.7 gives 10, -20.2 gives -20, right
        // 10.7 + 3000 = 3010.7 gives 3010, and bottom -20.2 + 2000 = 1979.8 gives 1979.
        camera.InitLimit(new Rect2(10.7f, -20.2f, 3000, 2000));
        Assert.Equal(new[] { 10, -20, 3010, 1979 }, new[] { camera.GetCamera.LimitLeft, camera.GetCamera.LimitTop, camera.GetCamera.LimitRight, camera.GetCamera.LimitBottom });
        var shake = Game.Get<CameraShake>(camera, "_shakeNode");
        camera.Shake(8);
        game.Frames();
        // One frame moves the camera 1/12 of the way to the target (600/12 = 50, -300/12 = -25),
        // and zoom moves from 1 toward 0.5 by 0.5/60.
        Assert.Equal(new Vector2(50, -25), camera.Position);
        Assert.Equal(1 - 0.5f / 60, camera.GetCamera.Zoom.X, 1e-4f);
        Assert.NotEqual(Vector2.Zero, shake.Position);
        // The bound 8 × 1.42 allows a shake offset up to the diagonal 8√2 ≈ 11.31.
        Assert.InRange(shake.Position.Length(), 0, 8 * 1.42f);
        // Five seconds later the camera has reached the target, the zoom is at 0.5 and the shake
        // has died out.
        game.Seconds(5);
        Assert.InRange((target.Position - camera.Position).Length(), 0, 1e-2f);
        Assert.Equal(0.5f, camera.GetCamera.Zoom.X, 1e-2f);
        Assert.InRange(shake.Position.Length(), 0, 1e-3f);
        Game.NoErrors();
    }
}
