/*
 * A bag tile that holds parts in its centered container and frees itself when a part leaves it.
 * InitByCode builds a part from PartsData, marks it as in the bag and records it in Part, while
 * AddPartInItem only attaches a part and leaves Part unchanged.
 */
using Godot;
using play_car.preform.parts;
using play_car.vo;

namespace play_car.preform.ui.car_upgrade.bag_part_item;

public partial class BagPartItem : TextureRect
{
    public BasePart Part { get; private set; }
    [Export] private CenterContainer _center;

    public void InitByCode(PartCode code)
    {
        var part = PartsData.GetBasePartByCode(code);
        part.Place = PartPlace.Bag;
        _center.AddChild(part);
        Part = part;
    }

    public void AddPartInItem(BasePart part)
    {
        _center.AddChild(part);
    }

    private void _on_child_exiting_tree(Node body)
    {
        // Only a BasePart leaving frees the tile; other children can leave without effect.
        if (body is BasePart)
        {
            QueueFree();
        }
    }

    public static void CreatePartItemByCode(PartCode code)
    {
        
    }
}
