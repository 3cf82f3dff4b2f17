/*
 * Fills the part list at start with rows of PartBoxItem, five parts per row. The parts shown
 * depend on the Place of the ShopShelf two levels up. In the shop it shows every entry of
 * PartsData.AllParts. In the garage it shows the user's loose parts plus the parts on each car.
 * Rows are padded with empty items up to four.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using play_car.global_node;
using play_car.vo;

namespace play_car.scene.shop.shelf.part_box;

public partial class PartBox : VBoxContainer
{
    private PackedScene _scene = GD.Load<PackedScene>("res://scene/shop/shelf/part_box/PartBoxItem.tscn");

    public override void _Ready()
    {
        base._Ready();
        foreach (var child in GetChildren())
        {
            // QueueFree defers removal, so these scene children are only freed at the end of the
            // frame.
            child.QueueFree();
        }

        var splitGroups = new List<List<PartData>>();

        // If the grandparent is not a ShopShelf, the box stays empty after clearing.
        if (GetParent().GetParent() is not ShopShelf shopShelf)
        {
            return;
        }

        if (shopShelf.Place == CarPlace.Shop)
        {
            splitGroups = PartsData.AllParts.Values
                .Select((p, index) => new { p, index })
                .GroupBy(x => x.index / 5)
                .Select(g => g.Select(x => x.p).ToList())
                .ToList();
        }
        else if (shopShelf.Place == CarPlace.Garage)
        {
            var partCodes = GlobalManager.ResourceNode.GetUserData().Parts.Duplicate();
            foreach (var carParts in GlobalManager.ResourceNode.GetUserData().CarsData.Values)
            {
                foreach (var code in carParts)
                {
                    partCodes.Add(code);
                }
            }

            // Codes missing from PartsData.AllParts are dropped, and a code held twice yields two
            // entries.
            var allExistedParts = partCodes
                .Where(code => PartsData.AllParts.ContainsKey(code))
                .Select(code => PartsData.AllParts[code])
                .ToList();
            // Integer division by 5 groups items into rows: 12 parts give indices 0-4, 5-9 and
            // 10-11, so rows of 5, 5 and 2.
            splitGroups = allExistedParts
                .Select((p, index) => new { p, index })
                .GroupBy(x => x.index / 5)
                .Select(g => g.Select(x => x.p).ToList())
                .ToList();
        }
        foreach (var partGroup in splitGroups)
        {
            var partBoxItem = _scene.Instantiate<PartBoxItem>();
            AddChild(partBoxItem);
            partBoxItem.AddPart(partGroup);
        }
        
        // With 2 rows the loop adds 2 empty items to make 4, and with 4 or more rows nothing is
        // added.
        if (splitGroups.Count < 4)
        {
            for (int i = 0; i < (4 - splitGroups.Count); i++)
            {
                var partBoxItem = _scene.Instantiate<PartBoxItem>();
                AddChild(partBoxItem);
            }
        }
    }
}
