using Godot;

namespace play_car.preform.page.finish_game.reward_item;

/// <summary>
/// 结算奖励的一行
/// </summary>
public partial class RewardItem : HBoxContainer
{
    [Export] private Label _name;
    [Export] private Label _count;
    [Export] private Label _reward;

    private string _rewardName;
    private int _rewardValue;
    private int _countValue;

    /// <summary>
    /// A count of -1 means the row has no count, and its label is hidden.
    /// </summary>
    public void InitData(string name, int reward, int count = -1)
    {
        _rewardName = name;
        _rewardValue = reward;
        _countValue = count;
        _name.Text = name;
        _reward.Text = "+" + reward;
        _count.Text = count.ToString();
        _count.Visible = count != -1;
    }

    public int GetReward()
    {
        return _rewardValue;
    }

    public string GetRewardName()
    {
        return _rewardName;
    }

    public int GetCount()
    {
        return _countValue;
    }
}
