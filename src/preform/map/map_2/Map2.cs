/*
 * Tells the shared BaseMap logic that this scene is MapCode.Two.
 */
using play_car.vo.user_data;
namespace play_car.preform.map.map_2;

/// <summary>
/// 森林赛道
/// </summary>
public partial class Map2 : BaseMap
{
    protected override MapCode MapCode { get; set; } = MapCode.Two;

}
