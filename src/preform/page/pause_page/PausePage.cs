/*
 * Pauses the scene tree once the page is ready and keeps the page processing while paused. Both
 * buttons unpause, because Paused stays set on the tree across scene changes; home then leaves for
 * the home scene.
 */
using Godot;
using play_car.global_node;

namespace play_car.preform.page.pause_page;

/// <summary>
/// 暂停页面，打开时暂停游戏
/// </summary>
public partial class PausePage : CanvasLayer
{
    public override void _Ready()
    {
        base._Ready();
        // 暂停时本页面仍要响应
        ProcessMode = ProcessModeEnum.Always;
        GetTree().Paused = true;
    }

    private void _on_resume_pressed()
    {
        GetTree().Paused = false;
        QueueFree();
    }

    private void _on_home_pressed()
    {
        GetTree().Paused = false;
        SceneManager.GoHome();
    }
}
