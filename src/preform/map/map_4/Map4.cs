/*
 * Marks this map as West; after the base finish logic runs, two or more stars unlock Snow.
 */
using Godot;
using play_car.global_node;
using play_car.vo;
using play_car.vo.user_data;

namespace play_car.preform.map.map_4;

public partial class Map4 : BaseMap
{
    protected override MapCode MapCode { get; set; } = MapCode.West;

    protected override void FinishGame(int star, float takeTime)
    {
        base.FinishGame(star, takeTime);
        if (star >= 2)
            GlobalManager.ResourceNode.UnlockMap(MapsData.GetMapDataByCode(MapCode.Snow));
    }
}
