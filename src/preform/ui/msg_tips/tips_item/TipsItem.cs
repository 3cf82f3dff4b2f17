/*
 * Shows one message panel sized to its label. The label outline colour and the sound depend on
 * whether the message is a warning, and if not, on whether it is an unlock. The panel then fades
 * in, stays for the given time, fades out and frees itself.
 */
using Godot;
using play_car.global_node;

namespace play_car.preform.ui.msg_tips.tips_item;

public partial class TipsItem : NinePatchRect
{
    #region 节点注册

    [Export] private Label _label;

    #endregion

    private Color _warmColor = new(.914f, .169f, .0f, 1f);
    private Color _normalColor = new(.141f, .475f, 0f, 1f);

    public void ShowMsgTips(string msg, bool warm, float ttl, bool unlock)
    {
        _label.Text = msg;
        // Pads the label's combined minimum size by 20 px in width and 10 px in height.
        CustomMinimumSize = _label.GetCombinedMinimumSize() + new Vector2(20, 10);

        if (warm)
        {
            _label.AddThemeColorOverride("font_outline_color",_warmColor);
            GlobalManager.AudioNode.ErrorClickSound.Play();
        }
        else
        {
            _label.AddThemeColorOverride("font_outline_color",_normalColor);
            if (unlock)
            {
                GlobalManager.AudioNode.UnlockSound.Play();
            }
            else
            {
                GlobalManager.AudioNode.NotifySound.Play();
            }
        }

        var tween = GetTree().CreateTween();
        tween.TweenProperty(this, "modulate", Colors.White, 0.5f).From(new Color(1f, 1f, 1f, 0f));
        // The total lifetime is 0.5 s in, plus ttl, plus 1 s out, so 3 s for the default ttl of
        // 1.5.
        tween.TweenInterval(ttl);
        tween.TweenProperty(this, "modulate", new Color(1f, 1f, 1f, 0f), 1f);
        tween.Connect(Tween.SignalName.Finished, Callable.From(QueueFree));
    }
}
