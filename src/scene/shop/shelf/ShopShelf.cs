/*
 * Switches a shop shelf between a car panel and a part panel, playing a change sound on each
 * switch. Each button handler returns early if its panel is already visible. Otherwise it clears
 * the selection left in the panel being hidden, then emits a global signal with a null object so
 * listeners see that nothing is selected yet.
 */
using Godot;
using play_car.global_node;
using play_car.scene.shop.shelf.part_box;

namespace play_car.scene.shop.shelf;

public partial class ShopShelf : Control
{
    [Export] private VBoxContainer _partShop;
    [Export] private VBoxContainer _carShop;
    
    [Export] private AudioStreamPlayer2D _changeSound;
    
    [Export] public CarPlace Place;

    /// <summary>
    /// When true, _Ready opens the car panel at start, which also plays the change sound and emits
    /// ShopSelectCar.
    /// </summary>
    [Export] public bool _showCars = false;

    public override void _Ready()
    {
        base._Ready();
        if (_showCars)
        {
            _on_car_shop_button_pressed();
        }
    }

    private void _on_car_shop_button_pressed()
    {
        if (_carShop.Visible)
        {
            return;
        }

        _carShop.Show();
        _partShop.Hide();
        _changeSound.Play();

        // SelectPart is static and can point to a freed node, so it is checked with
        // IsInstanceValid before being deselected.
        if (PartBoxItem.SelectPart != null && GodotObject.IsInstanceValid(PartBoxItem.SelectPart))
        {
            PartBoxItem.SelectPart.SelectTagSwitch(false);
        }

        GlobalManager.GlobalSignal.EmitSignal(GlobalSignalNode.SignalName.ShopSelectCar, (GodotObject)null);
    }

    private void _on_part_shop_button_pressed()
    {
        if (_partShop.Visible)
        {
            return;
        }

        _carShop.Hide();
        _partShop.Show();
        _changeSound.Play();

        if (car_box.BoxCar.SelectCar != null && GodotObject.IsInstanceValid(car_box.BoxCar.SelectCar))
        {
            car_box.BoxCar.SelectCar.ClearState();
        }

        GlobalManager.GlobalSignal.EmitSignal(GlobalSignalNode.SignalName.ShopSelectPart, (GodotObject)null);
    }
}
