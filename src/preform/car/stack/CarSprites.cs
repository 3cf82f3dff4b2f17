using Godot;
using play_car.preform.sprite_stack;

namespace play_car.preform.car.stack;

public partial class CarSprites : CharacterBody2D
{
    [Export] private SpriteStack _spriteStack;
    [Export] private CollisionShape2D _collisionShape;

    public override void _Ready()
    {
        base._Ready();
    }

    public override void _Process(double delta)
    {
        base._Process(delta);
        // Spins the stack continuously at one radian per second.
        _spriteStack.IncrRotation((float)delta);
    }
}
