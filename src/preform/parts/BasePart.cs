/*
 * Shows a part as a texture loaded from its PartsData entry for a given code, and has a selection
 * marker that it instantiates as a hidden child in _Ready. Changing place records the new place
 * and emits MovePart with both places.
 */
using Godot;
using play_car.vo;

namespace play_car.preform.parts;
public partial class BasePart : TextureRect
{
	[Signal]
	private delegate void MovePartEventHandler(PartPlace from, PartPlace to);
	private PackedScene _selectScene = GD.Load<PackedScene>("res://preform/parts/select_tag/PartSelectTag.tscn");
	private AnimatedSprite2D _selectSprite;
	public PartPlace Place { get; set; }

	public override void _Ready()
	{
		base._Ready();
		_selectSprite = _selectScene.Instantiate<AnimatedSprite2D>();
		_selectSprite.Hide();
		AddChild(_selectSprite);
	}

	public PartData Data { get; set; }

	public void InitData(PartCode code)
	{
		// An unknown code leaves Data and Texture unchanged.
		if (PartsData.AllParts.TryGetValue(code, out PartData data))
		{
			Data = data;
			Texture = GD.Load<Texture2D>(Data.Path);
		}
	}

	public void ChangePartPlace(PartPlace from, PartPlace to)
	{
		Place = to;
		// The enum places are cast to long to pass them as signal arguments.
		EmitSignal(SignalName.MovePart, (long)from, (long)to);
	}

	/// <summary>
	/// Needs _Ready to have run first, because _selectSprite is null until then.
	/// </summary>
	public void SelectTagSwitch(bool on)
	{
		if (on)
		{
			_selectSprite.Show();
		}
		else
		{
			_selectSprite.Hide();
		}
	}
}
