using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using play_car.global_node;
using play_car.preform.car;
using play_car.util;
using play_car.vo.user_data;
using Godot;
using FileAccess = Godot.FileAccess;

namespace play_car.vo.ghost
{
    public static class GhostStorage
    {
        public static void SaveGhost(List<GhostFrame> frames, MapCode mapCode, int maxRound, CarCodes carCode,
            float time, string rankId, bool upLoad)
        {
            // Only one own ghost is kept per map and round count; each save overwrites it,
            // whatever the time.
            var ghostPath = $"user://ghosts_{mapCode.ToString()}_{maxRound.ToString()}.json";

            var data = new GhostData
            {
                CarCode = carCode,
                Date = time,
                UserName = GlobalManager.ResourceNode.GetUserData().UserName,
                UserId = GlobalManager.ResourceNode.GetUserData().UserId,
                Frames = frames
            };

            // System.Text.Json with default options writes properties only, so the public Ghost
            // field is left out and reads back as false.
            var json = JsonSerializer.Serialize(data);

            Task.Run(() =>
            {
                using var file = FileAccess.Open(ghostPath, FileAccess.ModeFlags.Write);
                // Ranking and upload happen only after the JSON was stored and when upLoad is set.
                if (file.StoreString(json) && upLoad)
                {
                    // 上传
                    GamePlatformHandler.GameOverHandle(ghostPath, rankId, time);
                }

                return Task.CompletedTask;
            });
        }

        // 加载当前赛道本局最佳
        public static List<GhostData> LoadGhost(MapCode mapCode, int maxRound, string rankId)
        {
            var list = new List<GhostData>();
            // 加载其他人数据
            if (UserResource.Enemy)
            {
                var folderPath = ProjectSettings.GlobalizePath($"user://ghost/{rankId}");
                if (System.IO.Directory.Exists(folderPath))
                {
                    // Every JSON file in the rank's folder is treated as one other player's ghost;
                    // unreadable ones are skipped.
                    foreach (var path in System.IO.Directory.GetFiles(folderPath, "*.json"))
                    {
                        var data = LoadGhostByPath(path);
                        if (data.HasValue)
                            list.Add(data.Value);
                    }
                }
            }

            if (UserResource.Ghost)
            {
                // 加载自己的数据
                var ghostPath = ProjectSettings.GlobalizePath($"user://ghosts_{mapCode.ToString()}_{maxRound.ToString()}.json");
                var data = LoadGhostByPath(ghostPath);
                if (data.HasValue)
                {
                    var ownGhost = data.Value;
                    // Set after loading because Ghost is not in the file. This marks the player's
                    // own record, which is added after the others.
                    ownGhost.Ghost = true;
                    list.Add(ownGhost);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns null when the file is missing, cannot be opened or is not a ghost, so callers skip it.
        /// </summary>
        private static GhostData? LoadGhostByPath(string path)
        {
            if (!FileAccess.FileExists(path))
                return null;

            using var file = FileAccess.Open(path, FileAccess.ModeFlags.Read);
            try
            {
                // Only JSON errors are caught; a file that fails to open yields null.
                return file == null ? null : JsonSerializer.Deserialize<GhostData>(file.GetAsText());
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
