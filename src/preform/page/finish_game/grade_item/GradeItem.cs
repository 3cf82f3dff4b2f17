/*
 * Fills one row of the finishing ranking with the rank, the player name and the cost time
 * formatted by StringUtil. The row is tinted yellow for the player's own result and white
 * otherwise, so a reused row loses an earlier highlight.
 */
using Godot;
using play_car.util;

namespace play_car.preform.page.finish_game.grade_item;

/// <summary>
/// 结算排名的一行
/// </summary>
public partial class GradeItem : HBoxContainer
{
    [Export] private Label _rank;
    [Export] private Label _userName;
    [Export] private Label _costTime;

    public void InitData(int rank, string userName, float costTime, bool self)
    {
        _rank.Text = rank.ToString();
        _userName.Text = userName;
        _costTime.Text = StringUtil.TaskTimeToString(costTime);
        // 玩家自己的成绩标黄
        Modulate = self ? Colors.Yellow : Colors.White;
    }
}
