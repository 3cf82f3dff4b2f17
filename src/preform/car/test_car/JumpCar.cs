/*
 * Makes a sprite-stacked car hop on click. A tween raises and then lowers `_height`, and each
 * frame `_Process` lifts the stack by that amount and shrinks the shadow to match. A jump is
 * ignored while still airborne. The shadow is shown at takeoff and hidden when the tween finishes.
 */
using Godot;
using play_car.preform.sprite_stack;

namespace play_car.preform.car.test_car;

public partial class JumpCar : Node2D
{
    [Export] private SpriteStack _spriteStack;
    [Export] private Sprite2D _shadowSprite;

    // 跳跃高度（像素）
    [Export] public float JumpHeight = 80f;
    // 跳跃时长（秒）
    [Export] public float JumpDuration = 0.35f;
    
    private float _height = 0f;

    private Tween _tween;

    public override void _Process(double delta)
    {
        base._Process(delta);
        // 更新贴图
        _spriteStack.Position = new(0, -_height);
        
        // The shadow shrinks from scale 1 on the ground to 0.6 at full height: at 40 of 80 px it
        // is 0.8.
        var scale = Mathf.Lerp(1f, 0.6f, _height / JumpHeight);
        _shadowSprite.Scale = new(scale, scale);
        
    }

    public void Jump()
    {
        // 正在飞行，禁止再次起跳
        if (_height > 0) return;
        
        // 停止并销毁旧 Tween（很关键）
        _tween?.Kill();
        
        _shadowSprite.Show();
        // The shadow copies the car's heading at takeoff and keeps it for the whole jump.
        _shadowSprite.Rotation = _spriteStack.GetRotation();
        // The two tweened steps run one after the other, so a jump lasts 2 × JumpDuration, 0.7 s
        // by default.
        _tween = CreateTween();
        GD.Print(JumpDuration);
        // 上升
        _tween.TweenProperty(this, "_height",
            JumpHeight, JumpDuration)
            .SetTrans(Tween.TransitionType.Cubic)
            .SetEase(Tween.EaseType.Out);

        // 下降
        _tween.TweenProperty(this, "_height",
            0f, JumpDuration)
            .SetTrans(Tween.TransitionType.Cubic)
            .SetEase(Tween.EaseType.Out);
            
        // Connected on each new tween; the previous tween was already killed above.
        _tween.Finished += OnLanded;
    }

    private void OnLanded()
    {
        _shadowSprite.Hide();
    }

    public override void _Input(InputEvent @event)
    {
        base._Input(@event);
        if (@event.IsActionPressed("click"))
        {
            Jump();
        }
    }
}
