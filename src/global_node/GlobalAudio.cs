/*
 * Holds editor-assigned 2D audio players for one-shot UI and reward sounds, and drives one
 * background-music player. PlayBgm loads the stream at the given resource path and plays it,
 * replacing any current track; an empty or null path stops the music instead.
 */
using Godot;

namespace play_car.global_node;

// 全局音乐
public partial class GlobalAudio : Node
{
    // 按钮点击音效
    [Export] public AudioStreamPlayer2D ButtonClickSound { get; private set; }

    // 启动机音效
    [Export] public AudioStreamPlayer2D ClickMachineSound { get; private set; }

    // 解锁音效
    [Export] public AudioStreamPlayer2D UnlockSound { get; private set; }

    // 错误音效
    [Export] public AudioStreamPlayer2D ErrorClickSound { get; private set; }

    // 通知音效
    [Export] public AudioStreamPlayer2D NotifySound { get; private set; }

    // 金币
    [Export] public AudioStreamPlayer2D CoinSound { get; private set; }

    // 钻石
    [Export] public AudioStreamPlayer2D DiamondSound { get; private set; }

    // 背景音乐
    [Export] private AudioStreamPlayer2D _bgm;

    // 播放背景音乐
    public void PlayBgm(string path = "")
    {
        // 如果为空停止,
        if (string.IsNullOrEmpty(path))
        {
            // With no stream ever loaded there is nothing playing, so stopping is skipped.
            if (_bgm.Stream is null) return;
            _bgm.Stop();
            return;
        }

        // 播放
        _bgm.Stream = GD.Load<AudioStream>(path);
        _bgm.Play();
    }
}
