/*
 * Renders one map thumbnail in the map list. Init must run before the node enters the tree,
 * because _Ready reads Data to choose between the map's image and its name and to hide the lock
 * overlay for maps in the user's unlocked list. A click on the thumbnail plays the button sound
 * and hands this thumbnail to MapList.SelectMinMap, a click on the lock overlay shows the unlock
 * conditions, and SelectMap swaps the frame texture and tint.
 */
using Godot;
using play_car.global_node;
using play_car.vo.user_data;

namespace play_car.scene.map_list.min_map;

public partial class MinMap : Control {
    [Export] private TextureRect _mapIcon;
    [Export] private TextureRect _layout;
    [Export] private PanelContainer _mapPanel;
    [Export] private ColorRect _lock;
    [Export] private Label _mapName;

    private MapList _mapList;
    public MapData Data { get; private set; }

    public void Init(MapData data, MapList mapList) {
        Data = data;
        _mapList = mapList;
    }
    
    public override void _Ready() {
        base._Ready();

        // When an image path is set, the image replaces the name label; when it is empty, only the
        // name text is shown.
        if (!string.IsNullOrEmpty(Data.MinPath)) {
            _mapName.Hide();
            _mapIcon.Texture = GD.Load<Texture2D>(Data.MinPath);
        } else {
            _mapName.Text = Data.MapName;
        }

        if (GlobalManager.ResourceNode.GetUserData().UnlockMaps.Contains(Data.MapCode)) {
            _lock.Hide();
        }
    }

    private void _on_gui_input(InputEvent @event) {
        if (@event.IsActionPressed("click")) {
            GlobalManager.AudioNode.ButtonClickSound.Play();
            _mapList.SelectMinMap(this);
        }
    }

    private void _on_color_rect_gui_input(InputEvent @event) {
        if (@event.IsActionPressed("click")) {
            GlobalManager.MsgTips("解锁条件: " + Data.UnlockConditions);
        }
    }

    public void SelectMap(bool select = true) {
        if (select) {
            _layout.Texture = GD.Load<Texture2D>(_selectLayout);
            _mapPanel.Modulate = Colors.Yellow;
        } else {
            _layout.Texture = GD.Load<Texture2D>(_unselectLayout);
            _mapPanel.Modulate = Colors.White;
        }
    }

    private string _selectLayout = "res://assets/images/ui/select_map/map_select_layout.png";
    private string _unselectLayout = "res://assets/images/ui/select_map/map_unselect_layout.png";
}
