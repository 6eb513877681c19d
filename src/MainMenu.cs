/*
 * Drives the main menu: panel switching, login and registration, friends, and creating, listing
 * and joining multiplayer battles through the shared game client. Button methods send requests to
 * the client and return at once. The client's replies come back as macro and game events, which
 * the handlers only queue. Update then takes at most one event from each queue per frame and
 * applies it to the panels, texts and scroll views. Some replies chain further requests: a
 * successful friend add asks for the friend list again, and a created battle asks for the battle
 * list. Singleplayer and debug games bypass the client and load scene 1 with parameters stored on
 * GameManager.Current.
 */
using System;
using System.Collections.Generic;
using BillionWorlds.Core;
using BillionWorlds.Core.Client;
using BillionWorlds.Core.Models;
using Mosframe;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Main menu GUI elements and logic
/// </summary>
public class MainMenu : MonoBehaviour
{
    // UI Fields

    // Registration panel
    public InputField UserIDRegisterPlayer;
    public InputField PasswordRegisterPlayer;
    public InputField AliasRegisterPlayer;

    // Login panel
    public InputField UserIDLogin;
    public InputField PasswordLogin;

    // Create battle panel
    public InputField NewBattleGUID;

    // Join battle panel
    public InputField JoinBattleGUID;

    // Common texts
    public Text RegisterSuccess;
    public Text LoginStatus;
    public Text LoginFailed;
    public Text JoinSuccess;

    // Panels
    public GameObject PanelLogin;
    public GameObject PanelRegister;
    public GameObject PanelMultiplayerMain;

    public GameObject PanelMainMenu;
    public GameObject PanelFriends;

    public GameObject PanelMultiplayerOptions;
    public GameObject PanelMultiplayerCreateGame;
    public GameObject PanelMultiplayerBattleInfo;

    // Scroll View for battles
    public DynamicScrollView battleScrollView;

    // Create battle GUI params
    public Dropdown DropdownMapSize;
    public Dropdown DropdownMapType;
    public Dropdown DropdownCityType;
    public Dropdown DropdownMapClimate;
    public Dropdown DropdownMapResources;
    public Dropdown DropdownBattleType;
    public Dropdown DropdownTurnsType;

    // Scroll View for friends
    public DynamicScrollView FriendsScrollView;

    // Scroll View for players for a new battle
    public DynamicScrollView NewBattleFriendsScrollView;

    // Login ID of a friend to add
    public InputField FriendLoginID;

    // Profile
    public GameObject PanelProfile;
    public Text ProfileText;

    public Text MultiplayerSelectedKingdom;

    public Text BattleInfoText;
    public Text BattleInfoKingdomText;

    // Code region

    Queue<MacroEventArgs> _macroEventArgs = new Queue<MacroEventArgs>();
    /// <summary>
    /// Events from the client wait here until Update handles them, so their effects on UI objects
    /// are applied inside the Unity update loop rather than inside the client's event call.
    /// </summary>
    Queue<GameEventArgs> _gameEventArgs = new Queue<GameEventArgs>();

    /// <summary>
    /// Taken from GameManager.Current in Start; most methods below dereference it, so they must not
    /// run before Start.
    /// </summary>
    private GameClient _gameClient;

    // The password is kept for this run only; the preferences keep the login alone.
    private static string _password = string.Empty;

    List<Battle> _battleList = new List<Battle>();
    /// <summary>
    /// Players of the battle being set up; its Count is both the player count sent to CreateBattle
    /// and the item count of NewBattleFriendsScrollView.
    /// </summary>
    public List<PlayerInfo> CurrentNewGameFriendsList { get; set; } = new List<PlayerInfo>();
    /// <summary>
    /// Player team in case we are playing more than 2 players - could be combined or not combined
    /// </summary>
    public Dictionary<string, string> CurrentNewGameTeamList { get; set; } = new Dictionary<string, string>();

    BillionWorlds.Core.KingdomTypeId _currentlySelectedKingdom;
    /// <summary>
    /// Currently selected kingdom. When the value is set, does a corresponding GUI text update.
    /// Note that on an error it is possible that these two will get out of sync;
    /// But it is an accepted due to a convenience.
    /// </summary>
    public KingdomTypeId CurrentlySelectedKingdom
    {
        get
        {
            return _currentlySelectedKingdom;
        }
        set
        {
            // The kingdom text is set before the field, so if the lookup or the text assignment
            // throws, the field keeps its previous value.
            var kingdomType = BillionWorlds.Core.KingdomType.LookupType(value);
            MultiplayerSelectedKingdom.text = kingdomType.Name;
            _currentlySelectedKingdom = value;
        }
    }

    public Battle CurrentBattleInfo { get; set; }

    /// <summary>
    /// Maps the turns dropdown index to a turn length, e.g. index 0 gives 20, 3 gives 35 and 7
    /// gives 80; steps are 5 up to 40, then 50, 60 and 80.
    /// </summary>
    private int GetCurrentTurnLength()
    {
        if (DropdownTurnsType.value == 0)
            return 20;
        if (DropdownTurnsType.value == 1)
            return 25;
        if (DropdownTurnsType.value == 2)
            return 30;
        if (DropdownTurnsType.value == 3)
            return 35;
        if (DropdownTurnsType.value == 4)
            return 40;
        if (DropdownTurnsType.value == 5)
            return 50;
        if (DropdownTurnsType.value == 6)
            return 60;
        if (DropdownTurnsType.value == 7)
            return 80;
        // Any other index, such as 8 or -1, yields 0.
        return 0;
    }

    void Start()
    {
        // Create initial stuff
        _gameClient = GameManager.Current.GlobalGameClient;
        // Handlers are attached before the automatic logon below, so its reply reaches the queues.
        _gameClient.MacroEventHandlers += GlobalGameClient_MacroEventHandlers;
        _gameClient.EventHandlers += GlobalGameClient_EventHandlers;

        // Try login with old login/password
        string userId = PlayerPrefs.GetString("currentLogin", string.Empty);

        UserIDLogin.text = userId;
        // Because _password is static it survives a scene reload within the same run but starts
        // empty in a new run, so on the first start only the login field is filled.
        PasswordLogin.text = _password;

        // Both values must be non-empty; with a stored login but no password for this run, the
        // user has to press login.
        if (!string.IsNullOrEmpty(userId) && !string.IsNullOrEmpty(_password))
        {
            _gameClient.Logon(userId, _password);
        }

        // The battle type and turns dropdowns are not filled by this method.
        InitCreateGame();
    }

    // Initialize new game GUI
    private void InitCreateGame()
    {
        // Init new game GUI stuff
        var mapSize = Enum.GetNames(typeof(MapSize));

        // Each dropdown is rebuilt from its enum's names in declaration order. The default
        // selection and GetCurrentMapSettings both treat an option's index as the enum's integer
        // value. This holds only while the enum values run 0, 1, 2 and so on in declaration order.
        DropdownMapSize.options.Clear();
        foreach (var x in mapSize)
        {
            DropdownMapSize.options.Add(new Dropdown.OptionData(x));
        }
        DropdownMapSize.value = (int)MapSize.Medium;

        var mapType = Enum.GetNames(typeof(MapType));

        DropdownMapType.options.Clear();
        foreach (var x in mapType)
        {
            DropdownMapType.options.Add(new Dropdown.OptionData(x));
        }
        DropdownMapType.value = (int)MapType.IslandsAndPeninsulas;

        var mapClimate = Enum.GetNames(typeof(MapClimate));

        DropdownMapClimate.options.Clear();
        foreach (var x in mapClimate)
        {
            DropdownMapClimate.options.Add(new Dropdown.OptionData(x));
        }
        DropdownMapClimate.value = (int)MapClimate.Fertile;

        var cityType = Enum.GetNames(typeof(CityType));

        DropdownCityType.options.Clear();
        foreach (var x in cityType)
        {
            DropdownCityType.options.Add(new Dropdown.OptionData(x));
        }
        DropdownCityType.value = (int)CityType.Normal;

        var mapResources = Enum.GetNames(typeof(MapResources));

        DropdownMapResources.options.Clear();
        foreach (var x in mapResources)
        {
            DropdownMapResources.options.Add(new Dropdown.OptionData(x));
        }
        DropdownMapResources.value = (int)MapResources.Normal;
    }

    /// <summary>
    /// Client event handlers only enqueue; the handling waits for Update.
    /// </summary>
    private void GlobalGameClient_EventHandlers(object sender, GameEventArgs args)
    {
        _gameEventArgs.Enqueue(args);
    }
    private void GlobalGameClient_MacroEventHandlers(object sender, MacroEventArgs args)
    {
        _macroEventArgs.Enqueue(args);
    }

    /// <summary>
    /// Process in-game event on Unity side
    /// </summary>
    void ProcessGameEvent(GameEventArgs args)
    {
        switch (args.Type)
        {
            case GameEventType.BattleCreated:
                // The panel switch and list reload happen only while the create-battle panel is
                // open; otherwise only the log line is written.
                if (PanelMultiplayerCreateGame.activeSelf)
                {
                    PanelMultiplayerCreateGame.SetActive(false);
                    PanelMultiplayerMain.SetActive(true);

                    // The reply arrives as a GetPlayerBattles macro event, which resizes and
                    // refreshes battleScrollView.
                    _gameClient.GetBattleList(_gameClient.PlayerId);
                }

                GameManager.Current.Log($"Battle created UI callback with ID: {args.BattleCreatedData.BattleId}");
                break;
            case GameEventType.PlayerJoinedBattle:
                JoinSuccess.gameObject.SetActive(true);

                // An empty or null battle ID in the join data is shown as a failed join.
                if (!string.IsNullOrEmpty(args.JoinedBattleData.BattleId))
                    JoinSuccess.text = "Successfully joined game";
                else
                    JoinSuccess.text = "Failed to join game";
                break;
        }
    }

    /// <summary>
    /// Process the event recieved from game client on Unity side
    /// </summary>
    void ProcessEvent(MacroEventArgs args)
    {
        switch (args.Type)
        {
            case MacroEventType.PlayerLogin:
                // On success the login is saved into PlayerPrefs under "currentLogin", and the
                // password only into the static field for this run.
                if (args.Success == true)
                {
                    LoginStatus.color = Color.green;
                    LoginStatus.text = "Logged in";
                    PlayerPrefs.SetString("currentLogin", UserIDLogin.text);
                    _password = PasswordLogin.text;

                    PanelLogin.SetActive(false);
                    PanelRegister.SetActive(false);
                    // The profile panel is opened only when the main menu panel is hidden; with
                    // the main menu showing, only the profile text is updated.
                    if (PanelMainMenu.activeSelf == false)
                    {
                        PanelProfile.SetActive(true);
                    }

                    ProfileText.text = $"ID: {_gameClient.PlayerId} \n Name: {_gameClient.PlayerInformation.DisplayName} \n Stats: \n Played {_gameClient.PlayerInformation.Played} Won {_gameClient.PlayerInformation.Wins} Draw {0} Lost {_gameClient.PlayerInformation.Losses}";
                }
                else
                {
                    LoginStatus.color = Color.red;
                    LoginStatus.text = "Logged out";
                    LoginFailed.gameObject.SetActive(true);
                }
                break;
            case MacroEventType.PlayerRegister:
                if (args.Success == true)
                {
                    RegisterSuccess.text = "Successfully registered the player";

                    PlayerPrefs.SetString("currentLogin", UserIDRegisterPlayer.text);
                    _password = PasswordRegisterPlayer.text;

                    // The login handler remembers the login fields, so they take the registered login.
                    UserIDLogin.text = UserIDRegisterPlayer.text;
                    PasswordLogin.text = PasswordRegisterPlayer.text;
                    // The registration reply triggers a logon with the same values. Its
                    // PlayerLogin reply then runs the login branch above, which saves the login
                    // again from UserIDLogin.
                    _gameClient.Logon(UserIDRegisterPlayer.text, PasswordRegisterPlayer.text);
                }
                else
                {
                    RegisterSuccess.text = "Failed to register the player";
                }
                break;
            case MacroEventType.GetFriends:
                if (args.Success)
                {
                    // The item count comes from the client's Friends list as it stands when Update
                    // handles this event, not when the event arrived.
                    FriendsScrollView.totalItemCount = _gameClient.Friends.Count;
                    FriendsScrollView.refresh();
                }
                break;
            case MacroEventType.AddFriend:
                if (args.Success)
                {
                    // A successful add requests the full friend list again, which returns as a
                    // GetFriends event and refreshes FriendsScrollView.
                    _gameClient.GetFriends(_gameClient.PlayerId);
                }
                break;
            case MacroEventType.GetPlayerBattles:
                if (args.Success)
                {
                    // Same pattern as GetFriends, counted from AllPlayerBattles.
                    battleScrollView.totalItemCount = _gameClient.AllPlayerBattles.Count;
                    battleScrollView.refresh();
                }
                break;
        }
    }

    /// <summary>
    /// Process events each frame
    /// </summary>
    void Update()
    {
        // At most one event per queue is handled per frame, so a burst of five macro events takes
        // five frames to show.
        if (_macroEventArgs.Count > 0)
        {
            var args = _macroEventArgs.Dequeue();
            ProcessEvent(args);
        }

        if (_gameEventArgs.Count > 0)
        {
            var args = _gameEventArgs.Dequeue();
            ProcessGameEvent(args);
        }
    }

    // MAIN GUI BUTTONS
    public void RegisterPlayer()
    {
        // Uses GameManager's client directly rather than _gameClient; the result returns as a
        // PlayerRegister macro event.
        GameManager.Current.GlobalGameClient.RegisterPlayer(UserIDRegisterPlayer.text, PasswordRegisterPlayer.text, AliasRegisterPlayer.text);
    }

    public void LoginPlayer()
    {
        // The failure text from a previous attempt is hidden before the new attempt; the
        // PlayerLogin reply shows it again on failure.
        LoginFailed.gameObject.SetActive(false);

        // The login text and the field's keyboard type go both to the console and to the game log.
        var log = $"Login text = {UserIDLogin.text} Keyboardtype = {UserIDLogin.keyboardType.ToString()}";
        Console.WriteLine(log);
        GameManager.Current.Log(log);

        _gameClient.Logon(UserIDLogin.text, PasswordLogin.text);
    }

    public void MultiplayerMainMenu()
    {
        // An empty player ID is taken to mean no one is logged in, so the login panel opens
        // instead of the multiplayer menu.
        if (string.IsNullOrEmpty(_gameClient.PlayerId))
        {
            PanelLogin.SetActive(true);
            return;
        }

        _gameClient.GetBattleList(_gameClient.PlayerId);

        PanelMainMenu.SetActive(false);
        PanelMultiplayerMain.SetActive(true);
    }

    public void MultiplayerCreateGameMenu()
    {
        PanelMultiplayerOptions.SetActive(false);
        PanelMultiplayerCreateGame.SetActive(true);

        // Create list of players for new battle
        CurrentNewGameFriendsList = new List<PlayerInfo>();
        // proposer = first challenger for now!
        CurrentNewGameTeamList = new Dictionary<string, string>();
        // The creator is the only key in the team map, with an empty string as team, and the first
        // entry of the players list. A fresh setup therefore has a player count of 1.
        CurrentNewGameTeamList.Add(_gameClient.PlayerId, string.Empty);

        // Current player becomes a first player on the list
        CurrentNewGameFriendsList.Add(new PlayerInfo()
        {
            DisplayName = _gameClient.PlayerInformation.DisplayName,
            Id = _gameClient.PlayerId,
            Played = _gameClient.PlayerInformation.Played,
            Losses = _gameClient.PlayerInformation.Losses,
            Wins = _gameClient.PlayerInformation.Wins,
            Online = _gameClient.PlayerInformation.Online
        });

        NewBattleFriendsScrollView.totalItemCount = CurrentNewGameFriendsList.Count;
        NewBattleFriendsScrollView.refresh();

        // Set through the property so the selected-kingdom text resets along with the field.
        CurrentlySelectedKingdom = BillionWorlds.Core.KingdomTypeId.None;
    }

    public void MultiplayerCreateGame()
    {
        if (string.IsNullOrEmpty(_gameClient.PlayerId))
        {
            PanelLogin.SetActive(true);
            return;
        }

        // Turn length, battle type and map settings are read from the dropdowns at the moment of
        // the call, and the battle type is the raw dropdown index cast to BattleType. The reply
        // comes back as a BattleCreated game event.
        _gameClient.CreateBattle(_gameClient.PlayerId, GetCurrentTurnLength(), CurrentNewGameFriendsList.Count,
            (BillionWorlds.Core.BattleType)DropdownBattleType.value, _currentlySelectedKingdom,
            CurrentNewGameTeamList,
            GetCurrentMapSettings());
    }

    public void JoinMultiplayerGameByCode()
    {
        // Joining by code always asks for the Human kingdom, whatever kingdom is selected.
        _gameClient.JoinBattle(JoinBattleGUID.text, BillionWorlds.Core.KingdomTypeId.Human);
    }

    public void QuickSingleplayerGame()
    {
        // Fixed settings: 35 turns, a score game, three AI opponents and a tiny, normal, fertile
        // island map. They are stored on GameManager.Current before scene 1 is loaded.
        GameManager.Current.GameParameters = new NewGameContainer
        {
            Turns = 35,
            GameType = BillionWorlds.Core.BattleType.Score,
            OpponentsAI = 3,
            IsMultiplayer = false,
            MapSettings = new BillionWorlds.Core.MapSettings()
            {
                CityType = BillionWorlds.Core.CityType.Normal,
                MapClimate = BillionWorlds.Core.MapClimate.Fertile,
                MapSize = BillionWorlds.Core.MapSize.Tiny,
                MapResources = BillionWorlds.Core.MapResources.Normal,
                MapType = BillionWorlds.Core.MapType.IslandsAndPeninsulas
            }
        };

        SceneManager.LoadScene(1);
    }

    public void DebugGame()
    {
        // Only MapName is set in the map settings; the other map fields keep their defaults.
        GameManager.Current.GameParameters = new NewGameContainer()
        {
            Turns = 30,
            OpponentsAI = 3,
            GameType = BillionWorlds.Core.BattleType.Score,
            IsMultiplayer = false,
            // Create test map;
            MapSettings = new BillionWorlds.Core.MapSettings()
            {
                MapName = "tinytestmap.map",
            }
        };

        SceneManager.LoadScene(1);
    }

    public void FriendsMenu()
    {
        // The panel opens at once; the friend list fills in when the GetFriends reply is handled
        // in Update.
        _gameClient.GetFriends(_gameClient.PlayerId);

        PanelFriends.SetActive(true);
    }

    // Friends menu
    public void AddFriend()
    {
        // Sends the client's Cookie with the request and names the friend by the login ID typed
        // into FriendLoginID.
        _gameClient.AddFriend(_gameClient.PlayerId, _gameClient.Cookie, FriendLoginID.text);
    }

    private BillionWorlds.Core.MapSettings GetCurrentMapSettings()
    {
        // Casts each dropdown index to its enum, relying on the index-to-value match set up in
        // InitCreateGame; e.g. index 0 of DropdownMapSize becomes the MapSize whose value is 0.
        return new MapSettings()
        {
            CityType = (BillionWorlds.Core.CityType)DropdownCityType.value,
            MapClimate = (BillionWorlds.Core.MapClimate)DropdownMapClimate.value,
            MapResources = (BillionWorlds.Core.MapResources)DropdownMapResources.value,
            MapSize = (BillionWorlds.Core.MapSize)DropdownMapSize.value,
            MapType = (BillionWorlds.Core.MapType)DropdownMapType.value,
        };
    }

    public void RefreshBattleInfo()
    {
        // Does nothing when no battle is selected.
        if (CurrentBattleInfo != null)
        {
            var battle = CurrentBattleInfo;
            var players = string.Join(",", battle.ChallengedPlayers);

            // Fills only placeholders 1 to 6: battle type, map width and height, the battle's
            // OriginalCurrentPlayer as creator, and the comma-joined challenged players.
            BattleInfoText.text = string.Format(
                "Game type: {1} \n Map type: {2} Map width/hight: {3}/{4} \n Created by: {5} \n Challenged players: {6}",
                "random stuff", battle.BattleType, "test", battle.Map.Width, battle.Map.Height, battle.OriginalCurrentPlayer, players);

            var kingdom = BillionWorlds.Core.KingdomType.LookupType(_currentlySelectedKingdom);
            BattleInfoKingdomText.text = kingdom.Name;
        }
    }

    public void OpenBattleInfo()
    {
        // CurrentBattleInfo must be set, since its Players are read next. The kingdom goes
        // straight into the field, so MultiplayerSelectedKingdom keeps its old text and only
        // BattleInfoKingdomText shows the pick.
        PanelMultiplayerBattleInfo.SetActive(true);

        // Select random kingdom
        _currentlySelectedKingdom =  MapBuilder.GetRandomKingdom(CurrentBattleInfo.Players);

        RefreshBattleInfo();
    }

    public void JoinGame()
    {
        // Joins with the kingdom picked in OpenBattleInfo, unless the CurrentlySelectedKingdom
        // property has been set since then.
        _gameClient.JoinBattle(CurrentBattleInfo.Id, _currentlySelectedKingdom);
    }

    public void QuitGame()
    {
        // Application.Quit is ignored when running inside the Unity editor.
        Application.Quit();
    }
}
