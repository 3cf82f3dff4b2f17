using Godot;
using play_car.vo;

namespace play_car.preform.car.car_blue
{
    /// <summary>
    /// 小车
    /// </summary>
    public partial class CarBlue : BaseCars
    {
        /// <summary>
        /// 车辆编码
        /// </summary>
        public override CarCodes CarCode { get; protected set; } = CarCodes.Blue;

        /// <summary>
        /// 怠速音效路径
        /// </summary>
        public override string IdleSpeedSoundPath { get; protected set; } = "res://assets/audio/car_audio/engine/3.wav";
    }
}
