/*
 * Car model codes; every new save starts with Yellow.
 */
namespace play_car.preform.car;

public enum CarCodes
{
    Yellow,
    Jeep,
    R001,
    YuYan,
    Blue,
    R002,
    B001,
    Five,
}
