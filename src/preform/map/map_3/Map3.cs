/*
 * Ties this map to GiantStoneIsland and adds an unlock rule on top of the base finish handling.
 */
using play_car.global_node;
using play_car.vo;
using play_car.vo.user_data;
namespace play_car.preform.map.map_3;

/// <summary>
/// 巨石岛
/// </summary>
public partial class Map3 : BaseMap
{

    protected override MapCode MapCode { get; set; } = MapCode.GiantStoneIsland;

    protected override void FinishGame(int star, float takeTime)
    {
        base.FinishGame(star, takeTime);
        // RainyRunway unlocks only after a collision-free run that earned at least one star.
        if (PlayerCar.CollisionsCount == 0 && star >= 1)
            GlobalManager.ResourceNode.UnlockMap(MapsData.GetMapDataByCode(MapCode.RainyRunway));
    }
}
