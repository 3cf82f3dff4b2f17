/*
 * Plays back a recorded lap as a half-transparent car. Init must run before the node enters the
 * tree, because _Ready reads the car code from the ghost data. _Ready picks that car's sprites, or
 * a default path and offset when the code is unknown. Each frame, _Process reads the race timer
 * and moves the car between the two recorded frames around that time. The _index cursor only moves
 * forward and goes back to zero when the game enters the Ready state.
 */
using System.Collections.Generic;
using Godot;
using play_car.global_node;
using play_car.preform.sprite_stack;
using play_car.preform.map.info_panel.race_timer;
using play_car.vo;
using play_car.vo.ghost;

namespace play_car.preform.car.ghost_car;

public partial class GhostCar : Node2D
{
    [Export]
    private SpriteStack _spriteStack;

    private GhostData _ghostData;
    private List<GhostFrame> _frames;
    private int _index = 0;
    private float _playTime = 0f;
    private RaceTimer _timer;

    public void Init(GhostData ghostData, RaceTimer timer)
    {
        _ghostData = ghostData;
        _frames = _ghostData.Frames;
        _timer = timer;
    }
    

    public override void _Ready()
    {
        base._Ready();

        var spritePath = "res://assets/images/cars/car_0/car/";
        var deltaX = 24f;
        var carData = CarsData.GetCarDataByCode(_ghostData.CarCode);
        if (carData != null)
        {
            spritePath = carData.SpritePath;
            deltaX = carData.DefaultX;
        }

        _spriteStack.Init(spritePath, deltaX);
        foreach (var sprite2d in _spriteStack.GetSprites())
        {
            // An alpha of 0.5 sets the ghost apart from real cars.
            sprite2d.Modulate = new Color(1, 1, 1, 0.5f);
        }
        
        GlobalManager.GameDataNode.Connect(GameData.SignalName.StartCar, Callable.From((long state, bool replay) =>
        {
            // Ready starts a new race, so the cursor rewinds to replay the lap from its first
            // frame.
            if ((GameState)state == GameState.Ready)
            {
                _index = 0;
            }
        }));
    }

    public override void _Process(double delta)
    {
        UpdateGhost(_timer.GetTime());
    }

    private void UpdateGhost(float gameTime)
    {
        // At least two frames are needed to form one segment to interpolate.
        if(_frames == null || _frames.Count < 2)
            return;

        // Before the first frame, the car holds the first position and leaves rotation as it is.
        if (gameTime <= _frames[0].Time)
        {
            GlobalPosition = _frames[0].GetPosition();
            return;
        }
        if (gameTime >= _frames[^1].Time)
        {
            GlobalPosition = _frames[^1].GetPosition();
            _spriteStack.SetRadian(_frames[^1].Rotation);
            return;
        }
        // The cursor stops at Count-2 so that _index+1 stays in range. With frame times 0, 1, 2
        // and a game time of 1.5, it moves from 0 to 1 and then stops, and t becomes 0.5.
        while (_index < _frames.Count - 2 && _frames[_index + 1].Time < gameTime)
        {
            _index++;
        }
        var f1 = _frames[_index];
        var f2 = _frames[_index + 1];
        var t = Mathf.InverseLerp(f1.Time, f2.Time, gameTime);
        GlobalPosition = f1.GetPosition().Lerp(f2.GetPosition(), t);
        // LerpAngle takes the shortest way around, so a wrap near ±π does not spin the car.
        var rotation = Mathf.LerpAngle(f1.Rotation, f2.Rotation, t);
        _spriteStack.SetRadian(rotation);
    }

    
}
