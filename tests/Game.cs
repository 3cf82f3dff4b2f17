using System;
using System.IO;
using System.Linq;
using Godot;
using play_car.preform.ui.msg_tips;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace play_car.tests;

/// <summary>
/// A fresh game booted through StandIn.Boot, with its own user folder, stepped frame by frame as the
/// engine would (physics, then process).
/// </summary>
public sealed class Game : IDisposable
{
    public const double Delta = 1.0 / 60.0;

    public static readonly string ProjectDir = FindProject();

    public readonly string DataHome;
    public readonly SceneTree Tree;

    public Game(string os = null, string scene = null, string dataHome = null, Action beforeBoot = null)
    {
        DataHome = dataHome ?? Path.Combine(Path.GetTempPath(), "play_car_tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        beforeBoot?.Invoke();
        Tree = StandIn.Boot(ProjectDir, scene, os);
        // GlobalAudio's scene holds a stream in each of its players.
        foreach (var player in Tree.Root.GetNode("GlobalAudio").GetChildren().OfType<AudioStreamPlayer2D>())
        {
            player.Stream = new AudioStream();
        }
    }

    public string UserDir => ProjectSettings.GlobalizePath("user://");

    public Node Scene => Tree.CurrentScene;

    public T Node<T>(string path) where T : class => Tree.Root.GetNode<T>(path);

    public TapTapGodot TapTap => Node<TapTapGodot>("/root/TapTap");

    /// <summary>The texts of the tips on screen, oldest first.</summary>
    public string[] Tips() => Get<VBoxContainer>(Node<MsgTips>("/root/GlobalManager/MsgTips"), "_vbox").GetChildren()
        .Select(t => Get<Label>(t, "_label").Text).ToArray();

    public void Frames(int count = 1)
    {
        for (var i = 0; i < count; i++)
        {
            Tree._PhysicsProcess(Delta);
            Tree._Process(Delta);
        }
    }

    public void Seconds(double seconds) => Frames((int)Math.Ceiling(seconds / Delta));

    /// <summary>A press, as the engine does it when the scene's button fires.</summary>
    public static void Press(GodotObject node, string handler, params Variant[] args) => node.Call(handler, args);

    public static InputEventAction Click => new() { Action = "click", Pressed = true };

    /// <summary>Reads a scene member the way the engine's inspector would (exported nodes are private).</summary>
    public static T Get<T>(GodotObject node, string member) => (T)node.Get(member).Obj;

    /// <summary>Waits for the game's background work (Task.Run, HTTP) to reach a state.</summary>
    public static void Until(Func<bool> done)
    {
        var end = DateTime.UtcNow.AddSeconds(10);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            System.Threading.Thread.Sleep(20);
        }
    }

    /// <summary>Checks no callback of the game threw while the engine ran it.</summary>
    public static void NoErrors() => Assert.Empty(StandIn.Errors);

    private static string FindProject()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var candidate = Path.Combine(dir.FullName, "src", "project.godot");
            if (File.Exists(candidate))
            {
                return Path.GetDirectoryName(candidate);
            }
        }

        throw new DirectoryNotFoundException("src/project.godot not found above the test folder");
    }

    public void Dispose()
    {
        try
        {
            Directory.Delete(DataHome, true);
        }
        catch (IOException)
        {
        }
    }
}
