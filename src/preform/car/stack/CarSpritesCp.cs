/*
 * A Node2D that keeps its own list of car sprites, starting empty.
 */
using System.Collections.Generic;
using Godot;

namespace play_car.preform.car.stack;

public partial class CarSpritesCp : Node2D
{
    private List<Sprite2D> _carSprites = [];
}
