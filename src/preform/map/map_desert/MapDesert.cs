/*
 * Marks this map as Desert; after base finish handling, two or more stars unlock West, whose own
 * map can in turn unlock Snow.
 */
using play_car.vo.user_data;
using play_car.vo;
using play_car.global_node;

namespace play_car.preform.map.map_desert;

/// <summary>
/// 西部赛道
/// </summary>
public partial class MapDesert : BaseMap
{

    protected override MapCode MapCode { get; set; } = MapCode.Desert;

    protected override void FinishGame(int star, float takeTime)
    {
        base.FinishGame(star, takeTime);
        if (star >= 2)
            GlobalManager.ResourceNode.UnlockMap(MapsData.GetMapDataByCode(MapCode.West));
    }
}
