/*
 * Car type with no initial CarCode, so its code stays the enum's default value.
 */
using Godot;
using Godot.Collections;
using play_car.vo;
using play_car.vo.user_data;

namespace play_car.preform.car.car_one
{
    /// <summary>
    /// 金属
    /// </summary>
    public partial class CarOne : BaseCars
    {
        public override CarCodes CarCode { get; protected set; }
    }
}
