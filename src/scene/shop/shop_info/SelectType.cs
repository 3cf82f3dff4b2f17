/*
 * What is selected: nothing, a car or a part.
 */
namespace play_car.scene.shop.shop_info;

// 选择类型
internal enum SelectType
{
    Null,
    Car,
    Part
}
