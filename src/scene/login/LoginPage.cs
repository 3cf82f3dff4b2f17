/*
 * Starts hidden and, on the TapTap platform, routes the TapTap node's login signal into
 * LoginResult before requesting account info, so replies arriving through that signal decide
 * whether the page is shown.
 */
using Godot;
using play_car.util;

namespace play_car.scene.login;

public partial class LoginPage : CanvasLayer {
    private TapTapGodot _taptap;

    public override void _Ready() {
        base._Ready();

        Hide();

        if (GamePlatformHandler.PlatformIsTapTap()) {
            _taptap = GetNode<TapTapGodot>("/root/TapTap");

            _taptap.Connect(TapTapGodot.SignalName.LoginResult, new Callable(this,
                MethodName.LoginResult));

            _taptap.TapTapGetAccountInfo();
        }
    }

    private void _on_login_pressed() {
        _taptap.TapTapLogin();
    }

    public void LoginResult(int code, bool success, string data, string tag) {
        GD.Print($"登录结果 {code} {success} {data} {tag}");

        if (code == 1 && success) {
            Hide();
        } else if (code == 2 && tag == "") {
            if (success) {
                Hide();
            } else {
                Show();
            }
        }
    }
}
