/*
 * Plain data for one leaderboard entry: rank, score, user name and user id.
 */
namespace play_car.vo.rank_data;

public class RankItem
{
    public int rank { get; set; }
    public int score { get; set; }
    public string userName { get; set; }
    
    public string userId { get; set; }
}
