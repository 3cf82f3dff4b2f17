/*
 * Shows one car as a rotating sprite stack once Init loads its data by code; a click plays the
 * button sound and emits CarCardClicked. Until Init runs, CarData is null, so both the per-frame
 * rotation and clicks are ignored.
 */
using Godot;
using play_car.global_node;
using play_car.preform.car;
using play_car.preform.sprite_stack;
using play_car.vo;
using play_car.vo.user_data;

namespace play_car.preform.ui.car_card;

public partial class CarCard : TextureRect
{
    [Export] public AnimatedSprite2D SelectedSprite;
    [Export] private SpriteStack _spriteStack;
    public CarData CarData { get; private set; }

    [Signal]
    private delegate void CarCardClickedEventHandler(CarCard carCard);

    public void Init(CarCodes code)
    {
        CarData data = CarsData.GetCarDataByCode(code);
        _spriteStack.Init(data.SpritePath, data.DefaultX);
        CarData = data;
    }

    public override void _Process(double delta)
    {
        base._Process(delta);
        if (CarData == null) return;
        _spriteStack.IncrRotation((float)delta);
    }

    private void _on_gui_input(InputEvent @event)
    {
        if (CarData == null) return;
        if (@event.IsActionPressed("click"))
        {
            GlobalManager.AudioNode.ButtonClickSound.Play();
            // Listeners receive this card, so one handler can serve many cards and read CarData
            // from the sender.
            EmitSignal(SignalName.CarCardClicked, this);
        }
    }
}
