/*
 * Shows as many of the three stars as InitStar's count allows: 0 or less hides all of them, and
 * anything above 3 still shows three.
 */
using Godot;

namespace play_car.preform.page.finish_game.reward_star;

/// <summary>
/// 结算星级，三颗星
/// </summary>
public partial class RewardStar : HBoxContainer
{
    [Export] private TextureRect _star1;
    [Export] private TextureRect _star2;
    [Export] private TextureRect _star3;

    public void InitStar(int star)
    {
        _star1.Visible = star >= 1;
        _star2.Visible = star >= 2;
        _star3.Visible = star >= 3;
    }
}
