/*
 * Builds a pseudo-3D car from a folder of PNG layers by stacking each layer as a child sprite, one
 * pixel above the previous one. Init stores the folder and frame width, then lists the layers,
 * orders them by the first number in each file name and creates the sprites. The rotation methods
 * give every layer the same angle and copy it to the optional collision shape. Two point lights go
 * on the middle layer, and EnableLight and LightShake work on them once Init has created them.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace play_car.preform.sprite_stack;
/// <summary>
/// 车辆精灵 改图片
/// </summary>
public partial class SpriteStack : Node2D
{
    /// <summary>
    /// Layers in stacking order, with index 0 at the bottom; the rotation methods read index 0, so
    /// at least one layer must exist.
    /// </summary>
    private readonly List<Sprite2Ds> _sprites = [];
    [Export] private float _frameTimes = 0.2f;
    /// <summary>
    /// Frame width in pixels, used to split each layer texture into horizontal animation frames.
    /// </summary>
    private float _defaultX = 32;
    /// <summary>
    /// 堆栈角度
    /// </summary>
    public float StackRotation { get; private set; }
    /// <summary>
    /// 资源路径
    /// </summary>
    [Export]
    public string ResourcePath { get; private set; }
    [Export] private CollisionShape2D _collisionShape;

    private PointLight2D _light1 { get; set; }
    private PointLight2D _light2 { get; set; }

    private PackedScene _lightScene = GD.Load<PackedScene>("res://preform/car/light/CarLight.tscn");


    public void SetCollisionShape(CollisionShape2D collision)
    {
        _collisionShape = collision;
    }


    /// <summary>
    /// 增加角度
    /// </summary>
    /// <param name="rotation"></param>
    /// <returns></returns>
    public float IncrRotation(float rotation)
    {
        foreach (var sprite2D in _sprites)
        {
            sprite2D.Rotation += rotation;
        }

        StackRotation = _sprites[0].Rotation;
        // Only this method wraps the value into [0, Tau), while the layers keep their unwrapped
        // angle; for example, 7.0 rad is reported as about 0.717.
        StackRotation = Mathf.Wrap(_sprites[0].Rotation, 0, Mathf.Tau);
        if (_collisionShape != null)
        {
            _collisionShape.Rotation = StackRotation;
        }

        return StackRotation;
    }

    /// <summary>
    /// 设置角度 角度制
    /// </summary>
    public float SetAngle(float rotation)
    {
        foreach (var sprite2D in _sprites)
        {
            // The value is in degrees, but StackRotation is read back in radians, so 90 returns
            // about 1.571.
            sprite2D.RotationDegrees = rotation;
        }

        StackRotation = _sprites[0].Rotation;

        if (_collisionShape != null)
        {
            _collisionShape.Rotation = StackRotation;
        }

        return StackRotation;
    }

    /// <summary>
    /// 设置角度 弧度
    /// </summary>
    public float SetRadian(float radian)
    {
        foreach (var sprite2D in _sprites)
        {
            sprite2D.Rotation = radian;
        }

        StackRotation = _sprites[0].Rotation;

        if (_collisionShape != null)
        {
            _collisionShape.Rotation = StackRotation;
        }

        return StackRotation;
    }


    public void Init(string path, float defaultX)
    {
        ResourcePath = path;
        _defaultX = defaultX;
        RenderCarSprite();
    }

    /// <summary>
    /// 渲染car 图片
    /// </summary>
    private void RenderCarSprite()
    {
        if (string.IsNullOrEmpty(ResourcePath))
        {
            return;
        }

        var files = ListFiles(ResourcePath);
        if (files.Count == 0)
        {
            return;
        }


        for (var i = 0; i < files.Count; i++)
        {
            var imagePath = files[i];

            var sprite2D = new Sprite2Ds();
            sprite2D.Texture = ResourceLoader.Load<Texture2D>(imagePath, null, ResourceLoader.CacheMode.Reuse);
            // A 256 px wide texture with a frame width of 32 gives 8 frames; integer truncation
            // drops any partial frame.
            sprite2D.Hframes = (int)(sprite2D.Texture.GetSize().X / _defaultX);

            // Each layer sits i pixels higher than the bottom layer, which produces the stacked
            // look.
            sprite2D.Position += new Vector2(0, -i);
            sprite2D.FrameTime = _frameTimes;

            AddChild(sprite2D);
            _sprites.Add(sprite2D);

            // The lights go on the middle layer; with 10 files that is i == 5.
            if (i == files.Count / 2)
            {
                _light1 = _lightScene.Instantiate<PointLight2D>();
                // The lights are 40 px ahead and ±4 px to the side, and they are parented to the
                // layer so they turn with it.
                _light1.Offset = new Vector2(40, -4);
                sprite2D.AddChild(_light1);
                _light1.Enabled = false;

                _light2 = _lightScene.Instantiate<PointLight2D>();
                _light2.Offset = new Vector2(40, 4);
                sprite2D.AddChild(_light2);
                _light2.Enabled = false;
            }
        }
    }

    public void EnableLight(bool enable)
    {
        // The lights are created only by RenderCarSprite after it finds at least one layer.
        _light1.Enabled = enable;
        _light2.Enabled = enable;
    }

    private Tween _lightTween;

    /// <summary>
    /// 灯光闪烁
    /// </summary>
    public void LightShake()
    {
        // Stopping the previous tween keeps overlapping calls from animating energy at the same
        // time.
        _lightTween?.Kill();
        _lightTween = GetTree().CreateTween()
                   .SetEase(Tween.EaseType.InOut)//缓动
                   .SetTrans(Tween.TransitionType.Elastic)//动画轨迹
                   .SetLoops(2);

        // Both energy tweens run together, and the whole pair repeats twice because of
        // SetLoops(2).
        _lightTween.SetParallel();
        _lightTween.TweenProperty(_light1, "energy", GD.RandRange(0.1F, 0.5), 0.1F);
        _lightTween.TweenProperty(_light2, "energy", GD.RandRange(0.1F, 0.5), 0.1F);
        // When the tween finishes, energy returns to full brightness.
        _lightTween.Connect(Tween.SignalName.Finished, Callable.From(() =>
        {
            _light1.Energy = 1;
            _light2.Energy = 1;
        }));
    }


    /// <summary>
    /// 列出目录下所有 png 图片 按文件名中的数字排序
    /// </summary>
    private List<string> ListFiles(string folderPath)
    {
        var fileList = new List<string>();

        using var dir = DirAccess.Open(folderPath);
        if (dir == null)
        {
            GD.Print("无法打开目录: " + folderPath);
            return fileList;
        }

        dir.ListDirBegin();
        var file = dir.GetNext();

        while (file != "")
        {
            // This matches the .import sidecar files; cutting the last seven characters removes
            // ".import" and leaves the .png name for ResourceLoader.
            if (!dir.CurrentIsDir() && file.EndsWith(".png.import"))
            {
                fileList.Add(file[..^7]);
            }

            file = dir.GetNext();
        }

        dir.ListDirEnd();

        var orderedFiles = fileList.OrderBy(f =>
        {
            // The first run of digits sets the order, so "car_12.png" sorts as 12; names with no
            // digits go last.
            var m = Regex.Match(f, @"\d+");
            return m.Success ? int.Parse(m.Value) : int.MaxValue;
        });

        return orderedFiles.Select(name => folderPath.TrimEnd('/') + "/" + name).ToList();
    }


    public List<Sprite2Ds> GetSprites()
    {
        // This returns the internal list itself, not a copy.
        return _sprites;
    }
}
