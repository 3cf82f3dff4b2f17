using Godot;
using play_car.vo;

namespace play_car.preform.car.car_b001
{
    /// <summary>
    /// 小车
    /// </summary>
    public partial class CarB001 : BaseCars
    {
        /// <summary>
        /// 车辆编码
        /// </summary>
        public override CarCodes CarCode { get; protected set; } = CarCodes.B001;

        /// <summary>
        /// 怠速音效路径
        /// </summary>
        public override string IdleSpeedSoundPath { get; protected set; } = "res://assets/audio/car_audio/engine/4.wav";
    }
}
