/*
 * Shows a stacked car sprite that spins in place. On each process frame it passes the frame's
 * delta to the stack's IncrRotation, so the turning amount follows elapsed time.
 */
using Godot;
using play_car.preform.sprite_stack;
using play_car.vo.user_data;

namespace play_car.preform.car.stack;

public partial class CarSprites : CharacterBody2D
{
    [Export] private SpriteStack _spriteStack;
    [Export] private CollisionShape2D _collisionShape;

    public override void _Ready()
    {
        base._Ready();
        // Renders the stack's exported ResourcePath with CarData's default frame width.
        _spriteStack.Init(_spriteStack.ResourcePath, new CarData().DefaultX);
    }

    public override void _Process(double delta)
    {
        base._Process(delta);
        _spriteStack.IncrRotation((float)delta);
    }
}
