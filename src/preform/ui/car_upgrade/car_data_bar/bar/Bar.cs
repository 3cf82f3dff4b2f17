/*
 * Draws a stat as a gray base bar followed by a green or red segment for the summed change, with a
 * label showing base plus change.
 */
using Godot;

namespace play_car.preform.ui.car_upgrade.car_data_bar.bar;

public partial class Bar : Control
{
    [Export] private Label _value;
    
    private float _baseData = 100;
    private float _incData = 0;
    private Color _incColor = Colors.DarkGreen;
    private float _dataScale = 1; //1px = 1 Data
    private string _format = "0.0";

    public void InitData(float baseData, float scale = 1, string format = "0.0")
    {
        _baseData = baseData;
        _dataScale = scale;
        _format = format;
        // IncData(0) refreshes the label and the drawing, and any change added before InitData is
        // kept.
        IncData(0);
    }

    public void IncData(float data)
    {
        _incData += data;
        // When the net change is zero, the color from the last change stays.
        if (_incData > 0)
        {
            _incColor = Colors.DarkGreen;
        }
        else if (_incData < 0)
        {
            _incColor = Colors.DarkRed;
        }
        
        _value.Text = GetData().ToString(_format);
        // With base 100, scale 2 and change 10, the label sits at 225; with a change of -10 it
        // stays at 205, just past the gray bar.
        if (_incData > 0)
        {
            _value.Position = new Vector2(GetData() * _dataScale + 5, 0);
        }
        else
        {
            _value.Position = new Vector2(_baseData * _dataScale + 5, 0);            
        }
        
        QueueRedraw();
    }

    public float GetData()
    {
        return _baseData + _incData;
    }

    public override void _Draw()
    {
        base._Draw();
        DrawRect(new Rect2(new Vector2(0,0), new Vector2(_baseData * _dataScale, 15)), Colors.DarkGray);
        DrawRect(new Rect2(new Vector2(_baseData * _dataScale,0), new Vector2(_incData * _dataScale, 15)), _incColor);
    }
}
