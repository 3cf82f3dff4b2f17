using Godot;
using play_car.vo;

namespace play_car.preform.car.car_3
{
    /// <summary>
    /// R001, 推荐
    /// </summary>
    public partial class CarThree : BaseCars
    {
        /// <summary>
        /// 车辆编码
        /// </summary>
        public override CarCodes CarCode { get; protected set; } = CarCodes.R001;
    }
}
