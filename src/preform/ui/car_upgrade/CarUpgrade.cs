/*
 * Runs a car upgrade screen. InitData builds a spinning sprite-stack preview of the car, sets six
 * stat bars from the car's base values, fills the car's slots from its saved parts and lists the
 * user's bag parts. Clicking a part selects it, and a selected bag part's stats are previewed on
 * the bars until the selection moves on. The to-car and to-bag buttons move the selected part
 * between a free car slot and the bag, updating the bars and the in-memory user data, which the
 * exit button saves. InitData must run after _Ready, because InitBagPart uses _upgradeUtil, which
 * _Ready creates.
 */
using Godot;
using play_car.global_node;
using play_car.preform.parts;
using play_car.preform.sprite_stack;
using play_car.preform.ui.car_upgrade.bag_part_item;
using play_car.preform.ui.car_upgrade.car_data_bar;
using play_car.preform.ui.car_upgrade.car_part_slot;
using play_car.preform.ui.car_upgrade.part_info_show;
using play_car.vo;
using play_car.vo.user_data;
using System.Collections.Generic;

namespace play_car.preform.ui.car_upgrade
{
	public partial class CarUpgrade : TextureRect
	{
		[Export] private TextureRect _carPic;
		[Export] private CarDataBar _speedBar;
		[Export] private CarDataBar _accelerationBar;
		[Export] private CarDataBar _driftBar;
		[Export] private CarDataBar _no2Bar;
		[Export] private CarDataBar _no2Strength;
		[Export] private CarDataBar _steeringSpeed;
		[Export] private GridContainer _carSlotPart;
		[Export] private GridContainer _bagSlotPart;
		[Export] private TextureButton _toBag;
		[Export] private TextureButton _toCar;
		[Export] private AudioStreamPlayer2D _clickSound;
		[Export] private AudioStreamPlayer2D _installSound;
		[Export] private AudioStreamPlayer2D _uninstallSound;
		[Export] private PartInfoShow _partInfo;

		private CarData _carData;
		private PackedScene _sprite = GD.Load<PackedScene>("res://preform/sprite_stack/SpriteStack.tscn");
		private SpriteStack _spriteStack;
		private BasePart _selectedPart;
		/// <summary>
		/// Every part shown on this screen, whether on the car or in the bag. Tab filtering walks
		/// this list.
		/// </summary>
		private List<BasePart> _allParts = new List<BasePart>();
		private UpgradeUtil _upgradeUtil;
		private PackedScene _slotScene = GD.Load<PackedScene>("res://preform/ui/car_upgrade/car_part_slot/CarPartSlot.tscn");

		/// <summary>
		/// The current bag filter code. A part sent back to the bag is shown or hidden using this
		/// code.
		/// </summary>
		private string _tabCode = "All";

		public override void _Ready()
		{
			base._Ready();
			_upgradeUtil = new UpgradeUtil();
		}

		public void InitData(CarData carData)
		{
			// 更换车身
			_carData = carData;
			_spriteStack = (SpriteStack)_sprite.Instantiate();
			// Centers the preview on the picture's minimum size.
			_spriteStack.Position = _carPic.CustomMinimumSize / 2;
			_spriteStack.Init(_carData.SpritePath, _carData.DefaultX);
			_carPic.AddChild(_spriteStack);

			_speedBar.InitDataBar("速度", carData.MaxSpeed, 0.3f, "0.0");
			_accelerationBar.InitDataBar("加速度", carData.AccelerationFactor, 0.3f, "0.0");
			_driftBar.InitDataBar("抓地力", carData.DriftFactor, 2000, "0.000");
			_no2Bar.InitDataBar("氮气容量", carData.No2, 1, "0.0");
			_no2Strength.InitDataBar("氮气爆发", carData.No2Strength, 5, "0.00");
			_steeringSpeed.InitDataBar("转向速度", carData.SteeringSpeed, 0.2f, "0.0");
			InitSlot();
			InitBagPart();
		}

		private void InitBagPart()
		{

			foreach (var partCode in GlobalManager.ResourceNode.GetUserData().Parts)
			{
				var item = _upgradeUtil.CreateBagPartItemByCode(partCode);
				_bagSlotPart.AddChild(item);
				PartClickConnect(item.Part);
				_allParts.Add(item.Part);
			}
		}

		private void PartDataToBar(BasePart part, bool add = true)
		{
			// Sign multiplier: v is -1 when removing, so calling with add true and then false puts
			// the bars back. For example, Speed 5 adds +5 and then -5.
			int v = 1;
			if (!add) { v = -1; }
			_speedBar.UpdateData(part.Data.Speed * v);
			_accelerationBar.UpdateData(part.Data.Acc * v);
			_driftBar.UpdateData(part.Data.Drift * v);
			_no2Bar.UpdateData(part.Data.No2Cap * v);
			_no2Strength.UpdateData(part.Data.No2Strength * v);
			_steeringSpeed.UpdateData(part.Data.SteeringSpeed * v);
		}

		private void InitSlot()
		{
			for (var i = 0; i < _carData.SlotCount; ++i)
			{
				var slot = _slotScene.Instantiate<CarPartSlot>();
				_carSlotPart.AddChild(slot);
				// The car's saved part codes. Slot i gets parts[i], and slots past the list's end
				// stay empty.
				var parts = GlobalManager.ResourceNode.GetUserData().GetCarParts(_carData.CarCode);
				if (i < parts.Count)
				{
					var part = PartsData.GetBasePartByCode(parts[i]);
					slot.AddPart(part);
					// Marks the part as installed so that selecting it never adds its stats again.
					// Its stats are counted once on the next line.
					part.Place = PartPlace.Car;
					PartClickConnect(part);
					PartDataToBar(part);
					_allParts.Add(part);
				}
			}
		}

		private void PartClickConnect(BasePart part)
		{
			// Only a press of the "click" action selects the part and shows its info.
			part.Connect(Control.SignalName.GuiInput, Callable.From((InputEvent @event) =>
			{
				if (@event.IsActionPressed("click"))
				{
					SelectPart(part);
					_partInfo.InitData(part);
				}
			}));
		}

		private void SelectPart(BasePart part)
		{
			_clickSound.Play();
			// 取消与选中零件的影响
			if (_selectedPart != null)
			{
				_selectedPart.SelectTagSwitch(false);
				// A previously selected bag part only had preview stats on the bars, so they are
				// taken away. Installed parts stay counted.
				if (_selectedPart.Place == PartPlace.Bag)
				{
					PartDataToBar(_selectedPart, false);
				}
			}
			// 设置新选中零件数据
			part.SelectTagSwitch(true);
			_selectedPart = part;
			if (_selectedPart.Place == PartPlace.Bag)
			{
				PartDataToBar(_selectedPart);
			}
			// 设置按钮是否禁用
			if (_selectedPart.Place == PartPlace.Bag)
			{
				// To-car is enabled only while some car slot is free.
				if (GetEmptyCarSlot() != null)
				{
					_toCar.Disabled = false;
				}
				else
				{
					_toCar.Disabled = true;
				}
				_toBag.Disabled = true;
			}
			else if (_selectedPart.Place == PartPlace.Car)
			{
				_toCar.Disabled = true;
				_toBag.Disabled = false;
			}
		}

		private void _on_to_bag_pressed()
		{
			if (_selectedPart == null || _selectedPart.Place == PartPlace.Bag)
			{
				return;
			}
			_uninstallSound.Play();
			// Detaches the part from its slot so that the slot counts as free again.
			_selectedPart.GetParent().RemoveChild(_selectedPart);
			// Wraps the part in a new bag item.
			var item = _upgradeUtil.CreateBagPartItemByPart(_selectedPart);
			_bagSlotPart.AddChild(item);

			_selectedPart.Place = PartPlace.Bag;
			_selectedPart.SelectTagSwitch(false);

			item.Visible = _upgradeUtil.IsShowBagItem(_tabCode, _selectedPart);

			// The stats of an installed part were on the bars, so they are subtracted now that it
			// is in the bag.
			PartDataToBar(_selectedPart, false);
			// 数据同步
			var loacalUserData = GlobalManager.ResourceNode.GetUserData();
			loacalUserData.CarsData[_carData.CarCode].Remove(_selectedPart.Data.Code);
			loacalUserData.Parts.Add(_selectedPart.Data.Code);

			_selectedPart = null;
			_toBag.Disabled = true;
			// _selectedPart is null here, so the info panel is cleared.
			_partInfo.InitData(_selectedPart);
		}

		private void _on_to_car_pressed()
		{
			if (_selectedPart == null || _selectedPart.Place == PartPlace.Car)
			{
				return;
			}
			var slot = GetEmptyCarSlot();
			if (slot == null) { return; }
			_installSound.Play();
			_selectedPart.GetParent().RemoveChild(_selectedPart);
			slot.AddPart(_selectedPart);

			// The bars are not changed here, because this part's stats were already added as a
			// preview when it was selected. Now they stay as installed stats.
			_selectedPart.Place = PartPlace.Car;
			_selectedPart.SelectTagSwitch(false);

			// 数据同步
			var loacalUserData = GlobalManager.ResourceNode.GetUserData();
			loacalUserData.Parts.Remove(_selectedPart.Data.Code);
			loacalUserData.CarsData[_carData.CarCode].Add(_selectedPart.Data.Code);

			_selectedPart = null;
			_toCar.Disabled = true;
		}

		private CarPartSlot GetEmptyCarSlot()
		{
			// Returns the first empty slot in child order, or null if every slot holds a part.
			foreach (var node in _carSlotPart.GetChildren())
			{
				var slot = node as CarPartSlot;
				if (slot != null && slot.GetPart() == null)
				{
					return slot;
				}
			}
			return null;
		}

		private void _on_upgrade_tabs_upgrade_selected(string code)
		{
			// 零件状态恢复
			if (_selectedPart != null && _selectedPart.Place == PartPlace.Bag)
			{
				_selectedPart.SelectTagSwitch(false);
				if (_selectedPart.Place == PartPlace.Bag)
				{
					PartDataToBar(_selectedPart, false);
				}
				_selectedPart = null;
				_toCar.Disabled = true;
				_partInfo.InitData(null);
			}
			// 过滤 bag 内零件
			_tabCode = code;
			foreach (var part in _allParts)
			{
				if (part.Place == PartPlace.Bag)
				{
					// A bag part sits two levels below its bag item. Parts whose grandparent is
					// not a TextureRect are skipped.
					var bagItem = part.GetParent().GetParent() as TextureRect;
					if (bagItem != null)
					{
						bagItem.Visible = _upgradeUtil.IsShowBagItem(code, part);
					}
				}
			}
		}

		public override void _Process(double delta)
		{
			base._Process(delta);
			// The preview exists only after InitData, and from then on it turns by delta each
			// frame.
			if (_spriteStack == null) { return; }
			_spriteStack.IncrRotation((float)delta);
		}

		private void _on_exit_pressed()
		{
			// Saves the part moves kept in memory before the screen is freed.
			GlobalManager.ResourceNode.SaveUserData();
			QueueFree();
		}
	}
}
