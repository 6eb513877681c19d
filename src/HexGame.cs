/*
 * Runs one battle scene in Unity. On Awake it builds or fetches a Battle, draws it through
 * MapHelper, and then plays the turns from player clicks and battle events. Battle events are not
 * handled right away: they are only queued (moves, winners) or flagged (turn complete, deployed).
 * Update then drains the move queue, replaying at most one move per interval onto the hex and unit
 * GameObjects and refreshing the score texts. Hex clicks go through MousePosition into HexClicked,
 * which chooses between selecting, moving, attacking, capturing, buying units and building
 * improvements. The public button handlers read and clear the shared selection fields that this
 * click path leaves behind (selected hex, selected unit, pending attack, capture hex, buy hex) and
 * send the chosen action to the Battle.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading;
using BillionWorlds.Core.Client;
using BillionWorlds.Core;
using BillionWorlds.Core.Models;
using UnityEngine.UI;
using Mosframe;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class HexGame : MonoBehaviour
{
    /// <summary>
    /// Looked up from the current battle on every read, so it can only be used after SetupGame has
    /// set both _currentBattle and _localPlayerID.
    /// </summary>
    public PlayerBattleContext LocalPlayerBattleContext
    {
        get { return _currentBattle.GetPlayerContext(_localPlayerID); }
    }
    /// <summary>
    /// Property Info for the main camera which represents the Eye of the player
    /// </summary>
    public Camera MainCamera;

    /// <summary>
    /// Zoomed in step with MainCamera by the scroll wheel and by pinch, and clamped to the same 2.5
    /// to 9 orthographic range.
    /// </summary>
    public Camera UnitCamera;

    /// <summary>
    /// GameObject holding our hex map on the scene
    /// </summary>
    public GameObject HexGrid;

    /// <summary>
    /// The action panels below are switched against PanelDefault: opening one hides PanelDefault,
    /// and closing it shows PanelDefault again. This panel instead follows IsWaiting on every
    /// Refresh.
    /// </summary>
    public GameObject PanelWaitingForOpponent;

    public GameObject PanelCaptureCity;

    public GameObject PanelImprovement;

    public GameObject PanelDefault;

    public GameObject PanelBuyUnit;

    public GameObject PanelAttack;

    public GameObject PanelUpgradeCity;

    public GameObject PanelTechnology;

    public GameObject PanelEndGame;

    /// <summary>
    /// These four texts are rewritten by UpdatePoints after setup, after each replayed move and
    /// after each completed turn.
    /// </summary>
    public Text RoundNumber;
    public Text Income;
    public Text Treasure;
    public Text Points;

    /// <summary>
    /// Each scroll view's totalItemCount is set from the matching list (units, city upgrades,
    /// improvements) just before it is refreshed, so the counts must match what those lists return
    /// at that moment.
    /// </summary>
    public DynamicScrollView buyUnitScrollView;

    public DynamicScrollView upgradeCityScrollView;

    public DynamicScrollView hexOptionsScrollView;

    /// <summary>
    /// Read only once, when SetupGame passes it to the MapHelper constructor.
    /// </summary>
    public bool DisableFogOfWar;

    /// <summary>
    /// Camera Height
    /// </summary>
    public float CameraHeight = 3f;

    /// <summary>
    /// Camera Angle
    /// </summary>
    public float CameraAngle = 65f;

    /// <summary>
    /// Camera X Z drag speed
    /// </summary>
    public float CameraSpeed = 2;

    /// <summary>
    /// Hidden while IsWaiting is true and shown again otherwise. Update re-checks this every frame,
    /// together with whether ButtonEndTurn can be clicked.
    /// </summary>
    public GameObject ButtonBuyTechnology;

    public Button ButtonEndTurn;

    #region AttackVars

    /// <summary>
    /// Static, so every HexGame shares it. Awake sets it to this instance's MainCamera.
    /// </summary>
    public static Camera WorldCamera;

    private Vector2 HexExt;
    private Vector2 HexSize;

    /// <summary>
    /// Multiplies the scroll wheel axis. For example, an axis value of 0.1 changes the orthographic
    /// size by 0.25.
    /// </summary>
    private float sensitivity = 2.5f;
    /// <summary>
    /// Multiplies the change in pixel distance between two touches. Fingers closing by 100 pixels
    /// grow the size by 1.
    /// </summary>
    private float pinchZoomSensitivity = .01f;
    private Transform Cam1T;
    /// <summary>
    /// Every selection, move and attack marker made by CreateGameObjectAction is added here, so
    /// that DeleteHiglightedHexes can destroy them all at once.
    /// </summary>
    private List<GameObject> _currentlyHighligted = new List<GameObject>();

    /// <summary>
    /// These three drag fields work together: hit_position and camera_position are captured when
    /// the button goes down, and current_position is updated on each frame the button is held.
    /// </summary>
    private Vector3 current_position;
    private Vector3 camera_position;
    private Vector3 hit_position;
    private Vector2 MousePos;

    /// <summary>
    /// The hex GameObject from the last accepted click. The next click receives its HexInfo as the
    /// hex to move or attack from, and LocalPlayerAvailableImprovements reads it as well.
    /// </summary>
    private GameObject SelectedHex;
    private RaycastHit MouseHex;

    private GameObject _hexMap;

    private MapHelper _currentUnityMap;

    private Battle _currentBattle;
    /// <summary>
    /// Set in TurnComplete to the display name of the player whose turn it now is.
    /// </summary>
    private string ActivePlayer;
    /// <summary>
    /// The unit GameObject on the last clicked hex, or null. When it is non-null during our turn,
    /// the next click is treated as a move or attack target from the previous hex.
    /// </summary>
    public GameObject CurrentlySelectedUnit;

    /// <summary>
    /// A pending attack chosen in HexClicked. It is sent only when AttackButton runs, and any new
    /// accepted click clears it.
    /// </summary>
    private Unit _currentAttackUnit;

    private Hex _currentAttackHex;

    /// <summary>
    /// Written only by SetDeployUnitType.
    /// </summary>
    private UnitTypeId _currentDeploymentType;

    /// <summary>
    /// In multiplayer this is the client's player id; in single player it is the battle's
    /// OriginalCurrentPlayer.
    /// </summary>
    private string _localPlayerID;

    /// <summary>
    /// Set to true when the battle raises a UnitsDeployed event.
    /// </summary>
    private bool _deployed;
    /// <summary>
    /// Set by the TurnCompleted event. Update acts on it only once _currentMoves is empty, so the
    /// end-of-turn refresh comes after all moves of the turn have replayed.
    /// </summary>
    private bool _turnComplete;

    /// <summary>
    /// Filled by the battle event handler and drained by Update at most one move per call. While it
    /// is non-empty, IsWaiting is true, so clicks are ignored and End Turn is disabled during
    /// replay.
    /// </summary>
    private Queue<Move> _currentMoves = new Queue<Move>();

    private Queue<String> _currentCaptures = new Queue<String>();

    private Queue<String> _currentBuildUnits = new Queue<String>();

    /// <summary>
    /// Seconds between replayed moves, measured against Time.realtimeSinceStartup. _lastInterval
    /// holds the time the last visible move was shown.
    /// </summary>
    private float _updateInterval = 1;
    private float _lastInterval;

    #endregion

    #region Battle

    /// <summary>
    /// Taken from GameManager once in StartGame. In single player it controls map, opponents, turn
    /// count and battle type.
    /// </summary>
    private NewGameContainer _gameParameters;

    private BattleBuilder _battleBuilder;

    /// <summary>
    /// The hex whose buy-unit panel is open. LocalPlayerAvailableUnits reads it, and BuyUnit reads
    /// it and then clears it.
    /// </summary>
    private Hex BuyUnitHex;

    /// <summary>
    /// The city whose upgrade panel is open. It is set when a replayed improvement finds upgrades
    /// available, and cleared by UpgradeCurrentCity.
    /// </summary>
    private City CurrentlyHarvestedCity;

    /// <summary>
    /// The hex a capture would target. HexClicked sets it, CaptureCity sends it, and both reset it
    /// to empty.
    /// </summary>
    private string CaptureCityHexId = string.Empty;

    /// <summary>
    /// Winner ids from BattleComplete events. Update shows one per frame.
    /// </summary>
    private Queue<String> _battleFinished = new Queue<string>();

    private void Start()
    {
    }

    /// <summary>
    /// WorldCamera and the camera transform are set before StartGame, and the game build then moves
    /// MainCamera to the capital. _lastInterval is taken after the build, so the first replayed
    /// move waits a full interval from that point.
    /// </summary>
    private void Awake()
    {
        WorldCamera = MainCamera;
        SetupCameras();
        StartGame();
        _lastInterval = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Takes the parameters and clears them on GameManager, so a later load with no new parameters
    /// falls back to a single player game with default settings.
    /// </summary>
    private void StartGame()
    {
        if (GameManager.Current.GameParameters != null)
        {
            _gameParameters = GameManager.Current.GameParameters;
        }
        else
        {
            _gameParameters = new NewGameContainer { IsMultiplayer = false };
        }

        GameManager.Current.GameParameters = null;

        // Populate the game on the GameObjects
        SetupGame();
    }

    private void SetupGame()
    {
        // The maps folder is "Maps" followed by the platform separator, for example "Maps/" on
        // Unix or "Maps\" on Windows.
        _battleBuilder = new BattleBuilder(string.Format(@"Maps{0}", Path.DirectorySeparatorChar));

        // We are in multiplayer mode.
        if (_gameParameters.IsMultiplayer)
        {
            // Get the battle from the server
            GameManager.Current.GlobalGameClient.GetBattleState(_gameParameters.GameMultiplayerID, GameManager.Current.GlobalGameClient.PlayerId);

            // Polls once a second on the calling thread until the client reports the battle. Awake
            // does not return, and no frame is drawn, before then.
            while (GameManager.Current.GlobalGameClient.GetBattle(_gameParameters.GameMultiplayerID) == null)
            {
                // Give the thread in charge of information an opportunity to run
                Thread.Sleep(1000);
            }

            // Make a local copy
            _currentBattle = GameManager.Current.GlobalGameClient.GetBattle(_gameParameters.GameMultiplayerID);
            _localPlayerID = GameManager.Current.GlobalGameClient.PlayerId;
        }
        // We are in single player mode
        else
        {
            // Three single player cases: a named map, a generated map from the given settings, or,
            // with no settings at all, a small temperate island map with 3 AI opponents, balanced
            // cities and resources, and 30 turns.
            if (_gameParameters.MapSettings != null)
            {
                if (!string.IsNullOrEmpty(_gameParameters.MapSettings.MapName))
                {
                    _currentBattle = _battleBuilder.SinglePlayerBattleMultiAI(_gameParameters.MapSettings.MapName, _gameParameters.OpponentsAI, _gameParameters.Turns, _gameParameters.GameType);
                }
                else
                {
                    _currentBattle = _battleBuilder.SinglePlayerBattleMultiAI(_gameParameters.MapSettings.MapSize, _gameParameters.OpponentsAI, _gameParameters.MapSettings.MapType, _gameParameters.MapSettings.CityType, _gameParameters.MapSettings.MapClimate, _gameParameters.MapSettings.MapResources, _gameParameters.Turns, _gameParameters.GameType);
                }
            }
            else
            {
                _currentBattle = _battleBuilder.SinglePlayerBattleMultiAI(MapSize.Small, 3, MapType.Island, CityType.Balanced, MapClimate.Temperate, MapResources.Balanced, 30, BattleType.DomiNations);
            }
           

            // In single player, the local player is whoever the battle names as its original
            // current player.
            _localPlayerID = _currentBattle.OriginalCurrentPlayer;
        }

        // The subscription is made before anything is drawn. Events only fill queues and flags,
        // and Update applies them later.
        _currentBattle.EventHandlers += _currentBattle_EventHandlers;

        // Game is ready, draw it
        _currentUnityMap = new MapHelper(DisableFogOfWar, _currentBattle, _localPlayerID);

        Debug.Log("MapSize = " + _currentBattle.Map.Height.ToString() + ":" + _currentBattle.Map.Width.ToString());
        // Do random deployment for single player
        if (_currentBattle.CurrentTurnNumber == 1)
        {
            // Single player battles on turn 1 get automatic starting cities. This runs before the
            // hex GameObjects are created, so those cities are already part of the first drawn
            // map.
            if (!_gameParameters.IsMultiplayer)
            {
                // Automatically deploy on hexes
                AutoDeploy();
            }
        }

        // Create the actual GameObjects we want to see on the screen
        _currentUnityMap.CreateGameObjectHexMap();

        // Make sure to add Units to the game object itself and the hexes
        _currentUnityMap.AddGameObjectUnitsToMap();

        // Add kingdom borders
        _currentUnityMap.InitAllBorders();

        // BuyUnitHex is null at first setup, so this count starts at 0 until a city is clicked.
        buyUnitScrollView.totalItemCount = LocalPlayerAvailableUnits().Count;

        UpdatePoints();

        Refresh();

        // Moves the camera over each local capital; if there are several, the last one in the
        // dictionary wins. The camera z is added to the hex y. For example, a capital at (4, 2)
        // with camera z of -10 puts the camera at x 4, y -8.
        foreach (var cityInfo in LocalPlayerBattleContext.Cities)
        {
            if (cityInfo.Value.IsCapital)
            {
                var capPosistion = _currentUnityMap.GetHexPosition(_currentBattle.Map.GetHex(cityInfo.Value.MainHex));

                var mainCamPos = MainCamera.transform.position;
                mainCamPos.x = capPosistion.x;
                mainCamPos.y = capPosistion.y + mainCamPos.z;

                MainCamera.transform.position = mainCamPos;
            }
        }


        // A battle that already has a winner, such as one loaded from a finished state, opens the
        // end panel right away.
        if (!string.IsNullOrEmpty(_currentBattle.BattleWinner))
        {
            BattleCompleteInfo(_currentBattle.BattleWinner);
        }
    }

    /// <summary>
    /// Loads build index 0 and replaces the current scene. LoadMainmenu does the same by scene
    /// name.
    /// </summary>
    public void MainMenu()
    {
        SceneManager.LoadScene(0, LoadSceneMode.Single);
    }

    /// <summary>
    /// A town center hex gets the Town purchase list, an established city gets the City list, and
    /// any other hex, or no hex, gets an empty list. The town center test comes first, so it wins
    /// on a hex that matches both.
    /// </summary>
    public List<UnitTypeId> LocalPlayerAvailableUnits()
    {
        var result = new List<UnitTypeId>();

        if (BuyUnitHex != null)
        {
            if (BuyUnitHex.BuiltImprovement == ImprovementTypeId.TownCenter)
            {
                result = Technology.GetAllUnitsAvailable(LocalPlayerBattleContext, UnitPurchaseType.Town);
            }
            else if (_currentBattle.AllEstablishedCities.ContainsKey(BuyUnitHex.Id))
            {
                result = Technology.GetAllUnitsAvailable(LocalPlayerBattleContext, UnitPurchaseType.City);
            }
        }
        return result;
    }

    /// <summary>
    /// Needs SelectedHex to be set and to carry a HexInfo. HexClicked guarantees this before it
    /// calls here.
    /// </summary>
    public List<ImprovementTypeId> LocalPlayerAvailableImprovements()
    {
        return Technology.GetAllImprovementsAvailableForHex(LocalPlayerBattleContext, _currentBattle, SelectedHex.GetComponent<HexInfo>().CoreHex, false);
    }

    public List<CityUpgradeTypeId> LocalPlayerAvailableCityUpgrades()
    {
        var result = new List<CityUpgradeTypeId>();

        if (CurrentlyHarvestedCity != null)
        {
            result = CurrentlyHarvestedCity.GetCurrentlyAvailableUpgrades(LocalPlayerBattleContext);
        }

        return result;
    }

    /// <summary>
    /// Needs CurrentlyHarvestedCity to be set, which happens when Improvement opens the upgrade
    /// panel. Afterwards it clears the city and restores PanelDefault.
    /// </summary>
    public void UpgradeCurrentCity(CityUpgradeTypeId upgradeTypeId)
    {
        _currentBattle.UpgradeCity(CurrentlyHarvestedCity.MainHex, LocalPlayerBattleContext.OwningPlayerId, upgradeTypeId);
        CurrentlyHarvestedCity = null;
        PanelUpgradeCity.SetActive(false);
        PanelDefault.SetActive(true);
    }

    #endregion

    /// <summary>
    /// Called after setup, after the move queue empties, after each completed turn and after End
    /// Turn, so the waiting panel tracks IsWaiting.
    /// </summary>
    public void Refresh()
    {
        PanelWaitingForOpponent.SetActive(IsWaiting());

        LogBattleInfo();
    }

    /// <summary>
    /// We are waiting if it's multiplayer game and we actually already submitted our moves. Waiting will stop when endturn is received
    /// </summary>
    /// <returns></returns>
    bool IsWaiting()
    {
        // Waiting means either a multiplayer game where we have deployed and it is another
        // player's turn, or any move still queued for replay. For example, a single player game
        // with 2 queued moves is waiting until both have played.
        if ((_gameParameters.IsMultiplayer && _currentBattle.GetPlayerContext(_localPlayerID).HasDeployedUnits && _currentBattle.CurrentPlayer != _localPlayerID) || _currentMoves.Count > 0)
        {
            return true;
        }
        return false;
    }

    private void LogBattleInfo()
    {
    }

    #region Events

    /// <summary>
    /// Runs the whole SetupGame again for the retrieved battle.
    /// </summary>
    private void HandleBattleRetrievedEvent(object sender, EventArgs e)
    {
        SetupGame();
    }

    private void UpdatePoints()
    {
        var playerContext = _currentBattle.GetPlayerContext(_localPlayerID);

        // Turns count from 1 and a round is one turn of each player. For example, turn 7 with 3
        // players shows round 3, and 30 total turns with 3 players shows 10 rounds.
        var currentRound = (_currentBattle.CurrentTurnNumber - 1) / _currentBattle.TotalPlayers + 1;
        var totalRounds = (_currentBattle.TotalBattleTurns - 1) / _currentBattle.TotalPlayers + 1;

        RoundNumber.text = currentRound + "/" + totalRounds.ToString();

        Income.text = "(+" + playerContext.TotalIncome(_currentBattle) + ")";
        Treasure.text = playerContext.Treasure.ToString();
        Points.text = playerContext.VictoryPoints.ToString();

        foreach (var cityInfo in _currentBattle.AllEstablishedCities)
        {
            // Each established city's main hex id is looked up in the GameObject map. Cities whose
            // HexInfo has no CitySize text get no bars.
            var hexInfo = _currentUnityMap.CurrentGameObjectHexesMap[cityInfo.Value.MainHex].GetComponent<HexInfo>();
            if (hexInfo != null && hexInfo.CitySize != null)
            {
                hexInfo.CitySize.text = cityInfo.Value.Level.ToString();

                // The population bar measures progress from the previous level's threshold,
                // GetLevelUpPopulation(Level - 1), to GetLevelUpPopulation(). For example,
                // thresholds of 10 and 25 with a population of 16 give 6 / 15 = 0.4. At level 1 it
                // is simply population over threshold, so 5 of 10 gives 0.5.
                if (cityInfo.Value.Level > 1)
                {
                    hexInfo.CityPopulation.value = (float)(cityInfo.Value.Population - cityInfo.Value.GetLevelUpPopulation(cityInfo.Value.Level - 1)) /
                        (cityInfo.Value.GetLevelUpPopulation() - cityInfo.Value.GetLevelUpPopulation(cityInfo.Value.Level - 1));
                }
                else
                {
                    hexInfo.CityPopulation.value = (float)cityInfo.Value.Population / cityInfo.Value.GetLevelUpPopulation();
                }

                // Fraction of supply capacity in use. For example, 3 supplied units with a
                // capacity of 4 give 0.75.
                hexInfo.CityUnitSupply.value = (float)cityInfo.Value.UnitsSuppliedByCity(_currentBattle).Count / cityInfo.Value.CurrentUnitSupplyCapacity();

                hexInfo.CityName.text = cityInfo.Value.Name;
                // Population still needed for the next level, with a leading space. For example,
                // 25 - 16 shows " 9".
                hexInfo.NextLevelPopulation.text = " " + (cityInfo.Value.GetLevelUpPopulation() - cityInfo.Value.Population);
            }
        }
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    private void SetupCameras()
    {
        Cam1T = MainCamera.transform;
    }

    /// <summary>
    /// The order matters. Camera and clicks are read only while the technology panel is closed. The
    /// turn-complete refresh waits until every queued move has been replayed. Winners are shown one
    /// per frame.
    /// </summary>
    void Update()
    {
        #region camera

        if (!PanelTechnology.activeSelf)
        {
            MousePos = Input.mousePosition;
            MousePosition();
            UpdateCamera();
            UpdateZoom();
        }

        #endregion

        if (IsWaiting())
        {
            ButtonBuyTechnology.SetActive(false);
            ButtonEndTurn.interactable = false;
        }
        else
        {
            ButtonBuyTechnology.SetActive(true);
            ButtonEndTurn.interactable = true;
        }

        var timeSinceStartup = Time.realtimeSinceStartup;
        if (_currentMoves.Count > 0)
        {
            // Only one move is handled per frame, and only after the interval has elapsed since
            // the last visible move.
            if (timeSinceStartup > _lastInterval + _updateInterval)
            {
                var nextMove = _currentMoves.Peek();

                //our player shouldn't get stuck on movement, so if he sees it - let's move on to next move
                if (nextMove.MoveType == MoveType.Move || nextMove.MoveType == MoveType.Attack)
                {
                    var hex = _currentBattle.Map.GetHex(nextMove.x, nextMove.y);
                    var destHex = _currentBattle.Map.GetHex(nextMove.tx, nextMove.ty);

                    if (hex.DiscoveredByPlayer(_localPlayerID) || destHex.DiscoveredByPlayer(_localPlayerID))
                        _lastInterval = timeSinceStartup;
                }

                // HandleNextMove dequeues the move, so the Peek above and this call act on the
                // same move.
                HandleNextMove(_currentMoves);

                // The queue emptying ends IsWaiting, so Refresh hides the waiting panel.
                if (_currentMoves.Count == 0)
                {
                    Refresh();
                }

                UpdatePoints();
            }
        }

        // The flag is cleared inside TurnComplete, so this runs once per TurnCompleted event.
        if (_turnComplete && _currentMoves.Count == 0)
        {
            TurnComplete();
        }

        if (_battleFinished.Count > 0)
        {
            BattleCompleteInfo(_battleFinished.Dequeue());
        }

        // F12 toggles the global debug flag on each press.
        if (Input.GetKeyDown(KeyCode.F12))
        {
            GameManager.DebugMode = !GameManager.DebugMode;
        }
    }

    /// <summary>
    /// Does no GameObject work itself: it only queues moves and winners or sets flags, and Update
    /// applies them. Event types not listed in the switch are ignored.
    /// </summary>
    private void _currentBattle_EventHandlers(object sender, BattleEventArgs args)
    {
        GameManager.Current.Log("Received event in client of type: " + args.Type);

        switch (args.Type)
        {
            case BattleEventType.BattleComplete:
                // For a BattleComplete event, the move's player id is queued as the winner to
                // show.
                _battleFinished.Enqueue(args.Move.PlayerId);
                break;
            case BattleEventType.MoveMade:
                _currentMoves.Enqueue(args.Move);
                GameManager.Current.Log("Received move of type: " + args.Move.MoveType);
                break;
            case BattleEventType.TurnCompleted:
                TurnCompletedHandler(sender, args);
                break;
            case BattleEventType.UnitsDeployed:
                UnitsDeployedHandler(sender, args);
                break;
        }
    }

    /// <summary>
    /// Shows the end panel filled in for the given winner.
    /// </summary>
    private void BattleCompleteInfo(string playerId)
    {
        PanelEndGame.SetActive(true);
        PanelEndGame.GetComponent<EndGameInfo>().AddPlayerInfo(_currentBattle, playerId);
    }


    /// <summary>
    /// Opens the same end panel with no winner, as a status view during play.
    /// </summary>
    public void GameStatus()
    {

        PanelEndGame.SetActive(true);
        PanelEndGame.GetComponent<EndGameInfo>().AddPlayerInfo(_currentBattle, null);
    }

    private void UnitsDeployedHandler(object sender, BattleEventArgs e)
    {
        _deployed = true;
    }

    /// <summary>
    /// Dequeues exactly one move and redraws it by type. Move types not listed in the switch are
    /// removed from the queue without any drawing.
    /// </summary>
    private void HandleNextMove(Queue<Move> currentMoves)
    {
        Move moveToHandle = currentMoves.Dequeue();
        switch (moveToHandle.MoveType)
        {
            case MoveType.Capture:
                Capture(moveToHandle);
                break;
            case MoveType.Build:
                BuildUnits(moveToHandle);
                break;
            case MoveType.Improvement:
                Improvement(moveToHandle);
                break;
            case MoveType.UpgradeCity:
                UpgradeCity(moveToHandle);
                break;
            case MoveType.PurchaseTechnology:
                BuyTechnology(moveToHandle);
                break;
            case MoveType.Attack:
                Attack(moveToHandle);
                break;
            case MoveType.Move:
                Move(moveToHandle);
                break;
            case MoveType.Heal:
                Heal(moveToHandle);
                break;
        }
    }

    private void Improvement(Move move)
    {
        // The hex is looked up by the id carried in the move, and its GameObject is rebuilt to
        // show the new improvement.
        var hex = _currentBattle.Map.GetHex(move.Hexid);

        _currentUnityMap.ReplaceGameObjectHex(hex);

        UpdatePoints();

        // Runs for every replayed improvement, but the upgrade panel opens only when the improved
        // hex belongs to a city of the local player that has upgrades available.
        if (!string.IsNullOrEmpty(hex.OwnedByCity))
        {
            var city = _currentBattle.AllEstablishedCities[hex.OwnedByCity];
            if (city.OwnedByPlayer == _localPlayerID)
            {
                if (city.IsUpgradesAvailable)
                {
                    var cityUpgrades = _currentBattle.AllEstablishedCities[hex.OwnedByCity].GetCurrentlyAvailableUpgrades(LocalPlayerBattleContext);
                    CurrentlyHarvestedCity = city;
                    PanelUpgradeCity.SetActive(true);
                    upgradeCityScrollView.totalItemCount = cityUpgrades.Count;
                    upgradeCityScrollView.refresh();
                    PanelDefault.SetActive(false);
                }
            }
        }
    }

    private void UpgradeCity(Move move)
    {
        var hex = _currentBattle.Map.GetHex(move.Hexid);

        _currentUnityMap.ActivateBordersForCity(hex, true);
        // The hex's OwnedByCity value is used as a hex id, so this redraws the city's main hex.
        _currentUnityMap.ReplaceGameObjectHex(_currentBattle.Map.GetHex(hex.OwnedByCity));
        _currentUnityMap.DiscoverMap();

        if (!string.IsNullOrEmpty(hex.CurrentUnit))
        {
            // Refreshes the shield of a unit standing on the upgraded hex, using the defensive
            // multiplier carried in the move.
            _currentUnityMap.UpdateUnitObjectShield(hex.Id, move.UnitInformation.DefensiveMultiplier);
        }

        UpdatePoints();
    }

    private void Capture(Move move)
    {
        // Fog is recomputed first, then the captured hex is redrawn with its borders and the
        // capturing unit's shield.
        _currentUnityMap.DiscoverMap();
        var capturedHex = _currentBattle.Map.GetHex(move.Hexid);

        _currentUnityMap.ReplaceGameObjectHex(capturedHex);

        _currentUnityMap.ActivateBordersForCity(capturedHex, true);
        _currentUnityMap.UpdateUnitObjectShield(capturedHex.Id, move.UnitInformation.DefensiveMultiplier);

        UpdatePoints();
    }

    private void BuyTechnology(Move move)
    {
        // When the technology panel is already open, turning it off and on again runs its
        // components' OnDisable and OnEnable, so they can redraw with the new technology.
        if (PanelTechnology.activeSelf)
        {
            PanelTechnology.SetActive(false);
            PanelTechnology.SetActive(true);
        }

        UpdatePoints();
    }

    private void BuildUnits(Move move)
    {
        // Creates the unit object from the move's own unit data rather than reading it from the
        // battle.
        _currentUnityMap.CreateGameObjectUnit(_currentBattle.Map.GetHex(move.Hexid), move.UnitInformation.IsEmbarked, move.UnitInformation.UnitTypeId, move.PlayerId, move.UnitInformation.Health.ToString(), move.UnitInformation.DefensiveMultiplier);

        UpdatePoints();
    }

    private void Heal(Move move)
    {
        // Writes the battle's current health into the first Text under the hex's unit object.
        GameObject hexObject = _currentUnityMap.CurrentGameObjectHexesMap[move.Hexid];
        HexInfo info = hexObject.GetComponent<HexInfo>();
        Text healthText = info.HexUnit.GetComponentInChildren<Text>();
        healthText.text = _currentBattle.GetUnit(info.CoreHex.CurrentUnit).Health.ToString();
    }

    #endregion

    #region Camera

    /// <summary>
    /// The scroll wheel is applied first and then the pinch. Both cameras are clamped afterwards.
    /// For example, a size of 3 with a scroll of 0.4 gives 3 - 1 = 2, which is then clamped up to
    /// 2.5.
    /// </summary>
    private void UpdateZoom()
    {
        MainCamera.orthographicSize = MainCamera.orthographicSize - Input.GetAxis("Mouse ScrollWheel") * sensitivity;
        UnitCamera.orthographicSize = UnitCamera.orthographicSize - Input.GetAxis("Mouse ScrollWheel") * sensitivity;

        UpdatePinchZoom();

        MainCamera.orthographicSize = Mathf.Max(MainCamera.orthographicSize, 2.5f);
        MainCamera.orthographicSize = Mathf.Min(MainCamera.orthographicSize, 9f);

        UnitCamera.orthographicSize = Mathf.Max(UnitCamera.orthographicSize, 2.5f);
        UnitCamera.orthographicSize = Mathf.Min(UnitCamera.orthographicSize, 9f);
    }

    private void UpdatePinchZoom()
    {
        // Acts only with exactly two touches. Spreading the fingers makes the old distance smaller
        // than the new one, so the difference is negative and the size shrinks, which zooms in.
        if (Input.touchCount == 2)
        {
            // Store both touches.
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            // Find the position in the previous frame of each touch.
            Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

            // Find the magnitude of the vector (the distance) between the touches in each frame.
            var prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
            var touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

            // Find the difference in the distances between each frame.
            var deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

            // ... change the orthographic size based on the change in distance between the touches.

            MainCamera.orthographicSize += deltaMagnitudeDiff * pinchZoomSensitivity;
            UnitCamera.orthographicSize += deltaMagnitudeDiff * pinchZoomSensitivity;
        }
    }

    #endregion

    #region Map

    /// <summary>
    /// Creates an empty "HexMap" GameObject at the origin and keeps it in _hexMap.
    /// </summary>
    private void GenereateMapBW()
    {
        // create container empty
        _hexMap = new GameObject("HexMap");
        _hexMap.transform.position = Vector3.zero;
    }

    #endregion

    #region ATTACK

    private void LogUnitInformation(UnitInformation unitInformation)
    {
        // Placeholders are out of order on purpose: the id is argument {0} but is printed last.
        // Null id or location prints as "null".
        GameManager.Current.Log(string.Format("Health: {1} Location: {2} UnitTypeId: {3} DefensiveMultiplier: {4} IsEmbarked: {5} ID: {0} ", unitInformation.Id ?? "null", unitInformation.Health.ToString(), unitInformation.Location ?? "null",
            unitInformation.UnitTypeId.ToString(), unitInformation.DefensiveMultiplier.ToString(), unitInformation.IsEmbarked.ToString()));
    }

    /// <summary>
    /// Damage is the new health minus the health currently shown in the unit's text. For example,
    /// shown 10 and new 7 gives -3, which plays a damage animation and returns true. A result of
    /// zero or more plays the plain attack animation. The return value tells only whether the shown
    /// health changed.
    /// </summary>
    private bool VisualizeAttack(UnitInformation unitInformation, bool attacker, bool damagedAttacker)
    {
        GameManager.Current.Log("VisualizeAttack - attacker: " + attacker + " damagedAttacker: " + damagedAttacker);
        LogUnitInformation(unitInformation);
        GameObject hexObject = _currentUnityMap.CurrentGameObjectHexesMap[unitInformation.Location];
        HexInfo info = hexObject.GetComponent<HexInfo>();
        UnitInfo unitComponent = info.HexUnit.GetComponentInChildren<UnitInfo>();

        var damage = unitInformation.Health - int.Parse(unitComponent.Health.text);

        unitComponent.Health.text = unitInformation.Health.ToString();

        if (unitInformation.Health <= 0)
        {
            // A unit killed on a hex the local player has not discovered is removed without any
            // death animation.
            if (!info.CoreHex.DiscoveredByPlayer(_localPlayerID))
            {
                unitComponent.DestroyObject();
            }
            else
            {
                if (attacker)
                {
                    unitComponent.PlayAnimation(UnitInfo.AnimationState.attack_die);
                }
                else
                {
                    unitComponent.PlayAnimation(UnitInfo.AnimationState.damage_die);
                }
            }
        }
        else if (damage < 0)
        {
            if (attacker)
            {
                unitComponent.PlayAnimation(UnitInfo.AnimationState.attack_damage);
            }
            else if (damagedAttacker)
            {
                unitComponent.PlayAnimation(UnitInfo.AnimationState.damage_attack);
            }
            else
            {
                unitComponent.PlayAnimation(UnitInfo.AnimationState.damage);
            }
        }
        else
        {
            unitComponent.PlayAnimation(UnitInfo.AnimationState.attack);
        }

        return damage != 0;
    }
    private void Attack(Move move)
    {
        // The attacker is drawn first because its result tells the defender whether the attacker
        // was hurt, which selects the damage_attack animation. Units in AffectedUnits are drawn
        // afterwards as plain defenders.
        var damagedAttacker = VisualizeAttack(move.UnitInformation, true, false);
        VisualizeAttack(move.DefendingUnitInformation, false, damagedAttacker);
        if (move.AffectedUnits != null)
        {
            foreach (var unitInformation in move.AffectedUnits)
            {
                VisualizeAttack(unitInformation, false, false);
            }
        }
    }

    private void TurnCompletedHandler(object sender, BattleEventArgs e)
    {
        _turnComplete = true;
    }

    /// <summary>
    /// Runs from Update once the move queue is empty, then clears the flag and refreshes the
    /// waiting panel.
    /// </summary>
    private void TurnComplete()
    {
        ActivePlayer = _currentBattle.GetPlayerContext(_currentBattle.CurrentPlayer).OwningPlayerName;
        UpdatePoints();
        _turnComplete = false;
        Refresh();
    }

    private void Move(Move move)
    {
        // Fog is recomputed before redrawing, and both hexes are found by the move's map
        // coordinates.
        _currentUnityMap.DiscoverMap();

        var moveFrom = _currentBattle.Map.GetHex(move.x, move.y);
        var moveTo = _currentBattle.Map.GetHex(move.tx, move.ty);

        GameObject fromObject = _currentUnityMap.CurrentGameObjectHexesMap[moveFrom.Id];
        GameObject toObject = _currentUnityMap.CurrentGameObjectHexesMap[moveTo.Id];

        HexInfo hexInfoFrom = fromObject.GetComponent<HexInfo>();
        HexInfo hexInfoTo = toObject.GetComponent<HexInfo>();

        //embark
        if ((moveFrom.HexTypeId != HexTypeId.Ocean && moveFrom.HexTypeId != HexTypeId.DeepOcean) && (moveTo.HexTypeId == HexTypeId.DeepOcean || moveTo.HexTypeId == HexTypeId.Ocean))
        {
            Destroy(hexInfoFrom.HexUnit);
            hexInfoFrom.HexUnit = null;
            _currentUnityMap.CreateGameObjectUnit(moveTo, move.UnitInformation.IsEmbarked, move.UnitInformation.UnitTypeId, move.PlayerId, move.UnitInformation.Health.ToString(), move.UnitInformation.DefensiveMultiplier);

            
        }
        //disembark
        else if ((moveFrom.HexTypeId == HexTypeId.Ocean || moveFrom.HexTypeId == HexTypeId.DeepOcean) && (moveTo.HexTypeId != HexTypeId.DeepOcean && moveTo.HexTypeId != HexTypeId.Ocean))
        {
            Destroy(hexInfoFrom.HexUnit);
            hexInfoFrom.HexUnit = null;
            _currentUnityMap.CreateGameObjectUnit(moveTo, move.UnitInformation.IsEmbarked, move.UnitInformation.UnitTypeId, move.PlayerId, move.UnitInformation.Health.ToString(), move.UnitInformation.DefensiveMultiplier);
           
        }
        //normal movement
        else
        {
            //move the object
            hexInfoFrom.HexUnit.transform.position = new Vector3(hexInfoTo.transform.position.x, hexInfoTo.transform.position.y, hexInfoFrom.HexUnit.transform.position.z);

            // Reparents the unit and hands it over in HexInfo, so later clicks on the target hex
            // find it there.
            hexInfoFrom.HexUnit.transform.parent = hexInfoTo.transform;
            hexInfoTo.HexUnit = hexInfoFrom.HexUnit;
            hexInfoFrom.HexUnit = null;

            //heal
            if (hexInfoTo.HexUnit != null &&  moveTo.CurrentUnit != null)
            {
                 hexInfoTo.HexUnit.GetComponentInChildren<UnitInfo>().UpdateUnitShield(move.UnitInformation.DefensiveMultiplier);
            }

            
        }
        
        CurrentlySelectedUnit = null;
    }

    #endregion

    #region Actions

    /// <summary>
    /// Gives the player a unit to move around
    /// </summary>
    /// <param name="type"></param>
    public void BuyUnit(UnitTypeId type)
    {
        // With no buy hex, nothing is built, but the panel is still closed and the default panel
        // shown.
        if (BuyUnitHex != null)
        {
            _currentBattle.BuildUnit(type, _localPlayerID, BuyUnitHex.Id, false, false);
        }

        PanelBuyUnit.SetActive(false);
        PanelDefault.SetActive(true);
        BuyUnitHex = null;
    }

    public void BuyTechnology(TechnologyTypeId technologyTypeId)
    {
        _currentBattle.BuyTechnology(technologyTypeId, _localPlayerID);
    }

    /// <summary>
    /// Sends the hex that HexClicked stored. The selection and highlights are cleared whether or
    /// not the capture succeeds.
    /// </summary>
    public void CaptureCity()
    {
        _currentBattle.Capture(_localPlayerID, CaptureCityHexId);
        PanelCaptureCity.SetActive(false);
        PanelDefault.SetActive(true);
        CaptureCityHexId = string.Empty;
        CurrentlySelectedUnit = null;
        DeleteHiglightedHexes();
    }

    /// <summary>
    /// Uses the currently selected hex. PanelDefault stays hidden if the upgrade panel is open.
    /// </summary>
    public void BuildImprovementOnHex(ImprovementTypeId improvementTypeId)
    {
        var currentHex = SelectedHex.GetComponent<HexInfo>();
        _currentBattle.BuildImprovement(improvementTypeId, currentHex.CoreHex.Id, LocalPlayerBattleContext.OwningPlayerId);
        PanelImprovement.SetActive(false);
        if (!PanelUpgradeCity.activeSelf)
        {
            PanelDefault.SetActive(true);
        }
    }

    public void EndTurn()
    {
        // Ignored while waiting or before a battle exists. Otherwise it ends the turn, clears the
        // selection and logs every player's state.
        if (!IsWaiting() && _currentBattle != null)
        {
            _currentBattle.TurnComplete();
            CurrentlySelectedUnit = null;
            DeleteHiglightedHexes();
            Refresh();
            LogBattleState();
        }
    }
    #endregion

    public void LogBattleState()
    {
        if (_currentBattle != null)
        {
            foreach (var playerBattleContext in _currentBattle.Players)
            {
                var techLog = new StringBuilder();
                foreach (var techId in playerBattleContext.Technologies)
                {
                    // Technology names are joined with a colon after each one, for example "A:B:".
                    techLog.Append(Enum.GetName(typeof(TechnologyTypeId), techId) + ":");
                }
                GameManager.Current.Log(string.Format("Endturn Player {0} of {1} treasure {2} units {3} income {4} points {5} techs: {6} ", playerBattleContext.OwningPlayerName,
                    Enum.GetName(typeof(KingdomTypeId), playerBattleContext.RulerOfKingdom), playerBattleContext.Treasure, playerBattleContext.Units.Count, playerBattleContext.TotalIncome(_currentBattle), playerBattleContext.VictoryPoints, techLog.ToString()));
            }
        }
    }

    /// <summary>
    /// The integer from the UI is cast directly to a UnitTypeId.
    /// </summary>
    public void SetDeployUnitType(Int32 type)
    {
        _currentDeploymentType = (UnitTypeId)type;
    }

    public void LoadMainmenu()
    {
        SceneManager.LoadScene("MainMenu");
    }

    public void AutoDeploy()
    {
        // Deploy one town for every player anywhere it fits
        foreach (var playerBattleContext in _currentBattle.Players)
        {
            // Each player gets one starting city, placed at random by MapBuilder.
            MapBuilder.RandomStartingCityForPlayer(playerBattleContext, _currentBattle);
        }

        Refresh();
    }

    /// <summary>
    /// The pending attack is cleared after every press, whether or not the attack was sent.
    /// </summary>
    public void AttackButton()
    {
        // A target left from an earlier turn is attacked only if it still can be; DoMove would move
        // onto a hex the enemy has left.
        if (_currentAttackUnit != null && _currentAttackHex != null && ValidAttack(_currentAttackUnit, _currentAttackHex))
        {
            _currentBattle.DoMove(_currentAttackUnit, _currentAttackHex);
        }
        _currentAttackUnit = null;
        _currentAttackHex = null;
        DeleteHiglightedHexes();
        CurrentlySelectedUnit = null;
        PanelAttack.SetActive(false);
    }

    #region Mouse

    private void LeftMouseDrag()
    {
        // From the Unity3D docs: "The z position is in world units from the camera."  In my case I'm using the y axis as height
        // with my camera facing back down the y axis.  You can ignore this when the camera is orthographic.
        Vector3 screen_world_point = MainCamera.ScreenToWorldPoint(current_position) - MainCamera.ScreenToWorldPoint(hit_position);//gets world space delta
        screen_world_point *= -1;

        MainCamera.transform.position = camera_position + screen_world_point; //start point + input delta
    }

    /// <summary>
    /// checks for input to update the camera position
    /// </summary>
    void UpdateCamera()
    {
        // Nothing happens while the pointer is over a UI element, so dragging on panels does not
        // pan the map.
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            //Capture the point where we first hit the the globe
            hit_position = Input.mousePosition;
            camera_position = MainCamera.transform.position;
        }
        if (Input.GetMouseButton(0))
        {
            //While the mouse is down we can track how the points compare and move the camera accordingly.
            current_position = Input.mousePosition;
            LeftMouseDrag();
        }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Finds where mouse was clicked corrosponding to a hexagon on the world an outputs the info into a array
    /// </summary>
    void MousePosition()
    {
        // Casts up to 100 units from the camera through the pointer. Only the frame on which the
        // left button is released counts as a click.
        if (Physics.Raycast(MainCamera.ScreenPointToRay(MousePos), out MouseHex, 100))
        {
            if (Input.GetMouseButtonUp(0))
            {
                // Clicks while moves replay or an opponent plays are ignored, so the selection an
                // open panel acts on stays.
                if (!EventSystem.current.IsPointerOverGameObject() && MouseHex.collider.gameObject.GetComponent<HexInfo>() != null && !IsWaiting())
                {
                    // Any accepted click drops a pending attack, so AttackButton only acts on the
                    // latest choice.
                    _currentAttackUnit = null;
                    _currentAttackHex = null;

                    // The previously selected hex becomes lastHexInfo, the hex a move or attack
                    // would start from.
                    var lastHex = SelectedHex;
                    HexInfo lastHexInfo = null;
                    if (lastHex != null)
                    {
                        lastHexInfo = lastHex.GetComponent<HexInfo>();
                    }
                    SelectedHex = MouseHex.collider.gameObject;

                    var selectedHexInfo = SelectedHex.GetComponent<HexInfo>();

                    HexClicked(selectedHexInfo, lastHexInfo);
                }
            }
        }



    }

    private void HexClicked(HexInfo hexInfo, HexInfo lastHexInfo)
    {
        // Initial state of our actions aoutned the hexes for harvesting etc...
        PanelCaptureCity.SetActive(false);
        PanelBuyUnit.SetActive(false);
        PanelAttack.SetActive(false);
        PanelImprovement.SetActive(false);
        PanelDefault.SetActive(true);
        // The capture and buy targets are reset on every click, so a stale target cannot be sent
        // after a different hex is chosen.
        CaptureCityHexId = string.Empty;
        BuyUnitHex = null;

        // Get the hex info that we are clicking on
        PlayerBattleContext localPlayer = _currentBattle.GetPlayerContext(this._localPlayerID);
        Hex hex = hexInfo.CoreHex;
        // Actions go to the battle only on our turn; at other times a click just selects.
        bool isCurrentPlayer = _localPlayerID == _currentBattle.CurrentPlayer;

        // Grab the unit in this hex if there is one
        Unit hexUnit = null;
        if (hex.CurrentUnit != null)
        {
            hexUnit = _currentBattle.GetUnit(hex.CurrentUnit);
        }

        // Check for cities
        String unestablishedCityInHex = String.Empty;
        City targetCity = null;
        // Map.Cities lists city hex ids. An id that is not yet among the established cities is
        // kept as an unestablished city, which counts as capturable.
        if (_currentBattle.Map.Cities.Contains(hex.Id))
        {
            if (_currentBattle.AllEstablishedCities.ContainsKey(hex.Id))
            {
                targetCity = _currentBattle.AllEstablishedCities[hex.Id];
            }
            else
            {
                unestablishedCityInHex = hex.Id;
            }
        }

        //harvest if we click on a friendly city
        City playerCity = City.GetPlayerCityByHex(LocalPlayerBattleContext, hex, _currentBattle);

        // If it's our turn and we have a unit currently selected
        if (isCurrentPlayer && CurrentlySelectedUnit != null)
        {
            // retrieve the last unit info
            Unit moveFromUnit = _currentBattle.GetUnit(lastHexInfo.CoreHex.CurrentUnit);
            // If we don't have a unit that we clicked on
            if (hexUnit == null || hexUnit.IsDestroyed || moveFromUnit.OwningPlayer != hexUnit.OwningPlayer)
            {
                // If the move is valid, move the unit and erase the highlighteds hexes on the map
                if (ValidMove(moveFromUnit, hex))
                {
                    // Only the battle state changes here. The GameObjects move later, when a Move
                    // for this unit reaches _currentMoves.
                    _currentBattle.DoMove(moveFromUnit, hex);
                    DeleteHiglightedHexes();
                    CurrentlySelectedUnit = null;
                }
                //otherwise check if we can attack
                else if (ValidAttack(moveFromUnit, hex))
                {
                    // set current unit and attack mode
                    _currentAttackUnit = moveFromUnit;
                    // The attack is not sent yet. The panel shows the battle's attack info, and
                    // AttackButton sends it.
                    _currentAttackHex = hex;
                    AttackInfoPanel attackPanel = PanelAttack.GetComponent<AttackInfoPanel>();
                    AttackInfo attackInfo = _currentBattle.GetAttackInfo(moveFromUnit, _currentBattle.GetUnit(hex.CurrentUnit));
                    attackPanel.UpdateAttackInfoPanel(attackInfo);
                    PanelAttack.SetActive(true);
                }
                // if nothinig, delete the higlighted hexes
                else
                {
                    DeleteHiglightedHexes();
                    CurrentlySelectedUnit = null;
                }
            }
            // If it's our unit
            else
            {
                // The click landed on a unit of the same owner as the selected one.
                // CurrentlySelectedUnit is kept, and since SelectedHex is now this hex, the next
                // click moves or attacks from this unit instead.
                if (hexUnit.OwningPlayer == _currentBattle.CurrentPlayer)
                {
                    hexInfo.HexUnit.GetComponentInChildren<UnitInfo>().PlayAnimation(UnitInfo.AnimationState.select);
                    HighlightHexes(hexUnit);
                }
                else
                {
                    DeleteHiglightedHexes();
                }

                var highlightObject = _currentUnityMap.CreateGameObjectAction(hex, ActionType.Selected);
                _currentlyHighligted.Add(highlightObject);
            }
        }
        //if it's just selecting for future use
        else
        {
            // Set even when it is not our turn, and set to null when the hex has no unit object.
            CurrentlySelectedUnit = hexInfo.HexUnit;

            // A unit killed on the hex stays there in the battle but counts as none.
            if (hexUnit != null && !hexUnit.IsDestroyed)
            {
                if (isCurrentPlayer && hexUnit.OwningPlayer == _localPlayerID)
                {
                    if (hexInfo.HexUnit != null)
                    {
                        hexInfo.HexUnit.GetComponentInChildren<UnitInfo>().PlayAnimation(UnitInfo.AnimationState.select);
                    }

                    // Highlights are drawn only while the unit can still move or attack.
                    if (!hexUnit.FinishedMove || !hexUnit.FinishedAttack)
                    {
                        HighlightHexes(hexUnit);
                    }

                    // Capture is offered only to a unit that has neither moved nor attacked,
                    // standing on a hex that is not one of our cities. CaptureCityHexId is stored
                    // even when the panel is not shown.
                    if (!hexUnit.HasMoved && !hexUnit.HasAttacked && !localPlayer.Cities.ContainsKey(hex.Id))
                    {
                        bool enemyCity = false;
                        if (!string.IsNullOrEmpty(unestablishedCityInHex))
                        {
                            enemyCity = true;
                        }
                        else if (targetCity != null && _currentBattle.GetPlayerContext(targetCity.OwnedByPlayer).TeamId != localPlayer.TeamId)
                        {
                            enemyCity = true;
                        }

                        if (enemyCity)
                        {

                            PanelCaptureCity.SetActive(true);
                            PanelDefault.SetActive(false);
                        }

                        CaptureCityHexId = hex.Id;
                    }
                }
                var highlightObject = _currentUnityMap.CreateGameObjectAction(hex, ActionType.Selected);
                _currentlyHighligted.Add(highlightObject);
            }
            else
            {
                //show buy units if clicked on our city
                if (targetCity != null && targetCity.OwnedByPlayer == localPlayer.OwningPlayerId)
                {
                    BuyUnitHex = hex;
                    PanelBuyUnit.SetActive(true);
                    buyUnitScrollView.totalItemCount = LocalPlayerAvailableUnits().Count;
                    buyUnitScrollView.refresh();
                    PanelDefault.SetActive(false);
                }
                //buy unit on unestablished town center
                else if (hex.BuiltImprovement == ImprovementTypeId.TownCenter && playerCity != null)
                {
                    // A town center that belongs to one of our cities also opens the buy panel,
                    // with the town purchase list.
                    BuyUnitHex = hex;
                    PanelBuyUnit.SetActive(true);
                    buyUnitScrollView.totalItemCount = LocalPlayerAvailableUnits().Count;
                    buyUnitScrollView.refresh();
                    PanelDefault.SetActive(false);
                }
                else
                {
                    // For any other empty hex, the improvement panel opens only when at least one
                    // improvement is available.
                    var improvements = LocalPlayerAvailableImprovements();

                    var count = improvements.Count;

                    //else we're opening improvement modal
                    if (count > 0)
                    {
                        PanelImprovement.SetActive(true);
                        hexOptionsScrollView.totalItemCount = count;
                        hexOptionsScrollView.refresh();
                        PanelDefault.SetActive(false);
                    }
                }
                DeleteHiglightedHexes();
            }
        }
    }

    /// <summary>
    /// A move is valid only for the current player's unit that has not finished moving, and only to
    /// a hex in the battle's list of valid moves.
    /// </summary>
    private bool ValidMove(Unit unit, Hex targetHex)
    {
        if (_currentBattle.CurrentPlayer != unit.OwningPlayer)
        {
            return false;
        }

        if (unit.FinishedMove)
        {
            return false;
        }

        // The battle's moves are copied into a list so Contains can be used on them.
        var display = new List<Hex>(_currentBattle.GetValidUnitMoves(unit));
        if (!unit.FinishedMove && display.Contains(targetHex))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same rules as ValidMove, but against the unit's attack state and the battle's list of valid
    /// attack hexes.
    /// </summary>
    private bool ValidAttack(Unit unit, Hex targetHex)
    {
        if (_currentBattle.CurrentPlayer != unit.OwningPlayer)
        {
            return false;
        }

        if (unit.FinishedAttack)
        {
            return false;
        }

        var display = new List<Hex>(_currentBattle.GetValidAttackLocations(unit));

        if (!unit.FinishedAttack && display.Contains(targetHex))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Old markers are always cleared first. Move markers are then drawn only if the unit can still
    /// move, and attack markers only if it can still attack.
    /// </summary>
    private void HighlightHexes(Unit unit)
    {
        DeleteHiglightedHexes();

        if (!unit.FinishedMove)
        {
            foreach (var hex in _currentBattle.GetValidUnitMoves(unit))
            {
                var highlightObject = _currentUnityMap.CreateGameObjectAction(hex, ActionType.Move);
                _currentlyHighligted.Add(highlightObject);
            }
        }

        if (!unit.FinishedAttack)
        {
            foreach (var hex in _currentBattle.GetValidAttackLocations(unit))
            {
                var highlightObject = _currentUnityMap.CreateGameObjectAction(hex, ActionType.Attack);
                _currentlyHighligted.Add(highlightObject);
            }
        }
    }

    /// <summary>
    /// Destroys every tracked marker and empties the list, so each marker is destroyed once.
    /// </summary>
    private void DeleteHiglightedHexes()
    {
        foreach (var GO in _currentlyHighligted)
        {
            Destroy(GO);
        }

        _currentlyHighligted.Clear();
    }

    void OnGUI()
    {
    }

    #endregion
}
