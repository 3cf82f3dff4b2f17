/*
 * A skid mark sprite that plays a "disappear" animation; Recycle hands it back to the
 * GlobalGameObject given in Init.
 */
using Godot;
using play_car.global_node;

namespace play_car.preform.car.skidmark;

public partial class SkidMark : Sprite2D
{
    [Export]
    private AnimationPlayer _animationPlayer;

    private GlobalGameObject _object;

    public void Init(GlobalGameObject global)
    {
        _object = global;
    }

    public void ShowSkidMark()
    {
        _animationPlayer.Play("disappear");
    }

    private void Recycle()
    {
        _object.RecycleMark(this);
    }
}
