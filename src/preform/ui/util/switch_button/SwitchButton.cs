/*
 * Toggles a boolean state each time the button is pressed, showing the open texture when on and
 * the closed texture when off. A press also plays the sound, vibrates the handheld and emits
 * OnSwitch with the new state. InitSwitch sets the state and texture quietly, with no sound,
 * vibration or signal.
 */
using Godot;
using play_car.util;

namespace play_car.preform.ui.util.switch_button;

public partial class SwitchButton : TextureButton
{
    /// <闭合状态图像>
    [Export] private Texture2D _closeTexture;

    /// <打开状态图像>
    [Export] private Texture2D _openTexture;

    /// <音效>
    [Export] private AudioStreamPlayer2D _soundEffect;

    /// <当前状态>
    [Export] private bool _isOn;

    [Signal]
    public delegate void OnSwitchEventHandler(bool on);

    public override void _Ready()
    {
        base._Ready();
    }

    /// <InitSwitch>
    public void InitSwitch(bool isOn)
    {
        _isOn = isOn;
        change_state();
    }

    private void _on_pressed()
    {
        _soundEffect.Play();
        VibrateUtil.VibrateHandheld(50, 0.4f);
        // The state flips before the texture update and the signal, so OnSwitch listeners receive
        // the new value.
        _isOn = !_isOn;
        change_state();
        EmitSignal(SignalName.OnSwitch, _isOn);
    }

    private void change_state()
    {
        if (_isOn == true)
        {
            SetTextureNormal(_openTexture);
        }
        else
        {
            SetTextureNormal(_closeTexture);
        }
    }

    public bool GetState()
    {
        return _isOn;
    }
}
