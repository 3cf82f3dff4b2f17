/*
 * Builds a sprite stack from a folder of images, also inside the editor. It collects the PNG names
 * behind the folder's `.png.import` entries and sorts them by the first number in each name. It
 * then adds one Sprite2D per image, each layer one pixel higher than the last and all rotated by
 * `_rotation`.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace play_car.preform.car.test_car;

[Tool]
public partial class TestCar : Node2D
{
    [Export] private string _path;

    [Export] private float _rotation;

    public override void _Ready()
    {
        GD.Print("TestCar._Ready()", _path);
        base._Ready();
        RenderCarSprite();
    }

    private void RenderCarSprite()
    {
        // A folder that cannot be opened or holds no images adds nothing.
        var list = ListFiles(_path);
        if (list.Count == 0)
        {
            return;
        }

        for (int i = 0; i < list.Count; i++)
        {
            var sprite = new Sprite2D();
            // Reuse cache mode shares an already-loaded texture instead of loading it again.
            sprite.Texture = ResourceLoader.Load<Texture2D>(list[i], null, ResourceLoader.CacheMode.Reuse);
            // Layer i is drawn i pixels above the first layer, which gives the stacked 3D look.
            sprite.Position += new Vector2(0, -i);
            sprite.Rotation = _rotation;
            AddChild(sprite);
        }
    }

    private List<string> ListFiles(string folderPath)
    {
        var list = new List<string>();

        using var dir = DirAccess.Open(folderPath);
        if (dir == null)
        {
            GD.Print($"无法打开目录: {folderPath}");
            return list;
        }

        dir.ListDirBegin();
        string fileName = dir.GetNext();

        while (fileName != "")
        {
            if (!dir.CurrentIsDir())
            {
                if (fileName.EndsWith(".png.import"))
                {
                    // Removes ".import" (7 characters): "car_3.png.import" becomes "car_3.png".
                    list.Add(fileName[..^7]);
                }
            }

            fileName = dir.GetNext();
        }

        dir.ListDirEnd();

        return list.OrderBy(fileName =>
            {
    // Sorts by the first run of digits as a number, so "2.png" comes before "10.png". Names
    // without digits go last.
    var m = Regex.Match(fileName, @"\d+");
    return m.Success ? int.Parse(m.Value) : int.MaxValue;
}).Select(file => folderPath.TrimEnd('/') + "/" + file).ToList();


    }
}
