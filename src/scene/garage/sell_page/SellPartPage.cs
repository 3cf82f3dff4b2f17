/*
 * Confirmation dialog for selling one part back for half of its price. InitData must run before
 * the buttons are used: it stores the part and shows the refund amount with its currency icon. On
 * yes, the part is removed from the loose-part list or, if it is not there, from a car's list. The
 * player is then refunded, any selected shop box is freed, and listeners are told the selection is
 * now empty. Either button closes the dialog.
 */
using Godot;
using play_car.global_node;
using play_car.scene.shop.shelf.part_box;
using play_car.util;
using play_car.vo;
using play_car.vo.user_data;
using PartData = play_car.vo.PartData;

namespace play_car.scene.garage.sell_page;

public partial class SellPartPage : Control
{

    [Export] private Label _price;
    [Export] private TextureRect _priceRect;

    private PartData _partData;

    public void InitData(PartData data)
    {
        _partData = data;
        // The label shows the same half price that _on_yes_pressed later pays back.
        _price.Text = (data.Price / 2).ToString();
        // Only diamond parts change the icon; any other price type keeps the texture set in the
        // scene.
        if (data.PriceType == PriceType.Diamond)
        {
            _priceRect.Texture = GD.Load<Texture2D>("res://assets/images/ui/garage_ui/diamond.png");
        }
    }

    private void _on_yes_pressed()
    {
        UserData data = GlobalManager.ResourceNode.GetUserData();
        // Remove returns false when the code is not among the loose parts, and only then are the
        // cars searched.
        if (!data.Parts.Remove(_partData.Code))
        {
            foreach (var value in data.CarsData.Values)
            {
                // The break stops at the first car that held the code, so at most one entry is
                // removed.
                if(value.Remove(_partData.Code))break;
            }
        }
        // The first UpdateCoin argument takes coins and the second diamonds, so the refund goes
        // back in the currency the part was bought with. UpdateCoin saves, so the removal is saved too.
        if(_partData.PriceType == PriceType.Diamond)GlobalManager.ResourceNode.UpdateCoin(0, _partData.Price / 2);
        else GlobalManager.ResourceNode.UpdateCoin(_partData.Price / 2, 0);
        GlobalManager.MsgTips("出售成功", false, 1f);
        GamePlatformHandler.UnlockAchievement("YOUR_ACHIEVEMENT_ID");
        // IsInstanceValid skips a box that was already freed, so QueueFree is never called on a
        // disposed node.
        if (PartBoxItem.SelectPart != null && IsInstanceValid(PartBoxItem.SelectPart))
        {
            PartBoxItem.SelectPart.QueueFree();
        }
        // The null is cast to PartBoxItem so the signal carries a typed empty selection.
        GlobalManager.GlobalSignal.EmitSignal(GlobalSignalNode.SignalName.ShopSelectPart, (PartBoxItem)null);
        QueueFree();
    }

    private void _on_no_pressed()
    {
        QueueFree();
    }
}
