/*
 * Fills the shelf when it becomes ready. It removes existing children, then finds the ShopShelf
 * two levels up. The shop lists every catalog car; the garage lists only the user's cars that also
 * exist in the catalog. Cars are chunked into rows of three, one CarBoxItem per row, and empty
 * rows pad the shelf to four.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using play_car.global_node;
using play_car.preform.car;
using play_car.vo;
using play_car.vo.user_data;

namespace play_car.scene.shop.shelf.car_box;

public partial class ShopCarBox : VBoxContainer
{
	[Export] private CarPlace _place;

	PackedScene _carItemScene = GD.Load<PackedScene>("res://scene/shop/shelf/car_box/CarBoxItem.tscn");

	public override void _Ready()
	{
		base._Ready();
		foreach (var child in GetChildren(false))
		{
			// QueueFree deletes at the end of the frame, so the old children are still present
			// while the new rows are added.
			child.QueueFree();
		}

		// Without a ShopShelf grandparent, the shelf is left empty and unpadded.
		if (GetParent().GetParent() is not ShopShelf shopShelf)
		{
			return;
		}

		List<List<CarData>> carRows = new List<List<CarData>>();

		if (shopShelf.Place == CarPlace.Shop)
		{
			// Integer division groups cars by position: seven cars have indices 0–6, giving rows
			// of 3, 3 and 1.
			carRows = CarsData.AllCars.Values
				.Select((p, index) => new { p, index })
				.GroupBy(x => x.index / 3)
				.Select(g => g.Select(x => x.p).ToList())
				.ToList();
		}
		else if (shopShelf.Place == CarPlace.Garage)
		{
			// User entries with no catalog match are dropped before lookup, so indexing AllCars
			// cannot miss.
			carRows = GlobalManager.ResourceNode.GetUserData().CarsData
				.Where(data => CarsData.AllCars.ContainsKey(data.Key)) // 确保键存在
				.Select(data => CarsData.AllCars[data.Key]) // 获取对应的 CarData
				.Select((p, index) => new { p, index })
				.GroupBy(x => x.index / 3)
				.Select(g => g.Select(x => x.p).ToList())
				.ToList();
		}

		foreach (var carRow in carRows)
		{
			CarBoxItem carBoxItem = _carItemScene.Instantiate<CarBoxItem>();
			AddChild(carBoxItem);
			carBoxItem.AddCarBoxItem(carRow);
		}

		// Example: one row of cars gets three empty rows; four or more rows get none.
		if (carRows.Count < 4)
		{
			for (int i = 0; i < 4 - carRows.Count; i++)
			{
				CarBoxItem carBoxItem = _carItemScene.Instantiate<CarBoxItem>();
				AddChild(carBoxItem);
			}
		}
	}
}
