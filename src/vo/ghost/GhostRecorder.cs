/*
 * Collects one frame per Record call, holding the time and the car's global position and stack
 * rotation; the resulting list is what GhostStorage.SaveGhost writes.
 */
using System.Collections.Generic;
using play_car.preform.car;

namespace play_car.vo.ghost
{
    public class GhostRecorder
    {
        public List<GhostFrame> Frames = new();

        public void Record(BaseCars car, float time)
        {
            Frames.Add(new GhostFrame
            {
                Time = time,
                X = car.GlobalPosition.X,
                Y = car.GlobalPosition.Y,
                Rotation = car.Stack.StackRotation
            });
        }
    }
}
