using Godot;

namespace play_car.preform.car.game_camera;



public partial class CarCamera : Node2D
{
    [Export] private CameraShake _shakeNode;
    [Export] private Camera2D _camera;
    
    /// <summary>
    /// 缓动速度
    /// </summary>
    private float _followSpeed = 5f;
    private Node2D _followNode;
    
    /// <summary>
    /// 初始缩放
    /// </summary>
    private Vector2 _zoom = Vector2.One;

    public Camera2D GetCamera => _camera;
    
    /// <summary>
    /// 重置摄像机参数
    /// </summary>
    public void ClearData()
    {
        _zoom = Vector2.One;
    }

    /// <summary>
    /// 初始化追随
    /// </summary>
    /// <param name="followNode"></param>
    public void InitFollow(Node2D followNode)
    {
        _followNode = followNode;
    }
    public override void _PhysicsProcess(double delta)
    {
        // Until InitFollow is called, the camera stays where it is.
        if (_followNode == null) return;
        
        // 跟随角色
        GlobalPosition = GlobalPosition.Lerp(_followNode.GlobalPosition, (float)delta * _followSpeed);
        // Zoom eases at a fixed rate of 1 per second, slower than the follow speed of 5.
        _camera.Zoom = _camera.Zoom.Lerp(_zoom, (float)delta * 1f);
    }

    /// <summary>
    /// 屏幕振动
    /// </summary>
    /// <param name="strength"></param>
    public void Shake(float strength)
    {
        _shakeNode.Shake(strength);
    }

    /// <summary>
    /// 屏幕缩放
    /// </summary>
    /// <param name="zoom"></param>
    public void SetZoom(Vector2 zoom)
    {
        _zoom = zoom;
    }

    /// <summary>
    /// 摄像机位置范围设置
    /// </summary>
    /// <param name="rect"></param>
    public void InitLimit(Rect2 rect)
    {
        // Casting to int truncates fractional bounds, for example 10.7 becomes 10.
        _camera.LimitLeft   = (int)rect.Position.X;
        _camera.LimitTop    = (int)rect.Position.Y;
        // Godot limits are absolute edges, so the right and bottom limits are the rect's far edges.
        _camera.LimitRight  = (int)rect.End.X;
        _camera.LimitBottom = (int)rect.End.Y;
    }
}
