/*
 * One time-stamped sample of a 2D position and rotation, with GetPosition packing X and Y into a
 * Vector2.
 */
using Godot;

namespace play_car.vo.ghost;

public struct GhostFrame
{
   
    public float X { get; set; }
    public float Y { get; set; }
    public float Rotation{ get; set; }
    public float Time{ get; set; }

    public Vector2 GetPosition()
    {
        return new Vector2(X, Y);
    }
}
