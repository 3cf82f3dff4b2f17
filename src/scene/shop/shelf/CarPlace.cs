/*
 * Whether a car is shown in the shop or the garage.
 */
namespace play_car.scene.shop.shelf;

public enum CarPlace
{
    Shop,
    Garage
}
