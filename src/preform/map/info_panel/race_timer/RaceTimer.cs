/*
 * A label that counts elapsed race time each frame, shows it as text, and ends the game once an
 * optional time limit is reached. It starts and stops on the game-state signal connected when the
 * node is ready. Callers can also reset, read or set the time directly.
 */
using Godot;
using play_car.util;

namespace play_car.preform.map.info_panel.race_timer;

public partial class RaceTimer : Godot.Label
{
    private double _elapsedTime;
    private bool _running = false;
    private float _maxTime = 0;

    public void Init(float maxTime)
    {
        _maxTime = maxTime;
    }

    public override void _Ready()
    {
        base._Ready();
        // The timer only starts and stops through this connection.
        global_node.GlobalManager.GameDataNode.Connect(global_node.GameData.SignalName.StartCar,
            new Callable(this, nameof(ConnectGameState)));
    }

    private void ConnectGameState(long state, bool replay)
    {
        // The state arrives as a long. States other than Start and Over leave the timer unchanged.
        var gameState = (global_node.GameState)state;
        switch (gameState)
        {
            case global_node.GameState.Start:
                StartTimer();
                break;
            case global_node.GameState.Over:
                StopTimer();
                break;
        }
    }

    public override void _Process(double delta)
    {
        if (_running)
        {
            _elapsedTime += (float)delta;
            Text = StringUtil.TaskTimeToString(_elapsedTime);
            // A limit of 0 turns this check off. With a limit of 90, game over is requested once
            // elapsed time reaches 90.
            if (_maxTime > 0 && _elapsedTime >= _maxTime)
            {
                global_node.GlobalManager.GameDataNode.StateCarHandler(global_node.GameState.Over, false);
            }
        }
    }

    public void StartTimer()
    {
        _elapsedTime = 0;
        _running = true;
    }

    public void StopTimer()
    {
        _running = false;
    }

    public void ResetTimer()
    {
        _running = false;
        _elapsedTime = 0;
        Text = StringUtil.TaskTimeToString(_elapsedTime);
    }
    
    public float GetTime()
    {
        return (float)_elapsedTime;
    }
    
    public void SetTime(float time)
    {
        _running = false;
        _elapsedTime = time;
        Text = StringUtil.TaskTimeToString(_elapsedTime);
    }
}
