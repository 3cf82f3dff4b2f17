/*
 * A car slot that holds at most one part, tracked in _part; the handler clears _part once the
 * container is empty.
 */
using Godot;
using play_car.preform.parts;

namespace play_car.preform.ui.car_upgrade.car_part_slot;

public partial class CarPartSlot : TextureRect
{
    [Export] private CenterContainer _center;
    
    private BasePart _part;

    public bool AddPart(BasePart part)
    {
        // The slot also refuses a part while the container has any child, even if _part is null.
        if (_part != null || _center.GetChildCount() > 0)
        {
            return false;
        }

        _center.AddChild(part);
        _part = part;
        return true;
    }
    
    public  BasePart GetPart()
    {
        return _part;
    }
    
    private void _on_child_order_changed()
    {
        if (_center.GetChildCount() == 0)
        {
            _part = null;
        }
    }
}
