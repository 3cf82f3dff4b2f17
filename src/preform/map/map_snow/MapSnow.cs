/*
 * Snow track map: finishing keeps the base handling, then earning at least one star unlocks the
 * Five map, while zero stars unlocks nothing.
 */
using Godot;
using play_car.global_node;
using play_car.vo;
using play_car.vo.user_data;

namespace play_car.preform.map.map_snow;

public partial class MapSnow : BaseMap
{
    protected override MapCode MapCode { get; set; } = MapCode.Snow;

    protected override void FinishGame(int star, float takeTime)
    {
        base.FinishGame(star, takeTime);
        if (star >= 1)
        {
            GlobalManager.ResourceNode.UnlockMap(MapsData.GetMapDataByCode(MapCode.Five));
        }
    }
}
