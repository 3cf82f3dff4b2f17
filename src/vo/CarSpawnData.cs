using play_car.preform.car;
using play_car.vo.user_data;

namespace play_car.vo;

/// <summary>
/// Pairs a network peer with the name of the car it spawns and whether it is ready.
/// </summary>
public class CarSpawnData
{
    public int PeerId { get; set; }
    public string CarName { get; set; }
    public bool Ready { get; set; }
}
