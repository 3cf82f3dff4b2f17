/*
 * Labelled slider row that Init fills from a DataBarVo (name, range, step, start value) and a
 * stored callback. The callback gets the slider value as a float when a drag ends with a change or
 * when the add or sub button steps it; moving the slider only updates the shown number.
 */
using Godot;


namespace play_car.preform.ui.data_bar;


public partial class DataBar : Control
{
    [Export]
    private Label _name;
    [Export]
    private Label _value;
    [Export]
    private HSlider _slider;
    private Callable _callable;

    public void Init(DataBarVo vo, Callable callable)
    {
        _name.Text = vo.Name;
       _slider.MaxValue = vo.Max;
       _slider.MinValue = vo.Min;
        _slider.Step = vo.Step;
        _slider.Value = vo.Value;
        _value.Text=$"{vo.Value}";
        _callable = callable;
    }

    /// <summary>
    /// Updates only the label, so the callback is not run on every tick of a drag.
    /// </summary>
    private void value_changed(float value)
    {
        _value.Text=$"{value}";
    }

    private double GetValue()
    {
        return _slider.Value;
    }

    private void _on_drag_ended(bool changed)
    {
        if (changed)
        {
           _callable.Call( ((float)_slider.Value));
        }
    }


    private void _on_sub_pressed()
    {
       // The callback runs on every press, even when the slider is already at its limit.
       _slider.Value -= _slider.Step;
        _callable.Call( ((float)_slider.Value));
    }

    private void _on_add_pressed()
    {
        _slider.Value += _slider.Step;
        _callable.Call( ((float)_slider.Value));
    }
}

public class DataBarVo
{
    public string Name;
    public float Min = 0;
    public float Max = 100;
    public float Value = 0;
    public double Step = 1;
}
