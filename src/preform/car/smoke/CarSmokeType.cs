/*
 * Kinds of smoke a car gives off: gas or dust.
 */
namespace play_car.preform.car.smoke;

public enum CarSmokeType
{
    Gas,
    Dust
}
