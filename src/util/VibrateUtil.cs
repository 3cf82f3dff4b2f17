/*
 * Vibrates the device either for general feedback or for controls, each gated by its own user
 * setting, with failures only printed.
 */
using System;
using Godot;
using play_car.global_node;

namespace play_car.util
{
    public abstract class VibrateUtil
    {
        
        public static void VibrateHandheld(int durationMs = 50,float amplitude = 0.3f)
        {
            // Does nothing when the user has turned vibration off.
            if(!UserResource.Vibrate)
                return;
            try
            {
                Input.VibrateHandheld(durationMs, amplitude);
            }
            catch (Exception e)
            {
                GD.Print("震动失败:", e.Message);
            }
        }

        /**
         * 操作震动反馈
         */
        public static void OptVibrate(int durationMs = 30, float amplitude = 0.2f)
        {
            // Uses the OptVibrate setting, which is separate from Vibrate, and a shorter, weaker
            // default pulse.
            if(!UserResource.OptVibrate)
                return;
            try
            {
                Input.VibrateHandheld(durationMs, amplitude);
            }
            catch (Exception e)
            {
                GD.Print("震动失败:", e.Message);
            }
        }
    }
}
