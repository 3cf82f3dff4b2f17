/*
 * Shows the chosen car's stats on a card whose info panel stays hidden until InitData supplies a
 * car. The stats shown are the base car combined with the part codes stored in user data for that
 * car's code. The upgrade button opens the upgrade scene and refreshes the card once that scene
 * leaves the tree. The start button prepares the skid mark pool, stores the car's scene and
 * switches to the game scene, or warns when no car is selected.
 */
using Godot;
using play_car.global_node;
using play_car.preform.ui.car_upgrade;
using play_car.vo;
using play_car.vo.user_data;

namespace play_car.preform.ui.select_car_page.car_card_info;

public partial class CarCardInfo : TextureRect
    {
        #region 节点注册

        // 面板
        [Export] private Panel _infoPanel;

        // 车辆基础数据
        [Export] private Label _speedLabel;
        [Export] private Label _accelerationLabel;
        [Export] private Label _driftLabel;
        [Export] private Label _no2Label;
        [Export] private Label _no2sLabel;
        [Export] private RichTextLabel _describeLabel;

        // 车辆展示
        [Export] private TextureRect _carShow;

        #endregion

        // 车辆升级场景
        private PackedScene _upgradeScene =
            GD.Load<PackedScene>("res://preform/ui/car_upgrade/CarUpgrade.tscn");

        /// <summary>
        /// Holds the base car given to InitData and is null until then, which both button handlers
        /// check.
        /// </summary>
        private CarData _carData;

        public override void _Ready()
        {
            base._Ready();

            // 初始化隐藏
            _infoPanel.Hide();
        }

        public void InitData(CarData selectCar)
        {
            _infoPanel.Show();

            // 保存当前车辆
            _carData = selectCar;

            // 显示当前车辆属性
            var partCodes = GlobalManager.ResourceNode.GetUserData().GetCarParts(_carData.CarCode);
            // The labels use the values with parts applied, while the display image below is read
            // from the base car.
            var carData = CarData.GetCurrentData(_carData, partCodes);

            _speedLabel.Text = Tr("car.Speed") + ": " + carData.MaxSpeed.ToString("0.0");
            _accelerationLabel.Text = Tr("car.Acceleration") + ": " + carData.AccelerationFactor.ToString("0.0");
            _driftLabel.Text = Tr("car.Drift") + ": " + carData.DriftFactor.ToString("0.000");
            _no2Label.Text = Tr("car.No2") + ": " + carData.No2.ToString("0");
            _no2sLabel.Text = "氮气强度" + ": " + carData.No2Strength.ToString("0.00");
            if (!string.IsNullOrEmpty(carData.Describe))
            {
                _describeLabel.Show();
                _describeLabel.Text = carData.Describe;
            }
            else
            {
                _describeLabel.Hide();
            }

            // An empty image path leaves the previous car's texture on the card.
            if (!string.IsNullOrEmpty(selectCar.CarShow))
            {
                _carShow.Texture = GD.Load<Texture2D>(selectCar.CarShow);
            }
        }

        #region 信号连接

        // 点击升级车辆
        private void _on_setting_pressed()
        {
            if (_carData == null)
            {
                return;
            }

            GlobalManager.AudioNode.ButtonClickSound.Play();
            var carUpgrade = _upgradeScene.Instantiate<CarUpgrade>();
            // Added to the card's grandparent, not to the card itself.
            GetParent().GetParent().AddChild(carUpgrade);
            carUpgrade.InitData(_carData);
            // Running InitData again when the upgrade view leaves the tree shows any part changes
            // made there.
            carUpgrade.Connect(Node.SignalName.TreeExited, Callable.From(() =>
            {
                InitData(_carData);
            }));
        }

        // 开始游戏
        private void _on_start_game_pressed()
        {
            if (_carData == null)
            {
                GlobalManager.MsgTips("请选择车辆", true, 1f, false);
                return;
            }

            GlobalManager.ObjectNode.InitSkidMarkPool();
            // Only the car's scene is stored for the game, so its stats are not carried over by
            // this call.
            GlobalManager.GameDataNode.PlayCar = GD.Load<PackedScene>(_carData.CarNodePath);
            SceneManager.ChangeScenePages("res://scene/game/GameScene.tscn");
        }

        #endregion
    }
