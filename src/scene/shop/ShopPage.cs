/*
 * Shop screen that starts its own background track once in the tree, sends the player home on
 * close, and adds a new gift pack page as its child on each gift press.
 */
using Godot;
using play_car.global_node;

namespace play_car.scene.shop
{
    public partial class ShopPage : TextureRect
    {
        private PackedScene _giftScene = GD.Load<PackedScene>("res://preform/page/gift_pack_page/GiftPackPage.tscn");

        public override void _Ready()
        {
            base._Ready();
            GlobalManager.AudioNode.PlayBgm("res://assets/audio/bgm/shop/Boiler.ogg");
        }

        private void _on_close_button_pressed()
        {
            SceneManager.GoHome();
        }

        private void _on_gift_pressed()
        {
            var giftNode = _giftScene.Instantiate<preform.page.gift_pack_page.GiftPackPage>();
            AddChild(giftNode);
        }
    }
}
