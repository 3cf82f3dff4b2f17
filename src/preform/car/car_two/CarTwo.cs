/*
 * Configures a BaseCars subclass with the Jeep car code and its own engine and idle sound resource
 * paths.
 */
namespace play_car.preform.car.car_two;

public partial class CarTwo : BaseCars
{
    public override CarCodes CarCode { get; protected set; } = CarCodes.Jeep;

    public override string EngineSoundPath { get; protected set; } =
        "res://assets/audio/car_audio/speed_up/1.wav";
    
    public override string IdleSpeedSoundPath { get; protected set; } =
        "res://assets/audio/car_audio/engine/9.wav";
}
