using Godot;
using play_car.global_node;
using play_car.scene.setting.cloud_save_list.cloud_save_item;
using play_car.vo.user_data;
using System;
using System.Collections.Generic;

namespace play_car.scene.setting.cloud_save_list;

public partial class CloudSaveList : Godot.Panel
{
    /// <summary>
    /// Static and filled before this panel is instantiated; all instances read the same list.
    /// </summary>
    public static List<CloudItem> items;
    [Export]
    private VBoxContainer _vbox;
    private PackedScene _scene = ResourceLoader.Load<PackedScene>("res://scene/setting/cloud_save_list/cloud_save_item/CloudSaveItem.tscn");
    public override void _Ready()
    {
        base._Ready();
        // A missing or empty list sends the player home instead of showing an empty panel.
        if (items == null || items.Count == 0)
        {
            SceneManager.GoHome();
            return;
        }
        foreach (CloudItem cloudItem in items)
        {
            CloudSaveItem saveItem = _scene.Instantiate<CloudSaveItem>();
            _vbox.AddChild(saveItem);
            saveItem.InitData(cloudItem);
        }
    }

    private void CloudSaveResult(int code, bool success, String data, String cloudSaveId)
    {
        // Only result code 3 is handled; every other code is ignored.
        if(code == 3)
        {
            if (!success)
            {
                GlobalManager.MsgTips("云存档下载失败", true);
                return;
            }
            try{
                // The download is written to a temporary file and parsed there; only a save that
                // parses replaces the local progress, and a corrupt one throws below untouched.
                var path = "user://user_data_tmp.tres";
                using (FileAccess save=FileAccess.Open(path,FileAccess.ModeFlags.Write))
                {
                    save.StoreString(data);
                    save.Flush();
                }
                var userData = ResourceLoader.Load<UserData>(path, null, ResourceLoader.CacheMode.Ignore);
                // Storing the cloud id marks this save as the one in use, which blocks its
                // deletion.
                userData.Uuid=cloudSaveId;
                GlobalManager.ResourceNode.UpdateUserData(userData);
                GlobalManager.MsgTips("存档加载成功", false);
            }catch(Exception)
            {
                GlobalManager.MsgTips("云存档解析失败", true);
            }
        }
    }
    private void _on_close_pressed()
    {
        SceneManager.GoHome();
    }
}
