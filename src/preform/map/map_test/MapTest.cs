/*
 * Builds a test map whose inner and outer collision polygons take their shapes from two exported
 * Line2D paths when the node becomes ready.
 */
using Godot;

namespace play_car.preform.map.map_test;

using vo.user_data;
public partial class MapTest : BaseMap
{
    protected override MapCode MapCode { get; set; }
    [Export] private CollisionPolygon2D _inner;
    [Export] private CollisionPolygon2D _outer;
    [Export] private Line2D _innerLine;
    [Export] private Line2D _outerLine;

    public override void _Ready()
    {
        base._Ready();
        
        // This runs only at ready, so later edits to either line's points do not reshape the
        // collision polygons.
        _inner.Polygon = _innerLine.Points;
        _outer.Polygon = _outerLine.Points;
    }
}
