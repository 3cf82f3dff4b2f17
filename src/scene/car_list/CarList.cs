/*
 * Shows the user's cars in a paged grid of 16 cards, with one car selected and its details in the
 * info panel. On ready, the user's car codes are split into pages in key order and page 0 is
 * drawn. Each page draw rebuilds the grid, pads it with blank cards and selects its first car. The
 * page buttons move _pageNumber within range and redraw the grid. Clicking a card moves the
 * highlight to it and refreshes the info panel.
 */
using Godot;
using play_car.global_node;
using play_car.preform.car;
using play_car.preform.ui.car_card;
using play_car.preform.ui.select_car_page.car_card_info;
using play_car.vo.user_data;

namespace play_car.scene.car_list;

public partial class CarList : TextureRect
{
    [Export] private GridContainer _carLib;

    [Export] private HBoxContainer _pageChangeButton;
    [Export] private CarCardInfo _carInfo;

    /// <载入用户数据>
    private UserData _userData;

    private PackedScene _carScene = GD.Load<PackedScene>("res://preform/ui/car_card/CarCard.tscn");
    /// <summary>
    /// Index into _carDataPages; the page buttons keep it between 0 and the last page.
    /// </summary>
    private int _pageNumber = 0;

    private CarData _selectCar { get; set; }

    /// <所有载具数据，按页分割>
    private Godot.Collections.Dictionary<int, Godot.Collections.Array<CarCodes>> _carDataPages = new();

    public override void _Ready()
    {
        base._Ready();
        _userData = GlobalManager.ResourceNode.GetUserData();
        AddCarToList();
    }

    /// <add button to button_list by capacity 16 per list>
    private void AddCarToList()
    {
        var idx = 0;
        foreach (var carCode in _userData.CarsData.Keys)
        {
            // Integer division buckets cars by position: with 20 cars, indices 0–15 go to page 0
            // and 16–19 go to page 1.
            var pageNum = idx / 16;
            if (_carDataPages.TryGetValue(pageNum, out var carList))
            {
                carList.Add(carCode);
            }
            else
            {
                _carDataPages.Add(pageNum, new Godot.Collections.Array<CarCodes>() { carCode });
            }

            idx++;
        }

        // With no cars there are zero pages, and with up to 16 cars there is one page; in both
        // cases there is nowhere to page to.
        if (_carDataPages.Count <= 1)
        {
            _pageChangeButton.Hide();
        }

        ShowPageNumCars();
    }

    /// <展示本页的载具>
    private void ShowPageNumCars(int pageNum = 0)
    {
        foreach (var child in _carLib.GetChildren())
        {
            // Detaching the children at once, rather than only queueing them for freeing, means
            // the child count and GetChild(0) below see only the new cards.
            _carLib.RemoveChild(child);
            child.QueueFree();
        }


        if (_carDataPages.TryGetValue(pageNum, out var carCodes))
        {
            // Every page gets exactly 16 slots. The 4-car second page from the example gets 12
            // blank cards, which are never initialised or connected, so clicking them does not
            // select anything.
            for (int i = 0; i < 16; i++)
            {
                if (i < carCodes.Count)
                {
                    var carType = carCodes[i];
                    AddCar(carType);
                }
                else
                {
                    AddEmptyCar();
                }
            }
        }

        // An existing page holds at least one car, so child 0 is a real car and the page opens
        // with it selected; with no cars there is no page and nothing to select.
        if (_carLib.GetChildCount() == 0) return;
        var firstCar = _carLib.GetChild(0);
        CarSelected(firstCar as CarCard);
    }

    /// <_on_page_sub_pressed>
    private void _on_page_sub_pressed()
    {
        if (_pageNumber <= 0)
        {
            GlobalManager.MsgTips("已是第一页");
            return;
        }

        GlobalManager.AudioNode.ButtonClickSound.Play();
        --_pageNumber;
        ShowPageNumCars(_pageNumber);
    }

    /// <on_page_add_pressed>
    private void _on_page_add_pressed()
    {
        // With 2 pages the last valid index is 1, so pressing add while on page 1 only shows a
        // tip.
        if (_pageNumber >= _carDataPages.Count - 1)
        {
            GlobalManager.MsgTips("已是最后一页");
            return;
        }

        GlobalManager.AudioNode.ButtonClickSound.Play();
        ++_pageNumber;

        ShowPageNumCars(_pageNumber);
    }

    /// <添加载具到列表>
    private void AddCar(CarCodes code)
    {
        var carCard = _carScene.Instantiate<CarCard>();
        carCard.Init(code);
        _carLib.AddChild(carCard);
        // The value sent with CarCardClicked becomes the select parameter of CarSelected.
        carCard.Connect(CarCard.SignalName.CarCardClicked, new Callable(this, nameof(CarSelected)));
    }

    /// <填充空位置>
    private void AddEmptyCar()
    {
        var card = _carScene.Instantiate<CarCard>();
        _carLib.AddChild(card);
    }

    /// <_on_close_pressed>
    private void _on_close_pressed()
    {
        SceneManager.ChangeScenePages("res://scene/map_list/MapList.tscn");
    }

    /// <CarSelected>
    public void CarSelected(CarCard select)
    {
        // The highlight is hidden on every card, blanks included, so only the chosen card stays
        // highlighted.
        foreach (var child in _carLib.GetChildren())
        {
            if (child is CarCard carCard)
            {
                carCard.SelectedSprite.Hide();
            }
        }

        select.SelectedSprite.Show();
        _selectCar = select.CarData;
        InfoPanelInit(_selectCar);
    }

    /// <InitData>
    private void InfoPanelInit(CarData selectCar)
    {
        _carInfo.InitData(selectCar);
    }
}
