using Godot;

namespace play_car.scene.setting;

/// <summary>
/// Settings are stored by their enum name, so renaming an entry orphans its saved value.
/// </summary>
public enum UserSettingData
{
    BgMusic, //音乐
    SoundEffect, //音效
    Language, //语言
    Vibrate, //振动开关
    Ghost, //鬼影显示开关
    Enemy, //对手显示开关
    IsCompliance, //合规
    OptType, // 操作方式
    OptVibrate, //操作震动
}
