/*
 * Builds one shelf row: a BoxCar for each CarData in the list, added to the HBox in list order.
 */
using Godot;
using System.Collections.Generic;
using play_car.vo.user_data;

namespace play_car.scene.shop.shelf.car_box;

public partial class CarBoxItem : TextureRect
{
	[Export] private HBoxContainer _hbox;

	PackedScene _carBoxScene = GD.Load<PackedScene>("res://scene/shop/shelf/car_box/BoxCar.tscn");


	public void AddCarBoxItem(List<CarData> cars)
	{
		foreach (var car in cars)
		{
			var carBox = _carBoxScene.Instantiate<BoxCar>();
			// The tile is added to the tree before InitData attaches its sprite stack.
			_hbox.AddChild(carBox);
			carBox.InitData(car);
		}
	}
}
