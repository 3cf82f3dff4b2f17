/*
 * Draws a five-slot star rating: SetLevel queues the old stars for removal, then adds the given
 * number of filled stars followed by empty ones, each a new TextureRect.
 */
using Godot;

namespace play_car.scene.map_list.map_level;

public partial class MapLevel : HBoxContainer {
    [Export] private HBoxContainer _starBox;

    public void SetLevel(int level) {
        foreach (var item in _starBox.GetChildren()) {
            item.QueueFree();
        }

        for (var i = 0; i < level; i++) {
            _starBox.AddChild(GetStar());
        }

        // For level 3 this adds 3 filled and 2 empty stars; at level 5 or above no empty stars are
        // added.
        for (var i = 0; i < 5 - level; i++) {
            _starBox.AddChild(GetStar(false));
        }
    }

    private TextureRect GetStar(bool unlocked = true) {
        var tex = new TextureRect();

        if (unlocked) {
            tex.Texture = GD.Load<Texture2D>("res://assets/images/ui/select_map/star.png");
        } else {
            tex.Texture = GD.Load<Texture2D>("res://assets/images/ui/select_map/star_.png");
        }

        return tex;
    }
}
