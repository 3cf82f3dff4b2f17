using Godot;
using play_car.global_node;
using play_car.util;

namespace play_car.scene.setting.cloud_save_list.cloud_save_item;

public partial class CloudSaveItem : HBoxContainer
{
    [Export]
    private Label _dateLabel;

    private CloudItem _cloudItem;
    public void InitData(CloudItem cloudItem)
    {
        // update_time is a Unix timestamp.
        this._dateLabel.Text = StringUtil.UnixTimeToString(cloudItem.update_time);
        this._cloudItem=cloudItem;
    }

    private void _on_download_pressed()
    {
        TapTapGlobal.DownloadCloudSave(_cloudItem.uuid,_cloudItem.fileId);
    }

    private void _on_delete_pressed()
    {
        // A save whose uuid matches the local user data is in use and cannot be deleted.
        if (GlobalManager.ResourceNode.GetUserData().Uuid==_cloudItem.uuid)
        {
            GlobalManager.MsgTips("该存档当前正在使用 无法删除",true,3f);
            return;
        }
        TapTapGlobal.DeleteCloudSave(_cloudItem.uuid);
    }

    public string GetUuid()
    {
        return _cloudItem.uuid;
    }
}
