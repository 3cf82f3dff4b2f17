/*
 * Checks car upgrading, car tuning, the shop and the garage. It first builds by hand the child
 * layouts those scenes need (part slots, bag items and shelf pages) and packs them over the scene
 * paths with Layouts.Pack before the scene is opened. Helpers collect the parts and cars placed on
 * a shelf, click a node by emitting its GuiInput signal, and round stats to 3 decimals so computed
 * and displayed values compare exactly. The tests move parts between bag and car, edit and reset a
 * car's data, buy with coins and diamonds, and sell parts for half price. A direct file load or a
 * second boot then confirms the changes reached user_data.tres.
 */
using System;
using System.IO;
using System.Linq;
using Godot;
using play_car.global_node;
using play_car.preform.car;
using play_car.preform.page.gift_pack_page;
using play_car.preform.parts;
using play_car.preform.ui.car_data_setting;
using play_car.preform.ui.car_upgrade;
using play_car.preform.ui.car_upgrade.bag_part_item;
using play_car.preform.ui.car_upgrade.car_data_bar;
using play_car.preform.ui.car_upgrade.car_data_bar.bar;
using play_car.preform.ui.car_upgrade.car_part_slot;
using play_car.preform.ui.coin_box;
using play_car.preform.ui.data_bar;
using play_car.preform.ui.select_car_page.car_card_info;
using play_car.scene.car_list;
using play_car.scene.garage;
using play_car.scene.garage.car_info;
using play_car.scene.garage.sell_page;
using play_car.scene.map_list;
using play_car.scene.shop;
using play_car.scene.shop.shelf;
using play_car.scene.shop.shelf.car_box;
using play_car.scene.shop.shelf.part_box;
using play_car.scene.shop.shop_info;
using play_car.vo;
using play_car.vo.user_data;
using Xunit;

namespace play_car.tests;

/// <summary>Jobs 7, 8, 14 and 15: car upgrade, car tuning, shop and garage.</summary>
public class UpgradeShopTests
{
    /// <summary>
    /// With Persist, the connections made below are stored in the packed scene, so every instance
    /// of it keeps them.
    /// </summary>
    private const uint Persist = (uint)GodotObject.ConnectFlags.Persist;
    /// <summary>
    /// These are the CarUpgrade fields of the six stat bars, in the same order as Stats.
    /// </summary>
    private static readonly string[] Bars = { "_speedBar", "_accelerationBar", "_driftBar", "_no2Bar", "_no2Strength", "_steeringSpeed" };

    /// <summary>A CarPartSlot and a BagPartItem whose _center reports its children to them, as their scenes wire it.</summary>
    private static void PackPartHolders()
    {
        // Each holder gets a Center child, the _center field pointing at it, and a persistent
        // signal. The slot hears ChildOrderChanged and the bag item hears ChildExitingTree.
        var slot = new CarPartSlot();
        var center = new CenterContainer { Name = "Center" };
        slot.AddChild(center);
        slot.Set("_center", center);
        center.Connect(Node.SignalName.ChildOrderChanged, new Callable(slot, "_on_child_order_changed"), Persist);
        Layouts.Pack(slot, "res://preform/ui/car_upgrade/car_part_slot/CarPartSlot.tscn");
        var item = new BagPartItem();
        center = new CenterContainer { Name = "Center" };
        item.AddChild(center);
        item.Set("_center", center);
        center.Connect(Node.SignalName.ChildExitingTree, new Callable(item, "_on_child_exiting_tree"), Persist);
        Layouts.Pack(item, "res://preform/ui/car_upgrade/bag_part_item/BagPartItem.tscn");
    }

    /// <summary>A shop or garage page holding a ShopShelf (PartBox and ShopCarBox under its two VBoxes), an info panel and a CoinBox.</summary>
    private static void PackShelfPage(Node page, CarPlace place, Control info, string path)
    {
        // The car shelf starts hidden, so the part shelf shows first. _partShop and _carShop are
        // set so the shelf can switch between them.
        var shelf = new ShopShelf { Name = "ShopShelf", Place = place };
        var parts = new VBoxContainer { Name = "PartShop" };
        var cars = new VBoxContainer { Name = "CarShop", Visible = false };
        parts.AddChild(new PartBox { Name = "PartBox" });
        cars.AddChild(new ShopCarBox { Name = "ShopCarBox" });
        shelf.AddChild(parts);
        shelf.AddChild(cars);
        shelf.Set("_partShop", parts);
        shelf.Set("_carShop", cars);
        page.AddChild(shelf);
        // The info panel is named after its type, so pages find it later as "ShopInfo" or
        // "CarInfo".
        info.Name = info.GetType().Name;
        page.AddChild(info);
        page.AddChild(new CoinBox { Name = "CoinBox" });
        Layouts.Pack(page, path);
    }

    /// <summary>
    /// Flattens every PartBox row's _box children, in row order, into one array of parts.
    /// </summary>
    private static BasePart[] Parts(Node page) => page.GetNode("ShopShelf/PartShop/PartBox").GetChildren()
        .SelectMany(box => Game.Get<HBoxContainer>(box, "_box").GetChildren()).Cast<BasePart>().ToArray();

    private static BoxCar[] Cars(Node page, out int rows)
    {
        // rows counts the ShopCarBox rows. The result flattens each row's _hbox into the car list.
        var items = page.GetNode("ShopShelf/CarShop/ShopCarBox").GetChildren();
        rows = items.Count;
        return items.SelectMany(row => Game.Get<HBoxContainer>(row, "_hbox").GetChildren()).Cast<BoxCar>().ToArray();
    }

    private static void Click(Node node) => node.EmitSignal(Control.SignalName.GuiInput, Game.Click);

    private static string[] Texts(Node panel, string box = "_info") => Game.Get<VBoxContainer>(panel, box).GetChildren().Cast<Label>().Select(l => l.Text).ToArray();

    /// <summary>
    /// Uses the same order as Bars and rounds to 3 decimals, so float noise does not break
    /// comparisons.
    /// </summary>
    private static float[] Stats(CarData c) => new[] { c.MaxSpeed, c.AccelerationFactor, c.DriftFactor, c.No2, c.No2Strength, c.SteeringSpeed }
        .Select(v => MathF.Round(v, 3)).ToArray();

    private static float[] BarValues(CarUpgrade up) =>
        Bars.Select(b => MathF.Round(Game.Get<Bar>(Game.Get<CarDataBar>(up, b), "_bar").GetData(), 3)).ToArray();

    /// <summary>
    /// Gives the expected bar values: the Yellow catalogue car's stats with the given parts fitted.
    /// </summary>
    private static float[] With(params PartCode[] parts) =>
        Stats(CarData.GetCurrentData(CarsData.AllCars[CarCodes.Yellow], new Godot.Collections.Array<PartCode>(parts)));

    [Fact]
    public void CarUpgradeMovesPartsBetweenBagAndSlots()
    {
        using var game = new Game();
        var data = GlobalManager.ResourceNode.GetUserData();
        // Setup: SportTyre and SportsBrake fitted, RainTyre and NitrogenCylinder in the bag. The
        // third of the three slots is empty.
        var yellow = data.CarsData[CarCodes.Yellow];
        yellow.Add(PartCode.SportTyre);
        yellow.Add(PartCode.SportsBrake);
        data.Parts.Add(PartCode.RainTyre);
        data.Parts.Add(PartCode.NitrogenCylinder);
        PackPartHolders();
        MenuTests.Open<MapList>(game, "_on_start_game_pressed");
        var info = Game.Get<CarCardInfo>(MenuTests.Open<CarList>(game, "_on_select_map_pressed"), "_carInfo");
        Game.Press(info, "_on_setting_pressed");
        var up = game.Tree.Root.GetChildren().OfType<CarUpgrade>().Single();
        var slots = Game.Get<GridContainer>(up, "_carSlotPart").GetChildren().Cast<CarPartSlot>().ToList();
        var bag = Game.Get<GridContainer>(up, "_bagSlotPart");
        var toCar = Game.Get<TextureButton>(up, "_toCar");
        var toBag = Game.Get<TextureButton>(up, "_toBag");
        PartCode?[] Fitted() => slots.Select(s => s.GetPart()?.Data.Code).ToArray();
        BasePart[] InBag() => bag.GetChildren().Select(i => i.GetNode("Center").GetChild<BasePart>(0)).ToArray();
        Assert.Equal(new PartCode?[] { PartCode.SportTyre, PartCode.SportsBrake, null }, Fitted());
        var rain = InBag()[0];
        var cylinder = InBag()[1];
        Assert.Equal(new[] { PartCode.RainTyre, PartCode.NitrogenCylinder }, InBag().Select(p => p.Data.Code));
        Assert.Equal(With(PartCode.SportTyre, PartCode.SportsBrake), BarValues(up));

        // Clicking a bag part previews the stats as if it were fitted and shows its info. Only "to
        // car" is enabled.
        Click(rain);
        Assert.Equal(With(PartCode.SportTyre, PartCode.SportsBrake, PartCode.RainTyre), BarValues(up));
        Assert.Equal("雨胎", Game.Get<Label>(Game.Get<Control>(up, "_partInfo"), "_name").Text);
        Assert.Equal(new[] { "速度: 5", "抓地力: 0.002" }, Texts(Game.Get<Control>(up, "_partInfo"), "_vbox"));
        Assert.Equal((false, true), (toCar.Disabled, toBag.Disabled));
        // A second bag click replaces the preview, so RainTyre drops out of it.
        Click(cylinder);
        Assert.Equal(With(PartCode.SportTyre, PartCode.SportsBrake, PartCode.NitrogenCylinder), BarValues(up));
        Game.Press(up, "_on_to_car_pressed");
        // After the move and a frame, the cylinder fills the third slot. The bag and the car's
        // saved lists change to match.
        game.Frames();
        Assert.Equal(new PartCode?[] { PartCode.SportTyre, PartCode.SportsBrake, PartCode.NitrogenCylinder }, Fitted());
        Assert.Equal(new[] { rain }, InBag());
        Assert.Equal(new[] { PartCode.RainTyre }, data.Parts);
        Assert.Equal(new[] { PartCode.SportTyre, PartCode.SportsBrake, PartCode.NitrogenCylinder }, yellow);
        // With all three slots full, clicking a bag part disables both buttons.
        Click(rain);
        Assert.Equal((true, true), (toCar.Disabled, toBag.Disabled));

        // The No2C tab hides RainTyre's bag item and resets the bars to the fitted parts.
        Game.Press(up, "_on_upgrade_tabs_upgrade_selected", "No2C");
        Assert.False(rain.GetParent().GetParent<Control>().Visible);
        Assert.Equal(With(PartCode.SportTyre, PartCode.SportsBrake, PartCode.NitrogenCylinder), BarValues(up));
        // Clicking a fitted part enables only "to bag". Moving it empties slot 0 and appends
        // SportTyre to the bag, where the No2C filter hides it.
        Click(slots[0].GetPart());
        Assert.Equal((true, false), (toCar.Disabled, toBag.Disabled));
        Game.Press(up, "_on_to_bag_pressed");
        game.Frames();
        Assert.Equal(new PartCode?[] { null, PartCode.SportsBrake, PartCode.NitrogenCylinder }, Fitted());
        Assert.Equal(new[] { PartCode.RainTyre, PartCode.SportTyre }, InBag().Select(p => p.Data.Code));
        Assert.False(bag.GetChild<Control>(1).Visible);
        Assert.Equal(new[] { PartCode.RainTyre, PartCode.SportTyre }, data.Parts);
        Assert.Equal(new[] { PartCode.SportsBrake, PartCode.NitrogenCylinder }, yellow);
        Assert.Equal(With(PartCode.SportsBrake, PartCode.NitrogenCylinder), BarValues(up));

        // Exiting frees the panel and saves to disk; the file is read back with CacheMode.Ignore.
        Game.Press(up, "_on_exit_pressed");
        game.Frames();
        Assert.False(GodotObject.IsInstanceValid(up));
        var saved = ResourceLoader.Load<UserData>("user://user_data.tres", null, ResourceLoader.CacheMode.Ignore);
        Assert.Equal(new[] { PartCode.RainTyre, PartCode.SportTyre }, saved.Parts);
        Assert.Equal(new[] { PartCode.SportsBrake, PartCode.NitrogenCylinder }, saved.CarsData[CarCodes.Yellow]);
        Assert.Equal("car.Speed: 200.0", Game.Get<Label>(info, "_speedLabel").Text);
        Game.NoErrors();
    }

    [Fact]
    public void CarTuningEditsTheCarLiveSavesAndResetsToTheCatalogue()
    {
        using var game = new Game();
        var jeep = CarsData.AllCars[CarCodes.Jeep];
        // The catalogue stats are kept so the reset can be checked against them.
        var catalogue = Stats(jeep);
        CarDataSetting Open()
        {
            var page = GD.Load<PackedScene>("res://preform/ui/car_data_setting/CarDataSetting.tscn").Instantiate<CarDataSetting>();
            game.Scene.AddChild(page);
            page.InitData(CarCodes.Jeep);
            return page;
        }

        var setting = Open();
        var bars = Game.Get<VBoxContainer>(setting, "_box").GetChildren().Cast<DataBar>().ToList();
        // Bars 0 to 4 edit speed, acceleration, drift, steering and nitrogen. Starting from 220,
        // 130, 0.016, 245 and 30, the edits give 221, 129, 0.017, 300 and 31.
        Game.Press(bars[0], "_on_add_pressed");
        Game.Press(bars[1], "_on_sub_pressed");
        Game.Press(bars[2], "_on_add_pressed");
        Game.Get<HSlider>(bars[3], "_slider").Value = 300;
        // A drag end with false leaves steering at 245. Only the true call applies the slider's
        // 300.
        Game.Press(bars[3], "_on_drag_ended", false);
        Assert.Equal(245, jeep.SteeringSpeed);
        Game.Press(bars[3], "_on_drag_ended", true);
        Game.Press(bars[4], "_on_add_pressed");
        Assert.Equal(new[] { 221f, 129f, 0.017f, 31f, 1.3f, 300f }, Stats(jeep));
        var file = Path.Combine(game.UserDir, "user_data.tres");
        // The file is deleted first, so its existence after pressing save proves that saving
        // writes it.
        File.Delete(file);
        Game.Press(setting, "_on_save_pressed");
        game.Frames();
        Assert.True(File.Exists(file));
        Assert.False(GodotObject.IsInstanceValid(setting));

        setting = Open();
        // On reopening, the first slider shows 221, so the saved edit was kept.
        Assert.Equal(221, Game.Get<HSlider>(Game.Get<VBoxContainer>(setting, "_box").GetChild(0), "_slider").Value);
        // Reset restores the catalogue stats and a SlotCount of 4, then closes the page after a
        // frame.
        Game.Press(setting, "_on_reset_pressed");
        Assert.Equal(catalogue, Stats(jeep));
        Assert.Equal(4, jeep.SlotCount);
        game.Frames();
        Assert.False(GodotObject.IsInstanceValid(setting));
        Game.NoErrors();
    }

    [Fact]
    public void ShopSellsPartsAndCarsForTheirCurrency()
    {
        using var game = new Game();
        var data = GlobalManager.ResourceNode.GetUserData();
        // The wallet is 300 coins and 9 diamonds.
        data.GoldCoin = 300;
        data.Diamond = 9;
        PackShelfPage(new ShopPage(), CarPlace.Shop, new ShopInfo(), "res://scene/shop/ShopPage.tscn");
        var page = MenuTests.Open<ShopPage>(game, "_on_shop_pressed");
        var shelf = page.GetNode("ShopShelf");
        var info = page.GetNode<ShopInfo>("ShopInfo");
        var coins = Game.Get<Label>(page.GetNode("CoinBox"), "_coinLabel");
        var diamonds = Game.Get<Label>(page.GetNode("CoinBox"), "_diamondLabel");
        string Name() => Game.Get<Label>(info, "_name").Text;
        void Buy(string tip = null)
        {
            Game.Press(info, "_on_buy_pressed");
            if (tip != null)
            {
                Assert.Equal(tip, game.Tips().Last());
            }
        }

        Assert.Equal("300", coins.Text);
        var parts = Parts(page);
        // The shop lists every part over 5 rows and every car over 4 rows.
        Assert.Equal(PartsData.AllParts.Keys, parts.Select(p => p.Data.Code));
        Assert.Equal(5, shelf.GetNode("PartShop/PartBox").GetChildCount());
        var cars = Cars(page, out var rows);
        Assert.Equal(CarsData.AllCars.Keys, cars.Select(c => Game.Get<CarData>(c, "_carData").CarCode));
        Assert.Equal(4, rows);
        Buy("请选择商品");

        Game.Press(shelf, "_on_car_shop_button_pressed");
        // cars[0] is already owned and cars[2] costs more diamonds than 9. cars[1], the jeep,
        // costs 249, leaving 300 − 249 = 51.
        Game.Press(cars[0], "_on_gui_input", Game.Click);
        Buy("该车辆已拥有");
        Game.Press(cars[2], "_on_gui_input", Game.Click);
        Buy("没有足够钻石");
        Game.Press(cars[1], "_on_gui_input", Game.Click);
        game.Frames();
        Assert.Equal(("狂野吉普", "249"), (Name(), Game.Get<Label>(info, "_coin").Text));
        Assert.Equal(new[] { "速度: +220", "加速度: +130", "抓地力: +0.016", "氮气容量: +30", "氮气强度: +1.3", "转向速度: +245" }, Texts(info));
        Buy();
        Assert.Equal(51, data.GoldCoin);
        Assert.True(data.CarsData.ContainsKey(CarCodes.Jeep));
        Assert.Single(info.GetChildren().OfType<play_car.preform.sprite_stack.SpriteStack>());

        // Switching tabs clears the car's select tag. DieselEngine cannot be bought with 51 coins.
        Game.Press(shelf, "_on_part_shop_button_pressed");
        game.Frames();
        Assert.False(Game.Get<AnimatedSprite2D>(cars[1], "_selectTag").Visible);
        Assert.Equal("配件商店", Name());
        Click(parts.Single(p => p.Data.Code == PartCode.DieselEngine));
        game.Frames();
        Assert.Equal(new[] { "速度: -5", "加速度: +18" }, Texts(info));
        Buy("没有足够金币");
        Click(parts.Single(p => p.Data.Code == PartCode.No2Fire));
        // No2Fire costs the 9 diamonds, leaving 51 coins and 0 diamonds.
        Buy();
        Assert.Equal((51, 0), (data.GoldCoin, data.Diamond));
        Assert.Equal(new[] { PartCode.No2Fire }, data.Parts);
        Assert.Single(info.GetChildren().OfType<Sprite2D>());
        // After 1.1 s the coin box shows the new amounts and the sprite added on purchase has
        // gone.
        game.Seconds(1.1);
        Assert.Equal(("51", "0"), (coins.Text, diamonds.Text));
        Assert.Empty(info.GetChildren().OfType<Node2D>());

        Game.Press(page, "_on_gift_pressed");
        var gift = page.GetChildren().OfType<GiftPackPage>().Single();
        Game.Press(gift, "_on_close_pressed");
        game.Frames();
        Assert.False(GodotObject.IsInstanceValid(gift));
        Game.NoErrors();
    }

    [Fact]
    public void GarageShowsOwnedThingsOpensTheUpgradeAndSellsParts()
    {
        using var game = new Game();
        var data = GlobalManager.ResourceNode.GetUserData();
        // Setup: jeep owned, SportTyre fitted on Yellow, No2Fire in the bag.
        data.AddCar(CarCodes.Jeep);
        data.CarsData[CarCodes.Yellow].Add(PartCode.SportTyre);
        data.Parts.Add(PartCode.No2Fire);
        var garage = new Garage();
        var info = new CarInfo();
        // _carInfo is set before packing, so the packed garage keeps its reference to the panel.
        garage.Set("_carInfo", info);
        PackShelfPage(garage, CarPlace.Garage, info, "res://scene/garage/Garage.tscn");
        var page = MenuTests.Open<Garage>(game, "_on_garage_pressed");
        info = page.GetNode<CarInfo>("CarInfo");
        var shelf = page.GetNode("ShopShelf");
        string Name() => Game.Get<Label>(info, "_name").Text;
        bool[] Buttons() => new[] { Game.Get<TextureButton>(info, "_upgradeButton").Visible, Game.Get<TextureButton>(info, "_sellButton").Visible };

        var parts = Parts(page);
        // The garage lists bag parts before fitted ones and shows only owned cars. It still fills
        // 4 part rows and 4 car rows.
        Assert.Equal(new[] { PartCode.No2Fire, PartCode.SportTyre }, parts.Select(p => p.Data.Code));
        Assert.Equal(4, shelf.GetNode("PartShop/PartBox").GetChildCount());
        var cars = Cars(page, out var rows);
        Assert.Equal(new[] { CarCodes.Yellow, CarCodes.Jeep }, cars.Select(c => Game.Get<CarData>(c, "_carData").CarCode));
        Assert.Equal(4, rows);

        Game.Press(shelf, "_on_car_shop_button_pressed");
        Assert.Equal("车库", Name());
        Game.Press(cars[0], "_on_gui_input", Game.Click);
        game.Frames();
        Assert.Equal("教练车", Name());
        Assert.Equal(new[] { "速度: +210", "加速度: +155", "抓地力: +0.02", "氮气容量: +25", "氮气强度: +1.3", "转向速度: +250" }, Texts(info));
        // For a car, only the upgrade button shows; for a part, only the sell button.
        Assert.Equal(new[] { true, false }, Buttons());
        Game.Press(info, "_on_upgrade_button_pressed");
        var up = page.GetChildren().OfType<CarUpgrade>().Single();
        Assert.Equal(PartCode.SportTyre, Game.Get<GridContainer>(up, "_carSlotPart").GetChild<CarPartSlot>(0).GetPart().Data.Code);
        Game.Press(up, "_on_exit_pressed");

        Game.Press(shelf, "_on_part_shop_button_pressed");
        Assert.Equal("配件库", Name());
        // A sale refunds half the price with integer division. No2Fire, bought above for 9
        // diamonds, pays 4. Selling the fitted SportTyre removes it from the Yellow car too.
        foreach (var (part, coin, diamond) in new[] { (parts[1], 24, 0), (parts[0], 24, 4) })
        {
            Click(part);
            Assert.Equal(new[] { false, true }, Buttons());
            Game.Press(info, "_on_sell_button_pressed");
            var sell = page.GetChildren().OfType<SellPartPage>().Single();
            Assert.Equal((part.Data.Price / 2).ToString(), Game.Get<Label>(sell, "_price").Text);
            Game.Press(sell, "_on_yes_pressed");
            Assert.Equal((coin, diamond), (data.GoldCoin, data.Diamond));
            Assert.Equal("出售成功", game.Tips().Last());
            game.Frames();
            Assert.False(GodotObject.IsInstanceValid(part));
            Assert.False(GodotObject.IsInstanceValid(sell));
            Assert.Equal("配件库", Name());
        }

        Assert.Empty(data.Parts);
        Assert.Empty(data.CarsData[CarCodes.Yellow]);
        Game.NoErrors();

        // The sales are saved: a new start has the parts gone and each refund paid once.
        using var again = new Game(dataHome: game.DataHome);
        var saved = GlobalManager.ResourceNode.GetUserData();
        Assert.Equal((24, 4), (saved.GoldCoin, saved.Diamond));
        Assert.Empty(saved.Parts);
        Assert.Empty(saved.CarsData[CarCodes.Yellow]);
    }
}
