// Stand-in for the TapTap SDK (sign-in, leaderboards, cloud saves, achievements, ads, compliance).
// On a device the TapTap plugin provides this class at res://addons/taptap/TapTapGodot.cs; that SDK
// cannot be had here. Every call is kept in Calls, and every call that has a result signal answers
// it, on the next frame, as a refusal (success false, empty data); never as a success. A posted
// score gets no answer: its result (RankResult code 3) has no failure form. A test that plays the
// SDK emits the success results itself.
using System.Collections.Generic;
using Godot;

/// <summary>
/// 激励广告回调状态
/// </summary>
public enum RewardStatus
{
    Load = 1,
    Earned = 2,
}

public partial class TapTapGodot : Node
{
    [Signal]
    public delegate void LoginResultEventHandler(int code, bool success, string data, string tag);

    [Signal]
    public delegate void RankResultEventHandler(int code, string data, string rankId);

    [Signal]
    public delegate void CloudSaveResultEventHandler(int code, bool success, string data, string cloudSaveId);

    [Signal]
    public delegate void UnlockTapTapAchievementEventHandler(string name);

    [Signal]
    public delegate void RewardResultEventHandler(int code, bool success);

    [Signal]
    public delegate void ComplianceEventHandler(bool success);

    /// <summary>
    /// Every call received, in order, as its method name and arguments.
    /// </summary>
    public readonly List<(string Method, object[] Args)> Calls = new();

    private void Received(string method, params object[] args)
    {
        lock (Calls)
        {
            Calls.Add((method, args));
        }
    }

    private void Refuse(StringName signal, params Variant[] args)
    {
        var call = new Variant[args.Length + 1];
        call[0] = signal;
        args.CopyTo(call, 1);
        CallDeferred(GodotObject.MethodName.EmitSignal, call);
    }

    public void TapTapLogin()
    {
        Received(nameof(TapTapLogin));
        Refuse(SignalName.LoginResult, 1, false, "", "");
    }

    public void TapTapLogout()
    {
        Received(nameof(TapTapLogout));
    }

    public void TapTapGetAccountInfo(string tag = "")
    {
        Received(nameof(TapTapGetAccountInfo), tag);
        Refuse(SignalName.LoginResult, 2, false, "", tag);
    }

    public void TapTapCompliance()
    {
        Received(nameof(TapTapCompliance));
        Refuse(SignalName.Compliance, false);
    }

    public void GetLeaderboardScore(string rankId)
    {
        Received(nameof(GetLeaderboardScore), rankId);
        Refuse(SignalName.RankResult, 1, "", rankId);
    }

    public void GetNearbyScore(string rankId, int count)
    {
        Received(nameof(GetNearbyScore), rankId, count);
        Refuse(SignalName.RankResult, 2, "", rankId);
    }

    public void UpdateLeaderboardScore(string rankId, float score)
    {
        Received(nameof(UpdateLeaderboardScore), rankId, score);
    }

    public void GetCurrentPlayerLeaderboard(string rankId)
    {
        Received(nameof(GetCurrentPlayerLeaderboard), rankId);
        Refuse(SignalName.RankResult, 4, "", rankId);
    }

    public void OpenLeaderboardPage(string rankId, string collection = "public")
    {
        Received(nameof(OpenLeaderboardPage), rankId, collection);
    }

    public void CreateCloudSave(string path, string name, string summary)
    {
        Received(nameof(CreateCloudSave), path, name, summary);
        Refuse(SignalName.CloudSaveResult, 1, false, "", "");
    }

    public void GetCloudList()
    {
        Received(nameof(GetCloudList));
        Refuse(SignalName.CloudSaveResult, 2, false, "", "");
    }

    public void DownloadCloudSave(string uuid, string fileId)
    {
        Received(nameof(DownloadCloudSave), uuid, fileId);
        Refuse(SignalName.CloudSaveResult, 3, false, "", uuid);
    }

    public void UpdateCloudSave(string uuid, string path, string name)
    {
        Received(nameof(UpdateCloudSave), uuid, path, name);
        Refuse(SignalName.CloudSaveResult, 4, false, "", uuid);
    }

    public void DeleteCloudSave(string uuid)
    {
        Received(nameof(DeleteCloudSave), uuid);
        Refuse(SignalName.CloudSaveResult, 5, false, "", uuid);
    }

    public void InitAd()
    {
        Received(nameof(InitAd));
    }

    public void LoadRewardAd(int id)
    {
        Received(nameof(LoadRewardAd), id);
        Refuse(SignalName.RewardResult, (int)RewardStatus.Load, false);
    }

    public void PlayRewardAd()
    {
        Received(nameof(PlayRewardAd));
        Refuse(SignalName.RewardResult, (int)RewardStatus.Earned, false);
    }

    public void UnlockAchievement(string id)
    {
        Received(nameof(UnlockAchievement), id);
    }

    public void UnlockStepAchievement(string id, int step)
    {
        Received(nameof(UnlockStepAchievement), id, step);
    }

    public void OpenAchievementPage()
    {
        Received(nameof(OpenAchievementPage));
    }
}
