// The engine's part and no more: boots the project through the stand-in engine as the godot binary
// would (godot --path src [res://Scene.tscn] [--quit-after N]) and runs 60 frames a second of game
// time, physics then process, until N frames or the game quits.
using System;
using System.Threading;
using Godot;

var path = ".";
string scene = null;
var quitAfter = -1;
for (var i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--path":
            path = args[++i];
            break;
        case "--quit-after":
            quitAfter = int.Parse(args[++i]);
            break;
        default:
            if (args[i].StartsWith("res://"))
            {
                scene = args[i];
            }

            break;
    }
}

const double delta = 1.0 / 60.0;
var tree = StandIn.Boot(path, scene);
for (var frame = 0; quitAfter < 0 || frame < quitAfter; frame++)
{
    if (tree._PhysicsProcess(delta) | tree._Process(delta))
    {
        break;
    }

    if (quitAfter < 0)
    {
        Thread.Sleep(TimeSpan.FromSeconds(delta));
    }
}

return tree.ExitCode;
