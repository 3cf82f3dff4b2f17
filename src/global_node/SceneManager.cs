/*
 * Lets static calls switch scenes. The instance found at /root/SceneManager in _Ready serves those
 * calls, so that node must be ready before any of them run. Each call plays the button click
 * sound, then loads the new scene from its file path in a deferred call.
 */
using Godot;
using System;

namespace play_car.global_node
{
    public partial class SceneManager : Node
    {
        private static SceneManager _manager;
        public override void _Ready()
        {
            base._Ready();
            _manager = GetNode<SceneManager>("/root/SceneManager");
        }

        public static void GoHome()
        {
            GlobalManager.AudioNode.ButtonClickSound.Play(0);
            _manager.ChangeScene("res://scene/index/Index.tscn");
        }
        
        public static void ChangeScenePages(string path)
        {
            GlobalManager.AudioNode.ButtonClickSound.Play(0);
            _manager.ChangeScene(path);
        }


        private void ChangeScene(string scenePath)
        {
            // The scene change runs deferred, after the current frame's processing, not inside the
            // caller's own callback.
            CallDeferred(MethodName.ChangeScenePage, scenePath);
        }

        private void ChangeScenePage(string path)
        {
            GetTree().ChangeSceneToFile(path);
        }
    }
}
