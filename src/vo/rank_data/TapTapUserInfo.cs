/*
 * Plain data holder with four string properties: a user name plus kid, macKey and openId values.
 */
namespace play_car.vo.rank_data;

public class TapTapUserInfo
{
    public string name { get; set; }
    public string kid { get; set; }
    public string macKey { get; set; }
    public string openId { get; set; }
}
