/*
 * Creates one PropNode container at startup that parents both map items and skid marks, and keeps
 * a fixed pool of skid-mark instances. InitSkidMarkPool must run after _Ready, because it adds the
 * marks under that container. CreateSkidMark takes a mark from the queue, moves it and shows it,
 * and RecycleMark puts it back. ClearObject frees every child of the container, pooled marks
 * included, and empties both collections, so the pool has to be initialised again before marks can
 * appear.
 */
using System.Collections.Generic;
using Godot;
using play_car.preform.car.skidmark;
using play_car.preform.prop_node;

namespace play_car.global_node;

// 全局预制节点
public partial class GlobalGameObject : Node2D
{
    // 物品节点
    private PropNode _propNode;

    // 预制
    private PackedScene _propScene = GD.Load<PackedScene>("res://preform/prop_node/PropNode.tscn");

    // 刹车时的痕迹预制素材
    private PackedScene _skidMarkScene = GD.Load<PackedScene>("res://preform/car/skidmark/SkidMark.tscn");

    // 痕迹可用池子
    private readonly Queue<SkidMark> _markPool = new();

    // 使用中的痕迹.
    private readonly List<SkidMark> _activeMark = [];

    public override void _Ready()
    {
        base._Ready();
        _propNode = _propScene.Instantiate<PropNode>();
        AddChild(_propNode);
    }


    // 添加地图上的物品
    public void AddPropNode(Node2D child)
    {
        _propNode.AddChild(child);
    }

    // 初始化痕迹池子
    public void InitSkidMarkPool()
    {
        for (var i = 0; i < 150; i++)
        {
            var mark = _skidMarkScene.Instantiate<SkidMark>();
            mark.Visible = false;
            mark.Init(this);
            _markPool.Enqueue(mark);
            _propNode.AddChild(mark);
        }
    }

    // 回收到池子里
    public void RecycleMark(SkidMark mark)
    {
        _activeMark.Remove(mark);
        _markPool.Enqueue(mark);
    }

    // 创建新的痕迹
    public void CreateSkidMark(Vector2 position)
    {
        // Once all 150 marks are in use, further requests are dropped instead of growing the pool.
        if (_markPool.Count == 0) return;

        var mark = _markPool.Dequeue();
        if (mark.Visible)
        {
            return;
        }

        _activeMark.Add(mark);
        mark.GlobalPosition = position;
        mark.ShowSkidMark();
    }

    // 清理节点
    public void ClearObject()
    {
        // 删除物品
        foreach (var node in _propNode.GetChildren())
        {
            node.QueueFree();
        }

        // 删除池子
        _activeMark.Clear();
        _markPool.Clear();
    }

    // 获取节点
    public PropNode GetPropNode()
    {
        return _propNode;
    }
}
