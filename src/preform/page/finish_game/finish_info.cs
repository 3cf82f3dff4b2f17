/*
 * Two plain data structs: reward history rows (name, count, reward) and ranking rows (user name,
 * rank, time taken, own-row flag).
 */
using Godot;
using Godot.Collections;

namespace play_car.preform.page.finish_game;

// 奖励历史记录
public struct RewardHistory
{
    public string Name;
    public int Count;
    public int Reward;
}

// 用户等级
public struct UserGrade
{
    public string UserName;
    public int Rank;
    public float CostTime;
    public bool Self;
}
