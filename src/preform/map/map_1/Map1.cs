/*
 * Rainy runway map that, after the base finish handling, also unlocks the Desert map once the
 * result earns two or more stars.
 */
using Godot;
using play_car.global_node;
using play_car.vo;
using play_car.util;
using play_car.vo.user_data;

namespace play_car.preform.map.map_1;

public partial class Map1 : BaseMap
{
	protected override MapCode MapCode { get; set; } = MapCode.RainyRunway;

	protected override void FinishGame(int star, float taskTime)
	{
		base.FinishGame(star, taskTime);
		if (star >= 2)
		{
			GlobalManager.ResourceNode.UnlockMap(MapsData.GetMapDataByCode(MapCode.Desert));
		}
	}
}
