/*
 * Holds a translucent orange colour for a texture progress bar.
 */
using Godot;

namespace play_car.preform.map.info_panel.no2_bar;

public partial class No2Bar : TextureProgressBar
{
    private Color _empty = new(1.0f, 0.68f, 0.0f, 0.6f);
}
