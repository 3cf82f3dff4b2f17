/*
 * Applies race weather: snow or rain instances an overlay under the camera, so it moves with the
 * view, and lowers the car's drift factor; other weather does nothing.
 */
using Godot;
using play_car.preform.car;
using play_car.vo.user_data;

namespace play_car.preform.map.util;

public class BaseMapUtil
{
    private PackedScene _snowScene = GD.Load<PackedScene>("res://preform/weather/WeatherSnow.tscn");
    private PackedScene _rainScene = GD.Load<PackedScene>("res://preform/weather/WeatherRain.tscn");

    public void WeatherSystem(Camera2D camera, Weather weather, BaseCars car)
    {
        if (weather == Weather.Snow)
        {
            var snow = _snowScene.Instantiate<ColorRect>();
            camera.AddChild(snow);
            // Snow passes twice the rain adjustment, -0.004 against -0.002.
            car.UpdateDriftFactor(-0.004f);
        }
        else if (weather == Weather.Rain)
        {
            var rain = _rainScene.Instantiate<ColorRect>();
            camera.AddChild(rain);
            car.UpdateDriftFactor(-0.002f);
        }
    }
}
