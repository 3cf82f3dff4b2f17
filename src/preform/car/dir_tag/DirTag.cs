/*
 * Rotates this node every frame to point at the map's TargetPoint, doing nothing until Init
 * supplies a map.
 */
using Godot;
using play_car.preform.map.map_0;

namespace play_car.preform.car.dir_tag;

public partial class DirTag : Node2D
{
    private Map0 _map;

    public void Init(Map0 map)
    {
        _map = map;
    }

    public override void _Process(double delta)
    {
        base._Process(delta);

        if (_map != null)
        {
            LookAt(_map.TargetPoint);
        }
    }
}
