/*
 * Tells BaseMap that this scene uses MapCode.Five for its shared logic.
 */
using play_car.vo.user_data;

namespace play_car.preform.map.map_5;

/// <summary>
/// 镰刀赛道
/// </summary>
public partial class Map5 : BaseMap
{

    protected override MapCode MapCode { get; set; } = MapCode.Five;

}
