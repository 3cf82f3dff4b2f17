/*
 * Runs one race on a map scene. On ready it loads the map's data and builds the info panel, player
 * car, camera, weather and an optional navigation overlay, then connects to the game data's
 * StartCar signal and asks for the Ready state. ConnectGameState resets the car and lap counters
 * on Ready and shows the finish screen on Over. Checkpoint areas must be hit in order; crossing
 * the end checkpoint counts a lap and can end the race through GameFinished, which saves the ghost
 * frames recorded each physics tick.
 */
using System.Collections.Generic;
using Godot;
using play_car.global_node;
using play_car.preform.car;
using play_car.preform.car.game_camera;
using play_car.preform.car.ghost_car;
using play_car.preform.map.info_panel;
using play_car.preform.map.map_prop.fireworks;
using play_car.preform.map.map_prop.traffic_light;
using play_car.preform.map.navigation_map;
using play_car.preform.map.util;
using play_car.preform.page.finish_game;
using play_car.util;
using play_car.vo;
using play_car.vo.ghost;
using play_car.vo.user_data;

namespace play_car.preform.map;

/// <summary>
/// 地图场景基类
/// 若地图绑定摄像机视角需求请自行添加Camera2D节点
/// </summary>
public abstract partial class BaseMap : Node2D
{
    /// <summary>
    /// 地图编号
    /// </summary>
    protected abstract MapCode MapCode { get; set; }

    private static readonly PackedScene _cameraScene = ResourceLoader.Load<PackedScene>("res://preform/car/game_camera/CarCamera.tscn");

    private readonly PackedScene _carInfoScene = ResourceLoader.Load<PackedScene>("res://preform/map/info_panel/CarInfoPanel.tscn");
    
    public override void _Ready()
    {
        base._Ready();
        _mapUtil = new BaseMapUtil();
        // Looks up StartPos before anything else, since the Ready handler moves the car there.
        _initNode();
        Data = MapsData.GetMapDataByCode(MapCode);
        MaxRoundCount = Data.Laps;
        _gameData = GlobalManager.GameDataNode;
        InfoPanel = _carInfoScene.Instantiate<CarInfoPanel>();
        InfoPanel.InitMaxTime(Data.MaxTimeout);
        AddChild(InfoPanel);
        FindFireworks();
        //玩家车辆信息
        if (_gameData.PlayCar == null) return;
        InitCheckPoint();
        PlayerCar = _gameData.PlayCar.Instantiate<BaseCars>();
        AddChild(PlayerCar);
        _gameData.PlayerCar = PlayerCar;
        InfoPanel.InitCar(this, PlayerCar);
        var camera = _cameraScene.Instantiate<CarCamera>();
        AddChild(camera);
        // Limits are set before the camera is handed to the car and to the weather system.
        camera.InitLimit(_cameraBounds);
        PlayerCar.SetCamera(camera);
        _mapUtil.WeatherSystem(camera.GetCamera, Data.Weather, PlayerCar);
        if (!string.IsNullOrEmpty(Data.MinPath))
        {
            _navigationMap = _navigationScene.Instantiate<NavigationMap>();
            AddChild(_navigationMap);
            _navigationMap.InitData(PlayerCar, 10f, Data.MinPath);
        }

        // Connected by method name, so renaming ConnectGameState silently breaks the link; the
        // signal passes a state as long and a replay flag.
        _gameData.Connect(GameData.SignalName.StartCar, new Callable(this, "ConnectGameState"));
        _gameData.StateCarHandler(GameState.Ready);
    }

    private void _initNode()
    {
        _startPos = GetNodeOrNull<Marker2D>("StartPos");
        _trafficLight = GetNodeOrNull<TrafficLight>("TrafficLight");
    }

    private void FindFireworks()
    {
        var prop = GetNodeOrNull<Node2D>("Prop");
        if (prop != null)
            foreach (var child in prop.GetChildren())
                if (child is Fireworks fw)
                    _fireworks.Add(fw);
    }

    /// <summary>
    /// 检查点数处理
    /// </summary>
    private void InitCheckPoint()
    {
        // Each Area2D child is a checkpoint whose node name must parse as an integer, numbered 1
        // to the child count so that the wrap in NextCheckpointAdd works.
        var checkpoint = GetNodeOrNull<Node2D>("CheckPoint");
        if(checkpoint == null) return;
        foreach (var child in checkpoint.GetChildren())
            if (child is Area2D area)
            {
                area.SetDeferred("monitorable", false);
                // The area stops scanning collision layer 1 and scans layer 3 instead.
                area.SetCollisionMaskValue(1, false);
                area.SetCollisionMaskValue(3, true);
                area.BodyEntered += (body) => BodyEnteredCheckPoint(body, area);
                _checkpointCount++;
            }
    }

    private void BodyEnteredCheckPoint(Node2D body, Area2D area)
    {
        if (body is not BaseCars) return;
        // A name that is not a number makes int.Parse throw a FormatException.
        var checkpointId = int.Parse(area.Name);
        if (checkpointId != _nextCheckpoint) return;
        // Example with 4 checkpoints, end id 1, 3 laps and looping on: the first pass over
        // checkpoint 1 makes the round 1, and the race ends on the fourth pass, when the round
        // reaches 4. Without looping it ends as soon as the round equals 3.
        if (checkpointId == _endPointName)
        {
            FinishOneLap();
            _currentRound++;
            if (_loop && _currentRound > MaxRoundCount)
            {
                GameFinished();
                return;
            }

            if (!_loop && (_currentRound == MaxRoundCount))
            {
                GameFinished();
                return;
            }

            InfoPanel.UpdateRoundCount(_currentRound);
            NextCheckpointAdd(checkpointId);
            return;
        }

        NextCheckpointAdd(checkpointId);
    }

    private void NextCheckpointAdd(int checkpointId)
    {
        // After the highest id the expected checkpoint wraps back to 1; any other id just moves it
        // up by one.
        if (checkpointId == _checkpointCount)
            _nextCheckpoint = 1;
        else
            _nextCheckpoint++;
    }

    protected virtual void ConnectGameState(long state, bool replay)
    {
        switch ((GameState)state)
        {
            // On replay the existing ghost cars are kept; in every case the recorded frames and
            // lap state are cleared, so a restart records from the start position.
            case GameState.Ready:
                _replay = replay;
                if(!replay)
                    AddGhost();
                _ghost.Frames.Clear();
                PlayerCar.GlobalPosition = _startPos.GlobalPosition;
                PlayerCar.InitRotation(_startPos.RotationDegrees);
                PlayerCar.Velocity = Vector2.Zero;
                InfoPanel.ClearData();
                _currentRound = 0;
                _nextCheckpoint = 1;
                break;
            case GameState.Over:
                var takeTime = InfoPanel.GameTimer.GetTime();
                // A time at or past the map's limit is reported as 0.
                if (takeTime >= Data.MaxTimeout) takeTime = 0;
                var finishGame = _finishScene.Instantiate<FinishGame>();
                AddChild(finishGame);
                finishGame.RaceResults(Data, takeTime, PlayerCar.CollisionsCount, _ghostDatas, _replay, PlayerCar.CarUtil.History);
                // StarLevel is read only after RaceResults has filled the finish screen.
                if (!replay) FinishGame(finishGame.StarLevel, takeTime);
                break;
        }
    }

    protected virtual void FinishGame(int star, float takeTime)
    {
        // Zero or negative stars unlock nothing; two stepped achievements each advance by 1 on any
        // starred finish.
        if (star <= 0) return;
        if (PlayerCar.CollisionsCount == 0)
            GamePlatformHandler.UnlockAchievement("019c59df61ca76cd97492fcc8752e213");
        GamePlatformHandler.UnlockStepAchievement("019c59de145d77d8984ed1225a1f7f81", 1);
        GamePlatformHandler.UnlockStepAchievement("019c59deb62d7479b477d0dc49caf5fd", 1);
        if (star == 2) GamePlatformHandler.UnlockAchievement("019bf8275d5d74dfaadb0be5a12d738d");
        else if (star == 3) GamePlatformHandler.UnlockAchievement("019c59dc3ef7721e9ed6a53177c3aa01");
        if (star == 3 && Data.Level == 5) GamePlatformHandler.UnlockAchievement("019c03d702b077fab7ef267cb3469280");
        if (star == 3 && Data.Level == 3) GamePlatformHandler.UnlockAchievement("019c03bbcfc7772fba30dbdd14102dd7");
    }

    public override void _PhysicsProcess(double delta)
    {
        base._PhysicsProcess(delta);
        // The cast to float narrows Godot's double delta for the recorder.
        UpdateRecorder((float)delta);
    }

    private void AddGhost()
    {
        // QueueFree removes old ghost cars at the end of the frame, so they still exist while the
        // new ones are added.
        foreach (var child in GetChildren())
            if (child is GhostCar) child.QueueFree();
        _ghostDatas = GhostStorage.LoadGhost(MapCode, MaxRoundCount, Data.RankId);
        var ghostCars = new List<GhostCar>();
        foreach (var ghostData in _ghostDatas)
        {
            var playback = _ghostScene.Instantiate<GhostCar>();
            // All ghosts share the panel's game timer, so they play back in step with the race
            // clock.
            playback.Init(ghostData, InfoPanel.GameTimer);
            AddChild(playback);
            ghostCars.Add(playback);
            // The ghost flagged as Ghost supplies the time that a slower-than-best run must beat
            // to be saved.
            if (ghostData.Ghost)
                _currentGhostTime = ghostData.Date;
        }

        _navigationMap?.InitGhostCar(ghostCars);
    }

    public void UpdateRecorder(float delta)
    {
        // Nothing is recorded during a replay.
        if (PlayerCar == null || _replay) return;
        _recordTimer += delta;
        // Frames are taken once 0.03 s has built up; at 60 ticks per second (delta about 0.0167)
        // that is every second tick, and the overshoot is dropped when the timer resets to 0.
        if (_recordTimer >= 0.03f)
        {
            _ghost.Record(PlayerCar, InfoPanel.GameTimer.GetTime());
            _recordTimer = 0;
        }
    }

    protected void GameFinished()
    {
        _gameData.StateCarHandler(GameState.Over);
        if (_replay)
        {
            //重置计时器时间为玩家ghost车还原
            InfoPanel.GameTimer.SetTime(PlayerCar.CarUtil.History.Timestamp);
            return;
        }

        var currentTime = InfoPanel.GameTimer.GetTime();
        // The history keeps the raw clock time; each collision then adds one unit to the ranked
        // time, so 62.5 with 3 collisions becomes 65.5.
        PlayerCar.CarUtil.History.Timestamp = currentTime;
        currentTime += PlayerCar.CollisionsCount;
        if (!_replay)
        {
            var bastTime = GlobalManager.ResourceNode.GetUserData().GetMapBastTime(MapCode, MaxRoundCount);
            // A stored best of 0 means no record yet. If the stored best is faster, the run is
            // saved as a plain ghost only when it beats the current ghost's time.
            if (bastTime > 0 && bastTime < currentTime)
            {
                if (_currentGhostTime > currentTime)
                    GhostStorage.SaveGhost(_ghost.Frames, MapCode, MaxRoundCount, PlayerCar.CarCode, currentTime, Data.RankId, false);
                return;
            }

            // The best time and best ghost are written off the main thread, so the finish screen
            // does not wait for the file write. The frames are copied here, since recording goes on
            // and a restart clears the list while the worker runs.
            var frames = new List<GhostFrame>(_ghost.Frames);
            _ = System.Threading.Tasks.Task.Run(() =>
            {
                GlobalManager.ResourceNode.UpdateMapBastTime(MapCode, MaxRoundCount, currentTime);
                GhostStorage.SaveGhost(frames, MapCode, MaxRoundCount, PlayerCar.CarCode, currentTime, Data.RankId, true);
            });
        }
    }

    /// <summary>
    /// 完成一圈比赛
    /// </summary>
    private void FinishOneLap()
    {
        // Every firework found under Prop fires once per lap.
        foreach (var firework in _fireworks)
            firework.Shot();
    }

    #region 生命周期

    public override void _ExitTree()
    {
        base._ExitTree();
        // Leaving the map clears the objects held by the global object node.
        GlobalManager.ObjectNode.ClearObject();
    }

    #endregion

    #region node

    /// <summary>
    /// 天气管理
    /// </summary>
    private BaseMapUtil _mapUtil;
    /// <summary>
    /// 相机拍摄限制范围
    /// </summary>
    [Export] Rect2 _cameraBounds = new Rect2(new Vector2(-10000000, -10000000), new Vector2(20000000, 20000000));
    /// <summary>
    /// 设置无底图循环比赛
    /// </summary>
    [Export] private bool _loop = true;
    /// <summary>
    /// 检查点终点ID
    /// </summary>
    [Export] private int _endPointName = 1;
    /// <summary>
    /// 起始点
    /// </summary>
    private Marker2D _startPos;
    /// <summary>
    /// 最大比赛圈数
    /// </summary>
    public int MaxRoundCount;
    private TrafficLight _trafficLight;
    /// <summary>
    /// Laps counted so far; reset to 0 on each Ready.
    /// </summary>
    private int _currentRound;
    private GameData _gameData;
    /// <summary>
    /// 玩家车辆
    /// </summary>
    protected BaseCars PlayerCar { get; private set; }
    /// <summary>
    /// 地图数据
    /// </summary>
    protected MapData Data;
    private NavigationMap _navigationMap;

    /// <summary>
    /// 界面数据
    /// </summary>
    protected CarInfoPanel InfoPanel;

    /// <summary>
    /// Holds the frames of the current run; read by the finish logic and cleared on each Ready.
    /// </summary>
    private readonly GhostRecorder _ghost = new GhostRecorder();
    private bool _replay;
    /// <summary>
    /// Number of Area2D checkpoints found; the id at which the expected checkpoint wraps to 1.
    /// </summary>
    private int _checkpointCount;
    private List<Fireworks> _fireworks = new List<Fireworks>();
    /// <summary>
    /// Ghost data loaded for this map and lap count, passed on to the finish screen.
    /// </summary>
    private List<GhostData> _ghostDatas;


    #endregion
    
    
    #region 检查点系统

    /// <summary>
    /// Id of the only checkpoint that counts next; other checkpoints are ignored until it is
    /// reached.
    /// </summary>
    private int _nextCheckpoint = 1;

    #endregion

    #region 导航路线
    private PackedScene _navigationScene = ResourceLoader.Load<PackedScene>("res://preform/map/navigation_map/NavigationMap.tscn");
    #endregion

    #region 幽灵车

    private PackedScene _ghostScene = ResourceLoader.Load<PackedScene>("res://preform/car/ghost_car/GhostCar.tscn");
    private PackedScene _trafficScene = ResourceLoader.Load<PackedScene>("res://preform/map/map_prop/traffic_light/TrafficLight.tscn");

    /// <summary>
    /// 当前回放的幽灵车时间
    /// </summary>
    private float _currentGhostTime;

    #endregion

    #region 结算画面

    private PackedScene _finishScene = ResourceLoader.Load<PackedScene>("res://preform/page/finish_game/FinishGame.tscn");

    #endregion

    /// <summary>
    /// Time built up since the last recorded ghost frame.
    /// </summary>
    private float _recordTimer;
}
