using Godot;
using play_car.vo;

namespace play_car.preform.car.car_r_002
{
    /// <summary>
    /// 动物赛车
    /// </summary>
    public partial class CarR002 : BaseCars
    {
        /// <summary>
        /// 车辆编码
        /// </summary>
        public override CarCodes CarCode { get; protected set; } = CarCodes.R002;
		
        
        /// <summary>
        /// 怠速音效路径
        /// </summary>
        public override string IdleSpeedSoundPath { get; protected set; } = "res://assets/audio/car_audio/engine/6.wav";
    }
}
