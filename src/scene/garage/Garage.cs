/*
 * Garage screen that starts its own background track once it enters the tree and sends the player
 * back to the home scene when the close button is pressed.
 */
using Godot;
using play_car.global_node;
using play_car.scene.garage.car_info;
using play_car.vo;

namespace play_car.scene.garage;

public partial class Garage : Control
{
  
    [Export] private GridContainer _gridContainer;
    [Export] private CarInfo _carInfo;
    
    private PackedScene _carScene = GD.Load<PackedScene>("res://preform/ui/car_card/CarCard.tscn");

    /// <summary>
    /// Calls the base _Ready before switching the music to this screen's track.
    /// </summary>
    public override void _Ready()
    {
        base._Ready();
        GlobalManager.AudioNode.PlayBgm("res://assets/audio/bgm/upgrade/Three Red Hearts - Go (No Vocal).ogg");
    }

    private void _on_close_button_pressed()
    {
        SceneManager.GoHome();
    }
}
