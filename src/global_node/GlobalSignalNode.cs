/*
 * Declares Godot signals that carry the part or car data picked in the shop to any connected
 * listener.
 */
using Godot;
using play_car.preform.parts;
using play_car.vo.user_data;

namespace play_car.global_node
{
    public partial class GlobalSignalNode : Node
    {
        [Signal]
        public delegate void ShopSelectPartEventHandler(BasePart part);
        [Signal]
        public delegate void ShopSelectCarEventHandler(CarData carData);
    }
}
