/*
 * Where a part is: in the shop, on a car or in the bag.
 */
namespace play_car.preform.parts;

// 配件所在位置
public enum PartPlace
{
    Shop,
    Car,
    Bag,
}
