/*
 * Shows one row of parts and tracks the single selected part across all rows through a static
 * field. Clicking a part deselects the previous one, plays a click sound, marks the new one and
 * announces it with ShopSelectPart.
 */
using System;
using System.Collections.Generic;
using Godot;
using play_car.global_node;
using play_car.preform.parts;
using play_car.vo;

namespace play_car.scene.shop.shelf.part_box;

public partial class PartBoxItem : TextureRect
{
    [Export] private HBoxContainer _box;

    /// <summary>
    /// Static, so every row shares it and it can outlive the node it refers to; readers check
    /// IsInstanceValid first.
    /// </summary>
    public static BasePart SelectPart;

    public override void _Ready()
    {
        base._Ready();
        foreach (var child in _box.GetChildren())
        {
            child.QueueFree();
        }
    }

    public void AddPart(List<PartData> parts)
    {
        foreach (var data in parts)
        {
            var part = PartsData.GetBasePartByCode(data.Code);
            _box.AddChild(part);
            // The lambda captures this iteration's part, so each handler selects its own part.
            part.Connect(Control.SignalName.GuiInput, Callable.From(new Action<InputEvent>(@event =>
            {
                if (@event.IsActionPressed("click"))
                {
                    if(SelectPart != null && GodotObject.IsInstanceValid(SelectPart))
                        SelectPart.SelectTagSwitch(false);
                    GlobalManager.AudioNode.ClickMachineSound.Play();
                    part.SelectTagSwitch(true);
                    SelectPart = part;
                    GlobalManager.GlobalSignal.EmitSignal(GlobalSignalNode.SignalName.ShopSelectPart, part);
                }
            })));

        }
    }
}
