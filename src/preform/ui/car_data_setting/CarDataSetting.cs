/*
 * Editing panel for one car's tuning values: InitData fetches the car's data and builds one bar
 * per stat, and each bar writes straight into that data through its callback. Save persists user
 * data and closes; reset copies back the values recorded the first time any panel opened that car,
 * persists them and closes. Exit only closes, so edits already written stay in the data.
 */
using System;
using Godot;
using play_car.global_node;
using play_car.vo;
using play_car.vo.user_data;

namespace play_car.preform.ui.car_data_setting;

public partial class CarDataSetting : Control
{
    [Export] private VBoxContainer _box;
    private PackedScene _bar = GD.Load<PackedScene>("res://preform/ui/data_bar/DataBar.tscn");
    private CarData _data;
    /// <summary>
    /// It is static and filled with TryAdd, so it keeps one snapshot per car code for the whole
    /// run, shared by every panel instance.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<car.CarCodes, CarData> _original = new();
    public void InitData(car.CarCodes code)
    {
        _data = CarsData.GetCarDataByCode(code);
        _original.TryAdd(code, CarData.CopyCarData(_data));
        // Each bar's Action sets the field on _data whenever the bar invokes it, before any save.
        InitBar(new data_bar.DataBarVo {
            Name = "最大速度",
            Value = _data.MaxSpeed,
            Max = 500,
            Min = 10
        }, Callable.From(new Action<float>(v => _data.MaxSpeed = v)));
        InitBar(new data_bar.DataBarVo {
            Name = "加速度",
            Value = _data.AccelerationFactor,
            Min = 10,
            Max = 500
        }, Callable.From(new Action<float>(v => _data.AccelerationFactor = v)));
        InitBar(new data_bar.DataBarVo {
            Name = "抓地力",
            Value = _data.DriftFactor,
            Max = 0.1f,
            Step = 0.001
        }, Callable.From(new Action<float>(v => _data.DriftFactor = v)));
        InitBar(new data_bar.DataBarVo {
            Name = "转向速度",
            Value = _data.SteeringSpeed,
            Max = 500,
            Min = 10
        }, Callable.From(new Action<float>(v => _data.SteeringSpeed = v)));
        InitBar(new data_bar.DataBarVo {
            Name = "氮气容量",
            Value = _data.No2,
            Max = 200
        }, Callable.From(new Action<float>(v => _data.No2 = v)));
    }

    private void InitBar(data_bar.DataBarVo vo, Callable callable)
    {
        data_bar.DataBar bar = _bar.Instantiate<data_bar.DataBar>();
        // Bars stack in the VBoxContainer in call order.
        _box.AddChild(bar);
        bar.Init(vo, callable);
    }

    private void _on_exit_pressed()
    {
        QueueFree();
    }

    private void _on_save_pressed()
    {
        if (_data == null) return;
        GlobalManager.ResourceNode.SaveUserData(true);
        QueueFree();
        GD.Print("保存成功");
    }

    private void _on_reset_pressed()
    {
        UserResource res = GlobalManager.ResourceNode;
        // _data is the catalogue entry itself, so reset reads the copy taken before any edit.
        CarData original = _original[_data.CarCode];
        _data.MaxSpeed = original.MaxSpeed;
        _data.AccelerationFactor = original.AccelerationFactor;
        _data.DriftFactor = original.DriftFactor;
        _data.No2 = original.No2;
        _data.SteeringSpeed = original.SteeringSpeed;
        // Reset also saves user data, as save does.
        res.SaveUserData(true);
        QueueFree();
    }
}
