/*
 * Shows the player's coin and diamond balances, filled from user data on ready and then kept
 * current through the resource node's balance-change signal, animating each changed label to its
 * new balance over one second.
 */
using Godot;
using play_car.global_node;
using play_car.vo.user_data;

namespace play_car.preform.ui.coin_box;


public partial class CoinBox : HBoxContainer

{
    [Export] private Label _coinLabel;
	[Export] private Label _diamondLabel;
	
	public override void _Ready()
	{
		base._Ready();
		UserData userData = GlobalManager.ResourceNode.GetUserData();
		_coinLabel.Text = userData.GoldCoin.ToString();
		_diamondLabel.Text = userData.Diamond.ToString();
		GlobalManager.ResourceNode.Connect(UserResource.SignalName.BalanceChanged,new Callable(this,MethodName.BalanceChanged));
	}

	private void BalanceChanged(int code,int balance)
	{
		if (code == (int)UserResourceType.COINS)
		{
			// The tween starts from the number already shown, so a change that arrives
			// mid-animation continues from the partly counted value.
			int origin=_coinLabel.Text.ToInt();
		   Tween tween= CreateTween();
		  tween.TweenMethod(Callable.From((int i) => { _coinLabel.Text = i.ToString(); }), origin,
		   balance, 1.0f);
			// On finish the exact balance is written once more, so the label always ends on it.
			tween.Finished += () => { _coinLabel.Text = balance.ToString(); };
		}
		else if (code == (int)UserResourceType.DIAMONDS)
		{
			int origin=_diamondLabel.Text.ToInt();
			Tween tween= CreateTween();
			tween.TweenMethod(Callable.From((int i) => { _diamondLabel.Text = i.ToString(); }), origin,
				balance, 1.0f);
			tween.Finished += () => { _diamondLabel.Text = balance.ToString(); };	
		}
	}
}
