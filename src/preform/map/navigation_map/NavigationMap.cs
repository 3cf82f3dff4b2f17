/*
 * Minimap overlay that redraws the player car and ghost cars onto a SubViewport every frame by
 * dividing their world positions by a shared scale. InitData must run first, since until a car is
 * set _Process returns without doing anything. InitGhostCar then supplies the ghost list and
 * creates one marker instance from the tag scene for each ghost.
 */
using System.Collections.Generic;
using Godot;
using play_car.preform.car;
using play_car.preform.car.ghost_car;

namespace play_car.preform.map.navigation_map;

public partial class NavigationMap : CanvasLayer
{
    [Export] private Sprite2D _player;
    [Export] private Sprite2D _map;
    [Export] private SubViewport _sub;

    private BaseCars _car;
    private List<Sprite2D> _tags = [];
    private float _scale = 1f;
    private List<GhostCar> _ghostCars;
    private PackedScene _scene = GD.Load<PackedScene>("res://preform/map/navigation_map/GhostTag.tscn");

    public void InitData(BaseCars car, float scale, string path)
    {
        _car = car;
        _scale = scale;
        // path is a resource path, loaded here as the minimap background texture.
        _map.Texture = GD.Load<Texture2D>(path);
    }

    /// <summary>
    /// One tag is made per ghost, so _tags[i] always pairs with ghostCars[i] by index. Old tags are
    /// freed first so a repeated call leaves no stale markers.
    /// </summary>
    public void InitGhostCar(List<GhostCar> ghostCars)
    {
        _ghostCars = ghostCars;
        foreach (var sprite2D in _tags)
        {
            sprite2D.QueueFree();
        }

        _tags.Clear();
        for (int i = ghostCars.Count - 1; i >= 0; --i)
        {
            var tag = _scene.Instantiate<Sprite2D>();
            _tags.Add(tag);
            _sub.AddChild(tag);
        }
    }

    public override void _Process(double delta)
    {
        base._Process(delta);

        if (_car == null)
        {
            return;
        }

        // World to minimap conversion: a car at (800, 400) with scale 4 is drawn at (200, 100).
        _player.Position = _car.Position / _scale;
        if (_ghostCars.Count != 0)
        {
            for (int i = 0; i < _ghostCars.Count; i++)
            {
                // Ghosts already freed are skipped, so their tag stays at its last minimap
                // position instead of reading a disposed node.
                if (IsInstanceValid(_ghostCars[i]))
                {
                    _tags[i].Position = _ghostCars[i].Position / _scale;
                }
            }
        }
    }
}
