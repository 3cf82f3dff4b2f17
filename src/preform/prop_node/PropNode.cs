/*
 * Holds a MultiplayerSpawner. AddSpawner stores it and adds it as a child, and GetSpawner returns
 * it, which is null before that.
 */
using Godot;

namespace play_car.preform.prop_node;
public partial class PropNode : Node2D
{
    private MultiplayerSpawner _spawner;
    public void AddSpawner(MultiplayerSpawner spawner)
    {
        _spawner = spawner;
        AddChild(_spawner);
    }

    public MultiplayerSpawner GetSpawner()
    {
        return _spawner;
    }
}
