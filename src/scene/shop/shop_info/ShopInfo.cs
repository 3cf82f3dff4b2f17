/*
 * Shows the stats and price of the car or part picked in the shop and handles buying it. Global
 * shop signals send the selection to InitParts or InitCarData. These rebuild the label list and
 * store the selection kind, price and currency in fields. The buy handler reads those fields, has
 * _judgePrice check and deduct the balance, records the purchase and plays a grow-and-fade
 * animation. A null selection resets the panel to a prompt, and buying then shows a "select an
 * item" tip.
 */
using Godot;
using play_car.vo;
using play_car.global_node;
using play_car.preform.car;
using play_car.vo.user_data;
using play_car.preform.sprite_stack;
using play_car.preform.parts;
using play_car.util;
using PartData = play_car.vo.PartData;

namespace play_car.scene.shop.shop_info;

public partial class ShopInfo : TextureRect
{
	/// <summary>
	/// Holds the generated stat and description labels; every child is freed whenever a new
	/// selection arrives.
	/// </summary>
	[Export] VBoxContainer _info;
	[Export] Label _name;
	[Export] Label _coin;
	[Export] TextureRect _coinRect;
	string _coinBg = "res://assets/images/ui/shop_page/coin_bg.png";
	string _diamondBg = "res://assets/images/ui/shop_page/diamond_bg.png";
	/// <summary>
	/// The price fields are overwritten on each selection; _selectType decides whether _carData or
	/// _partData is read at purchase.
	/// </summary>
	PriceType _priceType;
	int _price;
	SelectType _selectType;
	CarCodes _carCode;
	CarData _carData;
	PartData _partData;
	UserData _userData;
	PackedScene _carScene = GD.Load<PackedScene>("res://preform/sprite_stack/SpriteStack.tscn");

	public override void _Ready()
	{
		base._Ready();
		_userData = GlobalManager.ResourceNode.GetUserData();
		// Both handlers are bound by method name, so renaming InitParts or InitCarData breaks
		// these connections.
		GlobalManager.GlobalSignal.Connect(GlobalSignalNode.SignalName.ShopSelectPart, new Callable(this, MethodName.InitParts));
		GlobalManager.GlobalSignal.Connect(GlobalSignalNode.SignalName.ShopSelectCar, new Callable(this, MethodName.InitCarData));
	}

	void InitParts(BasePart basePart)
	{
		// Cleared before the null check so that deselecting also empties the panel.
		_clearInfo();
		if (basePart == null)
		{
			_selectType = SelectType.Null;
			_name.Text = "配件商店";
			Label label = new()
			{
				Text = "购买车辆配件"
			};
			_info.AddChild(label);
			return;
		}
		_partData = basePart.Data;
		_selectType = SelectType.Part;
		_name.Text = _partData.Name;
		_addPartLabel("速度", _partData.Speed);
		_addPartLabel("加速度", _partData.Acc);
		_addPartLabel("抓地力", _partData.Drift);
		_addPartLabel("氮气容量", _partData.No2Cap);
		_addPartLabel("氮气强度", _partData.No2Strength);
		_addPartLabel("转向速度", _partData.SteeringSpeed);
		_priceType = _partData.PriceType;
		_price = _partData.Price;
		_coin.Text = basePart.Data.Price.ToString();
		_changeBg(_priceType);
		// The minimum size keeps the rich text label from collapsing inside the container.
		if (!string.IsNullOrEmpty(_partData.Describe))
		{
			RichTextLabel label = new()
			{
				Text = _partData.Describe,
				CustomMinimumSize = new Vector2(80, 40),
			};
			_info.AddChild(label);
		}
	}

	public void InitCarData(CarData car)
	{
		_clearInfo();
		if (car == null)
		{
			_selectType = SelectType.Null;
			_name.Text = "车辆商城";
			Label label = new()
			{
				Text = "购买车辆"
			};
			_info.AddChild(label);
			return;
		}
		_carData = car;
		_selectType = SelectType.Car;
		_carCode = car.CarCode;
		_name.Text = car.Name;
		_addPartLabel("速度", car.MaxSpeed);
		_addPartLabel("加速度", car.AccelerationFactor);
		_addPartLabel("抓地力", car.DriftFactor);
		_addPartLabel("氮气容量", car.No2);
		_addPartLabel("氮气强度", car.No2Strength);
		_addPartLabel("转向速度", car.SteeringSpeed);
		if (!string.IsNullOrEmpty(car.Describe))
		{
			Label label = new()
			{
				Text = car.Describe
			};
			_info.AddChild(label);
		}
		_priceType = car.PriceType;
		_price = car.Price;
		_coin.Text = car.Price.ToString();
		_changeBg(_priceType);
	}

	/// <summary>
	/// Any other price type keeps whatever currency texture was shown before.
	/// </summary>
	void _changeBg(PriceType priceType)
	{
		if (priceType == PriceType.Coin)
		{
			_coinRect.Texture = GD.Load<Texture2D>(_coinBg);
		}
		else if (priceType == PriceType.Diamond)
		{
			_coinRect.Texture = GD.Load<Texture2D>(_diamondBg);
		}
	}

	/// <summary>
	/// A zero stat adds no line. Positive values get a plus sign, so a speed of 5 shows "速度: +5",
	/// while -2 shows "速度: -2".
	/// </summary>
	void _addPartLabel(string title, float num = 0)
	{
		if (num == 0)
		{
			return;
		}
		Label label = new();
		if (num > 0)
		{
			label.Text = title + ": " + "+" + num;
		}
		else
		{
			label.Text = title + ": " + num;
		}
		_info.AddChild(label);
	}
	void _clearInfo()
	{
		_name.Text = "";
		// QueueFree defers deletion, so the old labels stay children until the end of the frame;
		// the new labels are appended after them.
		foreach (var child in _info.GetChildren())
		{
			child.QueueFree();
		}
	}

	void _on_buy_pressed()
	{
		if (_selectType == SelectType.Car)
		{
			// Owned cars are rejected before any charge. Parts have no such check and can be
			// bought repeatedly.
			if (_userData.CarsData.ContainsKey(_carData.CarCode))
			{
				GlobalManager.MsgTips("该车辆已拥有", true, 1);
				return;
			}
			if (!_judgePrice())
			{
				return;
			}
			_carBuySuccess();
			GlobalManager.ResourceNode.BuyCar(_carData);
			GamePlatformHandler.UnlockAchievement("BUY_CAR_ACHIEVEMENT_ID");
			GamePlatformHandler.UnlockStepAchievement("BUY_CAR_STEP_ACHIEVEMENT_ID", 1);
		}
		else if (_selectType == SelectType.Part)
		{
			if (!_judgePrice())
			{
				return;
			}
			GlobalManager.ResourceNode.BuyPart(_partData);
			_partBuySuccess();
		}
		else
		{
			GlobalManager.MsgTips("请选择商品", true, 1);
		}
	}

	void _partBuySuccess()
	{
		Sprite2D sprite = new()
		{
			Texture = GD.Load<Texture2D>(_partData.Path),
			Position = new Vector2(119, 142)
		};
		AddChild(sprite);
		_buySuccessTween(sprite);
	}


	void _carBuySuccess()
	{
		SpriteStack spriteStack = _carScene.Instantiate<SpriteStack>();
		spriteStack.Position = new Vector2(119, 142);
		spriteStack.Init(_carData.SpritePath, _carData.DefaultX);
		AddChild(spriteStack);
		_buySuccessTween(spriteStack);
	}

	/// <summary>
	/// Scale grows to 6x over 0.6 s while alpha fades to 0 over 1 s in parallel, so Finished fires
	/// after the fade. IsInstanceValid skips nodes already freed by then.
	/// </summary>
	void _buySuccessTween(Node2D node)
	{
		var tween = GetTree().CreateTween()
		.SetEase(Tween.EaseType.Out)
		.SetTrans(Tween.TransitionType.Back);
		tween.SetParallel();
		tween.TweenProperty(node, "scale", new Vector2(6, 6), 0.6f);
		tween.TweenProperty(node, "modulate", new Color(1, 1, 1, 0), 1);
		tween.Finished += () =>
		{
			if (GodotObject.IsInstanceValid(node))
			{
				node.QueueFree();
			}
		};
	}




	/// <summary>
	/// Checks and deducts in one step: a short balance returns false without charging, otherwise
	/// the price is charged before returning true. A price type that is neither Coin nor Diamond
	/// passes free.
	/// </summary>
	bool _judgePrice()
	{
		if (_priceType == PriceType.Coin)
		{
			if (_userData.GoldCoin < _price)
			{
				GlobalManager.MsgTips("没有足够金币", true);
				return false;
			}
			// The negative price goes in the first argument for coins and in the second for
			// diamonds.
			GlobalManager.ResourceNode.UpdateCoin(-_price, 0);
		}
		else if (_priceType == PriceType.Diamond)
		{
			if (_userData.Diamond < _price)
			{
				GlobalManager.MsgTips("没有足够钻石", true);
				return false;
			}
			GlobalManager.ResourceNode.UpdateCoin(0, -_price);
		}
		return true;
	}


}
