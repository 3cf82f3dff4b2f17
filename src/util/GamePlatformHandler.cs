/*
 * Routes game events, achievements, ads, cloud saves and rankings to the platform service only
 * when PlatformIsTapTap holds; elsewhere each call does nothing or returns false. GameOverHandle
 * is reached from GhostStorage.SaveGhost after a ghost file is written, and it ranks and uploads
 * that file. GetNearbyRank checks on a background task whether the rank's ghost folder, filled by
 * FileUtil.DownloadFile, already has files. Cloud save updates are throttled through the
 * UpdateTime stored in the user data.
 */
using play_car.vo.user_data;
using System;
using System.Threading.Tasks;
using play_car.global_node;
using Godot;

namespace play_car.util;

internal abstract class GamePlatformHandler
{
    /**
     * 游戏结束处理
     */
    public static void GameOverHandle(string filePath, string rankId, float score)
    {
        // Without a rank ID nothing is reported.
        if (string.IsNullOrEmpty(rankId))
        {
            return;
        }

        if (PlatformIsTapTap())
        {
            // The score is the race time passed from SaveGhost. Times of 120 or more are neither
            // ranked nor uploaded, and lower ones are multiplied by 1000 for the leaderboard, so
            // 45.5 becomes 45500.
            if (score >= 120)
            {
                return;
            }
            // 管理排行榜
            TapTapGlobal.AddRankScore(rankId, score * 1000);
            // 上传数据
            TapTapGlobal.UploadGhostFile(filePath, rankId);
        }
    }

    /**
     * 解锁成就
     */
    public static void UnlockAchievement(string achievementId)
    {
        if (PlatformIsTapTap())
        {
            TapTapGlobal.UnlockAchievement(achievementId);
        }
    }

    /**
     * 步进成就
     */
    public static void UnlockStepAchievement(string achievementId, int step = 1)
    {
        if (PlatformIsTapTap())
        {
            TapTapGlobal.UnlockStepAchievement(achievementId, step);
        }
    }

    /**
     * 打开成就页面
     */
    public static void OpenAchievementPage()
    {
        if (PlatformIsTapTap())
        {
            TapTapGlobal.OpenAchievementPage();
        }
    }

    public static void  LoadRewardAd()
    {
        if (PlatformIsTapTap())
        {
            TapTapGlobal.LoadRewardAd();
        }
    }

    public static void PlayAd()
    {
        if (PlatformIsTapTap())
        {
            TapTapGlobal.PlayRewardAd();
        }
    }

    public static void  CreateCloudSave()
    {
        if (PlatformIsTapTap())
        {
            TapTapGlobal.CreateCloudSave();
        }
    }

    public static bool CloudSaveList()
    {
        if (PlatformIsTapTap())
        {
            TapTapGlobal.CloudSaveList();
            // True means only that the list request was issued on the platform, not that any save
            // exists.
            return true;
        }

        return false;
    }

    public static void UpdateCloudSave(UserData userData)
    {
        if (PlatformIsTapTap())
        {
            // Skipped when there is no Uuid, since it is the key passed to the update.
            if (string.IsNullOrEmpty(userData.Uuid))
                return;
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Allows one update per 90 seconds. With UpdateTime 1000 and now 1050 the gap is 50
            // and nothing happens; at 1090 the update goes through, stamps 1090 and saves the user
            // data locally.
            if (timestamp - userData.UpdateTime < 90)
                return;
            userData.UpdateTime = timestamp;
            TapTapGlobal.UpdateCloudSave(userData.Uuid, "user_data");
            GlobalManager.ResourceNode.SaveUserData(false);
        }
    }

    public static void GetNearbyRank(string rankId, bool forcedUpdate = false)
    {
        if (string.IsNullOrEmpty(rankId))
            return;

        Task.Run(() =>
        {
            // Because | binds tighter than &&, this reads PlatformIsTapTap() &&
            // (FolderIsEmpty(rankId) | forcedUpdate). Off the platform nothing is fetched; on it,
            // rankings are fetched when no ghost files are stored for the rank or when an update
            // is forced.
            if (PlatformIsTapTap() && FolderIsEmpty(rankId) | forcedUpdate)
            {
                TapTapGlobal.GetNearbyRank(rankId);
            }
        });
    }

    public static bool OpenRank(string rankId)
    {
        return PlatformIsTapTap() && TapTapGlobal.OpenRank(rankId);
    }

    private static bool FolderIsEmpty(string rankId)
    {
        var dir = DirAccess.Open(ProjectSettings.GlobalizePath($"user://ghost/{rankId}"));
        // A missing or unopenable folder counts as empty, so the rankings get fetched.
        if (dir == null)
            return true;

        dir.ListDirBegin();
        // Any first entry, file or subfolder, makes the folder count as non-empty.
        return dir.GetNext() == "";
    }

    public static bool PlatformIsTapTap()
    {
        // Desktop builds and every OS other than Android return false; Android returns true only
        // when UserData.Platform matches the value in that case.
        var pl = OS.GetName();
        switch (pl)
        {
            case "Windows" or "Linux" or "macOS":
                return false;
            case "Android" when UserData.Platform == "TapTap":
                return true;
            default:
                return false;
        }
    }

    public static void  Logout()
    {
        if (PlatformIsTapTap())
        {
            TapTapGlobal.Logout();
        }
    }
}
