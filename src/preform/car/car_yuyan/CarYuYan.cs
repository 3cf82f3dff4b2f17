/*
 * Sets the YuYan car code and idle sound path; EngineSoundPath keeps whatever BaseCars provides.
 */
namespace play_car.preform.car.car_yuyan;

public partial class CarYuYan : BaseCars
{
    public override CarCodes CarCode { get; protected set; } = CarCodes.YuYan;

    public override string IdleSpeedSoundPath { get; protected set; } =
        "res://assets/audio/car_audio/engine/8.wav";
}
