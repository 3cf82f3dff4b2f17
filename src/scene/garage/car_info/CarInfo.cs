/*
 * Shows the stats of whatever the shop or garage has selected, either a part or a car, in this
 * panel. `_Ready` connects two global signals to `InitParts` and `InitCarData`. Each of them
 * clears the old rows, fills in the name and one row per nonzero stat, and records the selection
 * kind. The upgrade and sell handlers check that kind before opening their page.
 */
using Godot;
using System;
using play_car.global_node;
using play_car.preform.car;
using play_car.preform.parts;
using play_car.preform.ui.car_upgrade;
using play_car.scene.shop.shop_info;
using play_car.vo;
using play_car.vo.user_data;
using PartData = play_car.vo.PartData;

namespace play_car.scene.garage.car_info;

public partial class CarInfo : TextureRect
{
	[Export]
	private Label _name;
	[Export]
	private VBoxContainer _info;
	[Export]
	private TextureButton _upgradeButton;
	[Export]
	private TextureButton _sellButton;

	private CarData _carData;
	private PartData _partData;
	/// <summary>
	/// Set by the two init methods. It makes upgrade work only after a car is shown, and sell only
	/// after a part.
	/// </summary>
	private SelectType _selectType;
	private CarCodes _carCode;
	private CarData _selectCar;
	
	public override void _Ready()
	{
		base._Ready();
		// A null payload on either signal selects the placeholder branch instead of showing stats.
		GlobalManager.GlobalSignal.Connect(GlobalSignalNode.SignalName.ShopSelectPart, new Callable(this, MethodName.InitParts));
		GlobalManager.GlobalSignal.Connect(GlobalSignalNode.SignalName.ShopSelectCar, new Callable(this, MethodName.InitCarData));
	}

	//展示配件信息
	private void InitParts(BasePart basePart)
	{
		_clearInfo();
		_upgradeButton.Hide();
		
		if (basePart == null)
		{
			_sellButton.Hide();
			_selectType = SelectType.Null;
			_name.Text = "配件库";
			Label label = new Label();
			label.Text = "出售配件";
			_info.AddChild(label);
		}
		else
		{
			_sellButton.Show();
			_partData = basePart.Data;
			_selectType = SelectType.Part;
			_name.Text = _partData.Name;
			_addPartLabel("速度",_partData.Speed);
			_addPartLabel("加速度",_partData.Acc);
			_addPartLabel("抓地力",_partData.Drift);
			_addPartLabel("氮气容量",_partData.No2Cap);
			_addPartLabel("氮气强度",_partData.No2Strength);
			_addPartLabel("转向速度",_partData.SteeringSpeed);

			if (!string.IsNullOrEmpty(_partData.Describe))
			{
				RichTextLabel label = new RichTextLabel();
				label.Text = _partData.Describe;
				label.CustomMinimumSize = new Vector2(80, 40);
				_info.AddChild(label);
			}
		}
	}
	
	//展示车辆信息
	public void InitCarData(CarData car)
	{
		_clearInfo();
		_sellButton.Hide();
		if (car == null)
		{
			_upgradeButton.Hide();
			_selectType = SelectType.Null;
			_name.Text = "车库";
			Label label = new Label();
			label.Text = "选择升级车辆";
			_info.AddChild(label);
		}
		else
		{
			// Keeps the raw car here, since `_carData` holds it merged with its parts. The upgrade
			// page receives this raw car.
			_selectCar = car;
			_upgradeButton.Show();
			// The stats shown combine the car with the part codes the user data lists for its car
			// code.
			Godot.Collections.Array<PartCode> partCodes = GlobalManager.ResourceNode.GetUserData().GetCarParts(car.CarCode);
			_carData = CarData.GetCurrentData(car, partCodes);
			_selectType = SelectType.Car;
			_carCode = _carData.CarCode;
			_name.Text = _carData.Name;
			_addPartLabel("速度",_carData.MaxSpeed);
			_addPartLabel("加速度",_carData.AccelerationFactor);
			_addPartLabel("抓地力",_carData.DriftFactor);
			_addPartLabel("氮气容量",_carData.No2);
			_addPartLabel("氮气强度",_carData.No2Strength);
			_addPartLabel("转向速度",_carData.SteeringSpeed);
			if (!string.IsNullOrEmpty(_carData.Describe))
			{
				Label label = new Label();
				label.Text = _carData.Describe;
				_info.AddChild(label);
			}
		}
	}

	private void _addPartLabel(string title, float num = 0)
	{
		// Zero stats add no row, so a part that only changes speed shows a single line.
		if (num == 0)
		{
			return;
		}
		Label label = new Label();
		//判断数正负
		if (num > 0)
		{
			// A positive value gets an explicit plus, so 5 becomes "title: +5". A negative value
			// already prints its own minus, so -3 becomes "title: -3".
			label.Text = title + ": +" + num;
		}else{
			label.Text = title + ": "+num;
		}
		_info.AddChild(label);
	}
	
	private void _clearInfo()
	{
		_name.Text = "";
		foreach (var child in _info.GetChildren())
		{
			// `QueueFree` removes children at the end of the frame, so the old rows still sit in
			// `_info` while the new ones are added.
			child.QueueFree();
		}
	}

	private PackedScene _scene = GD.Load<PackedScene>("res://preform/ui/car_upgrade/CarUpgrade.tscn");

	private void _on_upgrade_button_pressed()
	{
		if (_selectType != SelectType.Car)
		{
			return;
		}

		var carUpgrade = _scene.Instantiate<CarUpgrade>();
		// The upgrade page is added to this panel's parent, as a sibling, not as a child.
		GetParent().AddChild(carUpgrade);
		carUpgrade.InitData(_selectCar);
	}

	private PackedScene _sellScene = GD.Load<PackedScene>("res://scene/garage/sell_page/SellPartPage.tscn");
	private void _on_sell_button_pressed()
	{
		if (_selectType != SelectType.Part)
		{
			return;
		}

		var sellPage = _sellScene.Instantiate<sell_page.SellPartPage>();
		// Same as for upgrade: the sell page goes under the parent and is given the last part
		// shown.
		GetParent().AddChild(sellPage);
		sellPage.InitData(_partData);
	}
}
