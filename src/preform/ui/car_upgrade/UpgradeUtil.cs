/*
 * Builds bag part item nodes from one shared loaded scene and decides whether a part passes a stat
 * filter code. Items come either from a part code or from an existing part; the filter checks the
 * one stat field that the code selects.
 */
using Godot;
using System;
using play_car.preform.parts;
using play_car.preform.ui.car_upgrade.bag_part_item;
using play_car.vo;
using Object = Godot.GodotObject;

namespace play_car.preform.ui.car_upgrade
{
	public class UpgradeUtil
	{
		private readonly PackedScene _partItemScene = GD.Load<PackedScene>("res://preform/ui/car_upgrade/bag_part_item/BagPartItem.tscn");

		public BagPartItem CreateBagPartItemByCode(PartCode code)
		{
			var item = _partItemScene.Instantiate<BagPartItem>();
			item.InitByCode(code);
			
			return item;		
		}
		
		public BagPartItem CreateBagPartItemByPart(BasePart part)
		{
			var item = _partItemScene.Instantiate<BagPartItem>();
			item.AddPartInItem(part);

			return item;
		}

		/// <summary>
		/// An unknown code leaves isShow false, so the part is hidden; "Grip" reads the Drift
		/// field.
		/// </summary>
		public bool IsShowBagItem(string code, BasePart basePart)
		{
			bool isShow = false;
			switch (code)
			{
				case "All":
					isShow = true;
					break;
				case "Speed":
					isShow = basePart.Data.Speed != 0;
					break;
				case "Acc":
					isShow = basePart.Data.Acc != 0;
					break;
				case "Grip":
					isShow = basePart.Data.Drift != 0;
					break;
				case "No2S":
					isShow = basePart.Data.No2Strength != 0;
					break;
				case "No2C":
					isShow = basePart.Data.No2Cap != 0;
					break;
				case "Ss":
					isShow = basePart.Data.SteeringSpeed != 0;
					break;
			}

			return isShow;
		}
	}
}
