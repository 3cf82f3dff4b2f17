/*
 * Shows one car on a shop tile as a sprite stack and lets the player select it with a click. A
 * static reference shared by all tiles holds the single selected tile. InitData must run first,
 * because ClearState, clicks and _Process all use the stack it creates. A click clears the
 * previous tile, lights and shakes this stack, and broadcasts the car data through the global
 * signal node. While the tile is selected, _Process keeps spinning the stack.
 */
using Godot;
using play_car.global_node;
using play_car.preform.sprite_stack;
using play_car.vo.user_data;

namespace play_car.scene.shop.shelf.car_box;

public partial class BoxCar : ColorRect
{
	/// <summary>
	/// Shared by every BoxCar. It can still point at a node that has been freed, which is why the
	/// click handler checks it with IsInstanceValid.
	/// </summary>
	public static BoxCar SelectCar { get; set; }

	[Export] private AnimatedSprite2D _selectTag;
	[Export] private AudioStreamPlayer2D _selectSound;

	private PackedScene _carScene = GD.Load<PackedScene>("res://preform/sprite_stack/SpriteStack.tscn");

	private SpriteStack _carStack;
	private bool _isSelect = false;

	private CarData _carData;

	public void InitData(CarData carData)
	{
		_carData = carData;
		_carStack = _carScene.Instantiate<SpriteStack>();
		_carStack.Position = new Vector2(20, 25);
		_carStack.Init(_carData.SpritePath, _carData.DefaultX);
		AddChild(_carStack);
		_carStack.SetAngle(45f);
	}

	public void ClearState()
	{
		_selectTag.Visible = false;
		_isSelect = false;
		_carStack.EnableLight(false);
		_carStack.SetAngle(45f);
	}

	private void _on_gui_input(InputEvent @event)
	{
		if (@event.IsActionPressed("click"))
		{
			// Resets only the previous tile. This tile is reset too if it was already the selected
			// one.
			if (SelectCar != null && IsInstanceValid(SelectCar))
			{
				SelectCar.ClearState();
			}

			_selectSound.Play();
			_selectTag.Show();
			// Clicking the selected tile again runs ClearState on it first, which sets the flag to
			// false, so this toggle sets it back to true.
			_isSelect = !_isSelect;
			_carStack.EnableLight(true);
			_carStack.LightShake();
			SelectCar = this;
			GlobalManager.GlobalSignal.EmitSignal(GlobalSignalNode.SignalName.ShopSelectCar, _carData);
		}
	}

	public override void _Process(double delta)
	{
		base._Process(delta);
		if (_isSelect)
		{
			// The frame time in seconds is passed on, so each step scales with frame length.
			_carStack.IncrRotation((float)delta);
		}
	}
}
