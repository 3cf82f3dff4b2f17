/*
 * Connects the game to the TapTap platform node at /root/TapTap. The static methods send requests
 * such as logout, leaderboards, cloud saves, reward ads and achievements, and the results come
 * back as platform signals that _Ready wires to the handlers here. The static _taptap field is set
 * only in _Ready, so no static call works before this node is ready. A ghost upload takes two
 * steps: UploadGhostFile requests account info with a JSON tag, and LoginResult code 2 uses the
 * returned keys to upload. For cloud saves, login code 1 fetches the list, and CloudSaveResult
 * then creates, downloads or lets the player pick a save.
 */
using Godot;
using System.Collections.Generic;
using System.Text.Json;
using play_car.util;
using play_car.vo.ghost;
using play_car.vo.rank_data;
using play_car.vo.user_data;

namespace play_car.global_node
{
    public partial class TapTapGlobal :Node
    {
        /// <summary>
        /// Static so the static helpers can reach the platform node; it stays null until _Ready
        /// assigns it, and any helper called earlier throws NullReferenceException.
        /// </summary>
        private static TapTapGodot _taptap;
        [Signal]
        private delegate void RewardResultEventHandler(int code, bool success);

        public override void _Ready()
        {
            base._Ready();

            _taptap = GetNode<TapTapGodot>("/root/TapTap");
            // Each Connect routes a platform signal to the handler named by MethodName, so each
            // handler's parameter list must match that signal's arguments.
            _taptap.Connect(TapTapGodot.SignalName.LoginResult, new Callable(this, MethodName.LoginResult));
            _taptap.Connect(TapTapGodot.SignalName.RankResult, new Callable(this, MethodName.RankResult));
            _taptap.Connect(TapTapGodot.SignalName.CloudSaveResult, new Callable(this, MethodName.CloudSaveResult));
            _taptap.Connect(TapTapGodot.SignalName.UnlockTapTapAchievement,
                new Callable(this, MethodName.UnlockTapTapAchievement));
            _taptap.Connect(TapTapGodot.SignalName.RewardResult, new Callable(this, MethodName.RewardResultCallBack));
        }



        /// <summary>
        /// Re-emits the platform's reward outcome unchanged as this node's own RewardResult signal,
        /// so other nodes can listen here instead of on the platform node.
        /// </summary>
        private void RewardResultCallBack(int code, bool success)
        {
            EmitSignal(SignalName.RewardResult, code, success);
        }

        private void UnlockTapTapAchievement(string name)
        {
        }

        //退出平台登录
        public static void Logout()
        {
            _taptap.TapTapLogout();
        }

        //打开排行榜
        public static bool OpenRank(string rankId)
        {
            // A null or empty id returns false without calling the platform; true means only that
            // the request was sent.
            if (string.IsNullOrEmpty(rankId))
            {
                return false;
            }

            _taptap.OpenLeaderboardPage(rankId, "public");
            return true;
        }

        //上传排行数据
        public static void AddRankScore(string rankId, float score)
        {
            _taptap.UpdateLeaderboardScore(rankId, score);
        }

        //获取附近的排行
        public static void GetNearbyRank(string rankId)
        {
            if (string.IsNullOrEmpty(rankId))
            {
                return;
            }
            // Asks for 3 nearby entries; the result comes back later through RankResult.
            _taptap.GetNearbyScore(rankId, 3);
        }

        //上传文件到OSS
        public static void UploadGhostFile(string filePath, string rankId)
        {
            // Path and rank id travel as the JSON tag of an account-info request; LoginResult code
            // 2 turns the tag back into UploadFileData and uploads with the returned kid and
            // macKey.
            UploadFileData uploadFileData = new UploadFileData()
            {
                filePath = filePath,
                rankId = rankId
            };
            _taptap.TapTapGetAccountInfo(JsonSerializer.Serialize(uploadFileData));
        }

       //更新云存档
        public static void UpdateCloudSave(string uuid,string name="user_data")
        {
            var dataPath = GlobalManager.ResourceNode.GetUserDataPath(true);
            // Uploads the local user data file to the existing cloud save with this uuid; the
            // default name matches the one CreateCloudSave uses.
            _taptap.UpdateCloudSave(uuid,dataPath,name);
        }

        //创建云存档
        public static void CreateCloudSave()
        {
            var dataPath = GlobalManager.ResourceNode.GetUserDataPath(true);
            // The result arrives at CloudSaveResult code 1, which stores the new cloud id as the
            // user data Uuid.
            _taptap.CreateCloudSave(dataPath,"user_data","玩家存档");
        }

        //获取云存档列表
        public static void CloudSaveList()
        {
            // The list arrives at CloudSaveResult code 2.
            _taptap.GetCloudList();
        }

        //下载云存档
        public static void DownloadCloudSave(string uuid, string fileId)
        {
            // The downloaded content arrives at CloudSaveResult code 3.
            _taptap.DownloadCloudSave(uuid,fileId);
        }

        //删除云存档
        public static void DeleteCloudSave(string uuid)
        {
            _taptap.DeleteCloudSave(uuid);
        }

        //加载插屏广告
        public static void LoadRewardAd()
        {
            _taptap.LoadRewardAd(1);
        }

        //播放插屏广告
        public static void PlayRewardAd()
        {
            _taptap.PlayRewardAd();
        }
        
        //解锁成就
        public static void UnlockAchievement(string id)
        {
            _taptap.UnlockAchievement(id);
        }
        
        //解锁阶梯成就
        public static void UnlockStepAchievement(string id,int step=1)
        {
            _taptap.UnlockStepAchievement(id,step);
        }
        
        //打开成就页面
        public static void OpenAchievementPage()
        {
            _taptap.OpenAchievementPage();
        }

        /// <summary>
        /// Dispatches on code, and any result without a rank id is ignored.
        /// </summary>
        public void RankResult(int code, string data, string rankId)
        {
            if (string.IsNullOrEmpty(rankId))
            {
                return;
            }

            //上传文件完成
            if (code == 2)
            {
                if (string.IsNullOrEmpty(data))
                {
                    return;
                }

                // Runs on the thread pool so the deletions and downloads don't block the callback,
                // which returns before the work ends; the old ghost files for this rank are
                // cleared first so only the current list's ghosts remain.
                System.Threading.Tasks.Task.Run(() =>
                {
                    var localGhostPath = ProjectSettings.GlobalizePath("user://ghost/"+rankId);
                    
                    if (System.IO.Directory.Exists(localGhostPath))
                    {
                        var files = System.IO.Directory.GetFiles(localGhostPath);
                        foreach (var f in files)
                        {
                            // Each file is deleted in its own try so one failure doesn't stop the
                            // rest.
                            try { System.IO.File.Delete(f); }
                            catch (System.Exception e) { GD.PrintErr("删除旧文件失败: ", e.Message); }
                        }
                    }
                    var curUserId = GlobalManager.ResourceNode.GetUserData().UserId;
                    // data is a JSON array of RankItem; the player's own entry is skipped so only
                    // other players' ghosts are downloaded.
                    var itemList = JsonSerializer.Deserialize<List<RankItem>>(data);
                    foreach (var item in itemList)
                    {
                        if(curUserId != item.userId){
                            FileUtil.DownloadFile(rankId,item.userId);
                        }
                    }
                });
                return;
            }
            //获取排行榜
            if (code == 3)
            {
                // Code 3 chains into the current player's lookup, whose answer comes back as code
                // 4.
                _taptap.GetCurrentPlayerLeaderboard(rankId);
                return;
            }

            //获取当前用户的排行榜信息
            if (code == 4)
            {
                try
                {
                    // For data {"rank":1} this path shows the rank and unlocks both achievements;
                    // a missing "rank" key or invalid JSON throws and is only logged.
                    var data_dict = JsonSerializer.Deserialize<Dictionary<string, long>>(data);
                    var rank = data_dict["rank"];
                    GlobalManager.MsgTips("世界排名：" + rank, false, 5f);
                    if(rank == 1){
                        GamePlatformHandler.UnlockAchievement("019c03b57ea573d8ad44b8502b2af66d"); // 第1位台词
                        GamePlatformHandler.UnlockStepAchievement("019c59e4e3aa73efa1fb23644a9d536d",1); // 第一名
                    }
                }catch(System.Exception e){
                    GD.Print("排行结果解析错误",e.Message);
                }
                int rankResult;
                // Second parse for plain-number data: "5" fails the dictionary parse above, gets
                // logged, then parses here and shows rank 5; object data fails here and shows
                // nothing more.
                if (int.TryParse(data, out rankResult))
                {
                    GlobalManager.MsgTips("世界排名：" + rankResult, false, 5f);
                }
            }
        }
        
        //登陆回调
        public void LoginResult(int code, bool success, string data,string tag)
        {
            // A failed login is ignored with no message.
            if (!success)
            {
                return;
            }
            try
            {
                // Parsed for both codes, and any JSON error in data or tag is caught below.
                var userInfo = JsonSerializer.Deserialize<TapTapUserInfo>(data);
                //调用上传文件
                if (code == 2 && !string.IsNullOrEmpty(tag))
                {
                    var uploadFileData = JsonSerializer.Deserialize<UploadFileData>(tag);
                    FileUtil.UploadFile(uploadFileData.filePath, uploadFileData.rankId,userInfo.kid,userInfo.macKey);
               
                }
                //调用获取云存档
                if (code == 1)
                {
                    // Code 1 is the normal login: it requests the cloud list, then stores the
                    // platform openId and name into local user data and saves it.
                    CloudSaveList();
                    GlobalManager.ResourceNode.GetUserData().UserId = userInfo.openId;
                    GlobalManager.ResourceNode.GetUserData().UserName = userInfo.name;
                    GlobalManager.ResourceNode.SaveUserData();
                }
            }
            catch (System.Exception e)
            {
                GD.Print("json 转换错误 ", e.ToString());
            }
        }

        //云存档保存回调
        private void CloudSaveResult(int code, bool success, string data, string cloudSaveId)
        {
            var gameData = GlobalManager.ResourceNode.GetUserData();
            //创建结果
            if (code == 1)
            {
                if (!success)
                {
                    GlobalManager.MsgTips("云存创建失败", true);
                    return;
                }
                GlobalManager.MsgTips("云存档创建成功");
                // Storing the cloud id lets a later UpdateCloudSave target this save; UpdateTime
                // is in Unix seconds.
                gameData.Uuid = cloudSaveId;
                gameData.UpdateTime = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                GlobalManager.ResourceNode.SaveUserData(false);
            }

            //云存列表返回
            if (code == 2)
            {
                if (!success)
                {
                    return;
                }

                // No saves creates a new one, exactly one is downloaded at once, and several are
                // handed to the CloudSaveList scene through its static items before the scene
                // changes.
                var dataList = JsonSerializer.Deserialize<List<CloudItem>>(data);
                //直接创建云存档
                if (dataList == null || dataList.Count == 0)
                {
                    CreateCloudSave();
                    return;
                }

                //下载回档
                if (dataList.Count == 1)
                {
                    DownloadCloudSave(dataList[0].uuid, dataList[0].fileId);
                    return;
                }
                //让玩家自行选择
                global::play_car.scene.setting.cloud_save_list.CloudSaveList.items = dataList;
                SceneManager.ChangeScenePages("res://scene/setting/cloud_save_list/CloudSaveList.tscn");
            }

            //文件下载
            if (code == 3)
            {
                if (!success)
                {
                    GlobalManager.MsgTips("云存档下载失败", true);
                    return;
                }

                //直接反序列化并覆盖本地数据
                try
                {
                    // The text is written to a temporary .tres so ResourceLoader can parse it into
                    // UserData; CacheMode.Ignore stops an earlier cached load of the same path
                    // from being returned.
                    var path = "user://user_data_tmp.tres";

                    using (var file = Godot.FileAccess.Open(path, Godot.FileAccess.ModeFlags.Write))
                    {
                        file.StoreString(data);
                        file.Flush(); // 【重点】强制将内存内容推送到磁盘
                    }

                    var userData = ResourceLoader.Load<UserData>(path, null, ResourceLoader.CacheMode.Ignore);
                    // Only a save with the same Version replaces local data, keeping the local
                    // UserId and UserName where the cloud copy lacks them; any other version is
                    // deleted from the cloud and replaced by a new save made from local data.
                    if (userData.Version == GlobalManager.ResourceNode.GetUserData().Version)
                    {
                        userData.Uuid = cloudSaveId;
                        if (string.IsNullOrEmpty(userData.UserId))
                        {
                            userData.UserId = GlobalManager.ResourceNode.GetUserData().UserId;
                        }

                        if (string.IsNullOrEmpty(userData.UserName))
                        {
                            userData.UserName = GlobalManager.ResourceNode.GetUserData().UserName;
                        }
                        GlobalManager.ResourceNode.SetUserData(userData);
                        GlobalManager.ResourceNode.SaveUserData();
                        GlobalManager.MsgTips("存档加载成功");
                        return;
                    }
                    DeleteCloudSave(cloudSaveId);
                    CreateCloudSave();
                }
                catch(System.Exception)
                {
                    // A failed load leaves userData null, so reading Version throws and ends up
                    // here too.
                    GlobalManager.MsgTips("云存档解析失败", true);
                }
            }

            //云存档不存在
            if (code == 6)
            {
                // Only this exact data value resets local user data and creates a new cloud save;
                // other code 6 results are ignored.
                if (data == "400002")
                {
                    GlobalManager.ResourceNode.InitUserData();
                    CreateCloudSave();
                }
            }
        }
    }
    
    /// <summary>
    /// Property names are lowercase to match the JSON keys, since System.Text.Json matches names
    /// case-sensitively by default.
    /// </summary>
    public struct CloudItem
    {
        public string name { get; set; }
        public string fileId { get; set; }
        public string uuid { get; set; }
        public long update_time { get; set; }
    }
}
