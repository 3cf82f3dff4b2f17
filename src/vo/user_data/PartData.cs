/*
 * Godot resource pairing a part code with two counts, Count and LessCount.
 */
using Godot;

namespace play_car.vo.user_data;

public partial class PartData : Resource
{
    public PartCode Code { get; set; }
    public int Count { get; set; }
    public int LessCount { get; set; }
}
