/*
 * Labels one stat and passes its value to a Bar, which holds the base value, scale and format and
 * adds up the changes.
 */
using Godot;
using play_car.preform.ui.car_upgrade.car_data_bar.bar;

namespace play_car.preform.ui.car_upgrade.car_data_bar;

public partial class CarDataBar : Control
{
    [Export] private Label _nameLabel;
    [Export] private Bar _bar;


    public void InitDataBar(string name, float baseData, float scale = 1, string format = "0.0")
    {
        _nameLabel.Text = name;
        _bar.InitData(baseData, scale, format);
    }

    public void UpdateData(float data)
    {
        // A zero change is dropped, so the label is not reset and the bar is not redrawn.
        if (data == 0)
        {
            return;
        }
        _bar.IncData(data);
    }
}
