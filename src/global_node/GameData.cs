/*
 * Holds shared scene templates, the player's car and the game state; StateCarHandler stores a new
 * state, then broadcasts it via StartCar.
 */
using Godot;
using play_car.preform.car;
using play_car.vo;

// ReSharper disable once CheckNamespace
namespace play_car.global_node;

public partial class GameData : Node
{
    
    // 玩车场景
    public PackedScene PlayCar;
    // 地图
    public PackedScene SelectMap;

    /// <summary>
    /// 游戏状态
    /// </summary>
    public GameState State { get; private set; }

    [Signal]
    public delegate void StartCarEventHandler(long state, bool replay);

    public void StateCarHandler(GameState state, bool replay = false)
    {
        State = state;
        // State is assigned first so listeners that read State during the signal see the new
        // value.
        EmitSignal(SignalName.StartCar, (long)state, replay);
    }

    /// <summary>
    /// 玩家车数据
    /// </summary>
    public BaseCars PlayerCar;
}
