/*
 * Runs the game as one persistent singleton. It logs in through the GameSparks wrapper, then picks
 * the local save, the remote save or a new game, and after that drives a tick once per second that
 * advances the active Map, adds its income and refreshes the hex view and UI. Player actions from
 * the UI come in as public methods: building, upgrading, trains, boosters, tech spending and map
 * changes. Each checks and subtracts cash or tech points, changes the Map, refreshes the selected
 * tile and usually saves. Time spent away is handed to WarpControl: after an app pause, a map
 * switch or a load, ticking stops until its Complete event brings play back. The static game
 * field, maps, map and gameData are the state the methods share; taskControl, warp, maps and
 * openWindows are created in Start, and gameData only in OnGameSparksLoaded.
 */
using DG.Tweening;
using GameSparks.Api.Requests;
using GameSparks.Core;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using meldenex.assets;
using meldenex.data;
using meldenex.data.location;
using meldenex.industry;
using meldenex.industry.buildings;
using meldenex.industry.transport;
using meldenex.map;
using meldenex.resources;
using meldenex.serialize;
using meldenex.tasks;
using meldenex.tasks.task;
using meldenex.ui;
using meldenex.ui.map;
using meldenex.utils;

namespace meldenex.control
{
    /// <summary>
    /// Unity drives this component through Start, Update and the application pause callback;
    /// everything else is called by UI and platform code through the static game field.
    /// </summary>
    public class GameControl : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance in Start; later instances destroy themselves, so other scripts
        /// and the delayed lambdas here reach this one controller through it.
        /// </summary>
        public static GameControl game;

        public HexMap hexMap;
        /// <summary>
        /// The Map being played, taken from maps by SetMap or set directly in ResetGame; most
        /// methods assume it is not null.
        /// </summary>
        public Map map;
        /// <summary>
        /// One Map per planet area. ResetGame briefly sets an entry to null before CreateMap
        /// refills it, which is why CreateMap checks for null as well as for a missing key.
        /// </summary>
        public Dictionary<MapAreaType, Map> maps;
        public Values values;
        public WarpControl warp;
        public GameSparksControl gameSparks;
        public UIGameControl uiGame;
        public GameData gameData;
        public TouchCamera touchCamera;

        /// <summary>
        /// A positive value is a fixed number of levels per purchase; zero or a negative value
        /// means a multiple of the current level, as decoded by GetBuyAmount.
        /// </summary>
        [HideInInspector]
        public int buyAmount = 1;

        /// <summary>
        /// Created in Start, so task calls made before Start has run find it null.
        /// </summary>
        [HideInInspector]
        public TaskControl taskControl;

        /// <summary>
        /// Guards NewGame against being run twice; a delayed call clears it ten seconds after a new
        /// game starts.
        /// </summary>
        private bool _startingNewGame = false;
        private Tile _currentTile;
        /// <summary>
        /// Reused by InScreen, so each visibility test writes into this one Vector2 instead of
        /// allocating a new one.
        /// </summary>
        private Vector2 _coordsToScreen = new Vector2();
        /// <summary>
        /// The part of a second carried over between frames; Update runs one game tick for each
        /// whole second it holds.
        /// </summary>
        private float _accumulatedDelta = 0f;
        /// <summary>
        /// Ticks, Escape handling and cargo animations only happen while this is true; ResumePlay
        /// sets it, and PausePlay and Clear clear it.
        /// </summary>
        private bool _running = false;
        /// <summary>
        /// Set only by OnDetected; once it is true, Update returns at once on every frame.
        /// </summary>
        private bool _hack = false;
        /// <summary>
        /// True only for the instance that became the singleton, and cleared after the first login,
        /// so the game is loaded from GameSparks once.
        /// </summary>
        private bool _loadMap = false;
        /// <summary>
        /// Throttles PlayFantastic to one sound per second.
        /// </summary>
        private bool _fantastic = false;
        /// <summary>
        /// Limits the city reward window to one opening every 20 seconds.
        /// </summary>
        private bool _cityReward = false;

        //TIMERS
        private int _autoSave = 0;
        /// <summary>
        /// Tick counters: _autoSave saves at 30, _autoSaveRemote sends to the server at 93, and
        /// _pingAnalytics logs a ping at 60. _zeppelin counts the ping periods left before the
        /// zeppelin shows again.
        /// </summary>
        private int _autoSaveRemote = 0;
        private int _pingAnalytics = 0;
        private int _zeppelin = 0;

        public Tile currentTile => _currentTile;

        /// <summary>
        /// Windows in the order they were opened, so the last entry is the one that Escape closes.
        /// </summary>
        List<UIWindow> openWindows;

        /// <summary>
        /// Runs as a coroutine so it can wait until the end of the first frame before setting up.
        /// The first instance becomes the singleton, survives scene loads, builds its helper
        /// objects, wires the camera, task and warp events and starts the login. Any later instance
        /// destroys its own GameObject.
        /// </summary>
        private System.Collections.IEnumerator Start()
        {
            yield return new WaitForEndOfFrame();

            if (game == null)
            {
                game = this;
                _loadMap = true;
                DontDestroyOnLoad(gameObject);

                taskControl = new TaskControl();
                taskControl.taskUpdated += OnTaskUpdated;

                // The route finding coroutine runs on this persistent object, so it keeps running
                // across scene loads.
                StartCoroutine(TrainRouteControl.TryToFindPath());

                touchCamera.tileSelected += OnSelectTile;
                touchCamera.mapMode = false;

                warp = new WarpControl();
                warp.warpEvent += OnWarp;

                _startingNewGame = false;

                SoundManager.SetMusicVolume(0.25f);

                Input.multiTouchEnabled = true;

                maps = new Dictionary<MapAreaType, Map>();

                buyAmount = 1;

                _coordsToScreen = new Vector2();

                openWindows = new List<UIWindow>();

                _hack = false;

                // When the speed hack detector fires, OnDetected sets _hack, which stops every
                // later tick in Update.
                CodeStage.AntiCheat.Detectors.SpeedHackDetector.StartDetection(OnDetected);

                uiGame.welcome.Open();

                Debug.Log("StartLoginProcess");
                // Loading goes on in GameSparksLoggedIn and OnGameSparksLoaded, which nothing in
                // this class calls itself.
                StartLoginProcess();
            }
            else if (game != this)
            {
                Destroy(gameObject);
            }
        }

        private void OnApplicationFocus(bool hasFocus)
        {

        }

        /// <summary>
        /// On pause, it stores the current time unless the stored time is already later than now.
        /// On resume, it takes the seconds since that time, capped at GameData.Max_Seconds, and
        /// replays them with TimeTravel when there are more than 30. For example, a pause at
        /// 10:00:00 and a resume at 10:05:00 give 300 seconds and TimeTravel(300); a 20-second
        /// pause does nothing.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            // gameData stays null until OnGameSparksLoaded runs, so a pause during login is
            // ignored.
            if (gameData == null)
                return;
            
            if (pause)
            {
                // The default DateTime means no pause time has been recorded yet.
                if (gameData.lastPauseTime == new System.DateTime())
                {
                    gameData.lastPauseTime = System.DateTime.Now;
                }
                else
                {
                    if(gameData.lastPauseTime < System.DateTime.Now)  
                        gameData.lastPauseTime = System.DateTime.Now;
                }
            }
            else
            {
                if (gameData.lastPauseTime != new System.DateTime())
                {
                    System.DateTime now = System.DateTime.Now;
                    // Cast to int after subtracting; a stored time later than now would give a
                    // negative count, which fails the 30-second test below.
                    int seconds = (int)now.Subtract(gameData.lastPauseTime).TotalSeconds;

                    if (seconds > GameData.Max_Seconds) seconds = GameData.Max_Seconds;

                    if (seconds > 30)
                    {
                        TimeTravel(seconds);
                    }
                }
            }
        }

        private void StartLoginProcess()
        {
            gameSparks.platform.Login();
        }

        /// <summary>
        /// Only the first call loads the game; _loadMap is cleared afterwards, so a second call
        /// loads nothing.
        /// </summary>
        public void GameSparksLoggedIn()
        {
            Debug.Log("Logged in");
            if (_loadMap) gameSparks.LoadGame();
            _loadMap = false;
        }

        /// <summary>
        /// Starts a fresh GameData and zeroes the save and ping timers, then decides what to load
        /// from two inputs: whether GameSparks holds map data and whether SaveLoadManager has a
        /// local save. Any exception is logged, and a new game starts only when neither save
        /// exists.
        /// </summary>
        public void OnGameSparksLoaded()
        {
            gameData = new GameData();
            _autoSave = 0;
            _autoSaveRemote = 0;
            _pingAnalytics = 0;
            try
            {
                // If the stored version differs from LoadManager.VER and a local save exists, the
                // local save is loaded first. The checks below still run afterwards and can load
                // again.
                if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey(Fields.Version))
                {
                    float ver = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetFloat(Fields.Version);
                    if (ver != LoadManager.VER && SaveLoadManager.hasSaved)
                    {
                        LoadMapData(false);
                    }
                }

                // With remote data, the remote save is loaded when there is no local save or no
                // stored local cash key. Otherwise the two play times are compared below.
                if (gameSparks.hasMapData)
                {
                    if (SaveLoadManager.hasSaved)
                    {
                        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey(Fields.Cash))
                        {
                            string cash = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString(Fields.Cash);
                            long start = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetLong(Fields.StartTimeStamp);

                            // A difference of 95 or less counts as the same game, and the newer
                            // one wins. Remote 1000 with local 950 differ by 50, so the remote
                            // save loads. Remote 940 with local 1000 load the local save. A
                            // difference of 200 opens the conflict dialog with both cash values
                            // and times.
                            if(Mathf.Abs(gameSparks.playTime - start) <= 95) //95 secs is ok, with previous error
                            {
                                LoadMapData(gameSparks.playTime >= start);
                            }
                            else
                            {
                                uiGame.welcome.ShowConflict(cash, Formater.FormatTime(start), gameSparks.coins, Formater.FormatTime(gameSparks.playTime));
                            }
                        }
                        else
                        {
                            LoadMapData(true);
                        }
                    }
                    else
                    {
                        LoadMapData(true);
                    }
                    
                }
                else
                {
                    // With no remote data, the local save is loaded if there is one; with neither
                    // save, a new game starts.
                    if (SaveLoadManager.hasSaved)
                    {
                        LoadMapData(false);
                    }
                    else
                    {
                        NewGame();
                    }
                }
            }
            catch (System.Exception e)
            {
                gameSparks.LogError(e.Message, e.StackTrace);
                Debug.LogError(e.Message);
                // A failed load starts no new game over a local or remote save.
                if (!SaveLoadManager.hasSaved && !gameSparks.hasMapData) NewGame();
            }
        }

        /// <summary>
        /// A remote load deserializes gameSparks.mapData, while Load(null) reads local storage.
        /// Either way the welcome screen closes five seconds later, and the daily reward and player
        /// record are checked.
        /// </summary>
        public void LoadMapData(bool remote)
        {
            if (remote)
            {
                
                Load(gameSparks.mapData);
                
            }
            else
            {
                Load(null);
            }

            ClearWelcome();

            gameSparks.CheckDailyReward(false);
            gameSparks.UpdatePlayer();
        }

        /// <summary>
        /// Resets everything and starts a Story game on Earth. The steps run in order: the current
        /// task is deactivated, both planets' maps are dropped, the view is cleared, a new Earth
        /// map is created and selected, play resumes, the game is saved and the first task is
        /// loaded.
        /// </summary>
        public void NewGame()
        {
            if (_startingNewGame) return; //avoid multiple calls
            _startingNewGame = true;

            //Reset game
            gameSparks.LogEvent("NewGame");

            if(taskControl.currentTask != null)
                taskControl.currentTask.Deactivate();

            // Replacing the dictionary discards every planet's map, not only the current one.
            maps = new Dictionary<MapAreaType, Map>();

            // Clear zeroes the id counters and stops ticking before the new map is built.
            Clear();

            gameData.mapArea = MapAreaType.Earth;
            CreateMap(MapAreaType.Earth);
            SetMap(gameData.mapArea);

            taskControl.SetMode(MapType.Story);

            RefreshMap();

            ResumePlay();

            // Calls SaveLoadManager.Save directly instead of Save, so the five-second throttle in
            // Save cannot skip this first write.
            SaveLoadManager.Save();
            LoadCurrentTask();

            ClearWelcome();

            // Any further NewGame call within these ten seconds returns at its first line.
            DOVirtual.DelayedCall(10f, () => {
                _startingNewGame = false;
            });
        }

        /// <summary>
        /// Builds a map only when the area has no entry or a null entry, so an existing map is
        /// kept. The seed is a random int from 0 up to 10,000,000. Earth and Mars each start with
        /// 2,000,000 cash; other area types get none here.
        /// </summary>
        public void CreateMap(MapAreaType type)
        {
            if(!maps.ContainsKey(type) || maps[type] == null)
            {
                Map newMap = new StoryMap((int)(Random.value * 10000000), type);
                newMap.InitMap();
                maps[newMap.mapArea] = newMap;

                switch (newMap.mapArea)
                {
                    case MapAreaType.Earth:
                        newMap.AddCash(2000000);
                        break;
                    case MapAreaType.Mars:
                        newMap.AddCash(2000000);
                        break;
                }
            }
        }

        /// <summary>
        /// Points map at the stored Map for the area, loads its values (passing the graphics flag
        /// on), shows the special cash counter only on Mars, and updates unlocked content for the
        /// map's tech level. maps must contain mapArea, or the indexer throws KeyNotFoundException.
        /// </summary>
        public void SetMap(MapAreaType mapArea, bool graphics = true)
        {
            map = maps[mapArea];
            values.SetValues(map.mapValues, graphics);

            switch (mapArea)
            {
                case MapAreaType.Earth:
                    uiGame.SpecialCashContainer.SetActive(false);
                    break;
                case MapAreaType.Mars:
                    uiGame.SpecialCashContainer.SetActive(true);
                    uiGame.SpecialCash.text = Formater.FormatNumber(map.specialCash);
                    break;
            }

            map.mapValues.UpdateUnlocked(map.techLevel);   
        }

        /// <summary>
        /// Switches planets. Selecting the same area does nothing. It clears the view and the
        /// selection, stamps the map being left, makes the new area current, loads it and recentres
        /// the camera.
        /// </summary>
        public void ChangeMap(MapAreaType mapArea)
        {
            if (gameData.mapArea == mapArea) return;

            gameData.mapArea = mapArea;
            _currentTile = null;
            hexMap.Clear();
            hexMap.SetSelected(null);
            SelectNone();

            // Stamping the map being left means that when it is entered again, LoadMap measures
            // the time away from this moment and replays it if it is over 30 seconds.
            if (map != null) map.lastTimeStamp = System.DateTime.Now;

            SetMap(mapArea);
            LoadMap();

            touchCamera.MoveCameraTo(Vector3.zero, false);
            touchCamera.ResetZoom();
        }

        /// <summary>
        /// Starts the current planet over. It turns this session's earned cash into tech points,
        /// rebuilds the area's map with a new seed while carrying over the reset count and last
        /// session cash, and gives Story games a key. The map is then refreshed, play resumes and
        /// the game is saved.
        /// </summary>
        public void ResetGame()
        {
            gameSparks.LogEvent("Reset Game");

            int reset = map.resets;
            // Tech points are session cash divided by TechGoldCost, rounded up. With cashSession
            // 2,500,000 and TechGoldCost 1,000,000, ceil(2.5) gives 3 points.
            double techGainedFromCash = System.Math.Ceiling(map.cashSession / map.mapValues.TechGoldCost);
            double lastSpecialLimit = map.cashSession;

            uiGame.techReward.Open(Formater.FormatNumber(techGainedFromCash));

            // While the other planet's map is kept, the id counters go on from where they were, so
            // the two maps never hand out the same id.
            int tileIds = Tile.IDCOUNT, trainIds = Train.IDCOUNT, buildingIds = Building.IDCOUNT, areaIds = Area.IDCOUNT;
            Clear();
            if (maps.Count > 1) { Tile.IDCOUNT = tileIds; Train.IDCOUNT = trainIds; Building.IDCOUNT = buildingIds; Area.IDCOUNT = areaIds; }

            // A null entry makes CreateMap build a fresh map, with a new seed and its starting
            // cash.
            maps[gameData.mapArea] = null;
            CreateMap(gameData.mapArea);
            map = maps[gameData.mapArea];
            // The old session cash becomes the new map's lastSpecialLimit, and the reset count
            // goes up by one from the value read before Clear.
            map.lastSpecialLimit = lastSpecialLimit;
            gameData.techPoints += techGainedFromCash;
            map.resets = reset + 1;

            // Only Story games change anything here: the task panel is hidden and one key is
            // added.
            switch (gameData.mapType)
            {
                case MapType.Story:
                    uiGame.TasksControl.SetActive(false);
                    map.AddKey();
                    break;
                case MapType.FreePlay:
                    break;
                case MapType.Unlimited:
                    break;
            }                     

            uiGame.techTree.SelectFirstTab();
            RefreshMap();
            ResumePlay();

            // Writes directly, without the five-second throttle in Save.
            SaveLoadManager.Save();
        }

        /// <summary>
        /// Gives tech points without rebuilding the map. The points come from current cash instead
        /// of session cash: 500,000 cash with a TechGoldCost of 1,000,000 gives ceil(0.5) = 1
        /// point. It also adds a key and a reset, then goes through the throttled Save.
        /// </summary>
        public void ResetKeepGame()
        {
            double techGainedFromCash = System.Math.Ceiling(map.cash / map.mapValues.TechGoldCost);
            uiGame.techReward.Open(Formater.FormatNumber(techGainedFromCash));
            gameData.techPoints += techGainedFromCash;
            map.AddKey();
            map.resets++;

            Save();
        }

        /// <summary>
        /// Launches a pad's stored rockets at most once per day. Rockets launched from Earth add
        /// SpecialCashPerRocket each to the Mars map's special cash, creating the Mars map first if
        /// needed. For example, 3 rockets at 50 each add 150.
        /// </summary>
        public void LaunchRockets(LaunchPad launchPad)
        {
            var span = System.DateTime.Now - launchPad.lastLaunch;
            // TimeSpan.Days counts whole days only, so 23 hours 59 minutes since the last launch
            // still returns here.
            if (span.Days < 1) return;            

            long rockets = launchPad.rockets;
            if (rockets > 0)
            {
                map.rocketsLaunched += rockets;
                launchPad.rockets = 0;
                launchPad.SetLaunchDate();

                switch (map.mapArea)
                {
                    case MapAreaType.Earth:
                        if (!maps.ContainsKey(MapAreaType.Mars))
                        {
                            CreateMap(MapAreaType.Mars);
                        }

                        var marsMap = maps[MapAreaType.Mars];
                        marsMap.specialCash += rockets * map.mapValues.SpecialCashPerRocket;
                        break;
                }

                Save();
            }
        }

        public void ShowDailyReward(int daysInARow)
        {
            uiGame.dailyReward.ShowDailyReward(daysInARow);
        }

        /// <summary>
        /// Clears the view, empties maps and fills the game from local storage (null) or from the
        /// given string. SetMap indexes maps, so if the loader left no map for gameData.mapArea,
        /// the exception is caught and logged here. LoadMap runs after the catch either way.
        /// </summary>
        public void Load(string importStr = null)
        {
            Clear();

            try
            {
                maps = new Dictionary<MapAreaType, Map>();

                if (importStr == null)
                {
                    SaveLoadManager.Load();
                }
                else
                {
                    SaveLoadManager.LoadFromString(importStr);
                }
                gameSparks.LogEvent("LoadGame");

                SetMap(gameData.mapArea);
            }
            catch (System.Exception e)
            {
                gameSparks.LogError(e.Message, e.StackTrace);
                Debug.LogError(e.Message);
                Debug.LogError(e.StackTrace);
            }
            LoadMap();
        }

        /// <summary>
        /// Rebuilds the view for map, shows the boost and buy amount UI, and adds the trains to the
        /// view. If more than 30 seconds have passed since the map's last stamp, capped at
        /// Max_Seconds, it replays them through TimeTravel; TimeTraveled later resumes play and
        /// loads the task. Otherwise play resumes and the task loads at once.
        /// </summary>
        public void LoadMap()
        {
            hexMap.clouds = 0;

            // HexTile.Loading is true only for this first refresh of a loaded map.
            HexTile.Loading = true;
            RefreshMap();

            HexTile.Loading = false;

            int seconds = map.LastSaveSeconds();
            if (seconds > GameData.Max_Seconds) seconds = GameData.Max_Seconds;

            if (gameData.tvBoost)
            {
                uiGame.ShowBoost(true);
            }

            uiGame.buyAmount.OnChange();

            gameSparks.LogEvent("LoadGame", new Dictionary<string, object>() { { "seconds", seconds } });

            UpdateNewTech();

            // Every saved train gets a view object; the list is walked from its end.
            for (int i = map.trains.Count - 1; i >= 0; --i)
            {
                AddMapTrain(map.trains[i]);
            }

            if (seconds > 30)
            {
                TimeTravel(seconds);
            }
            else
            {
                ResumePlay();
                LoadCurrentTask();
            }

            SoundManager.PlayMusic("music1");
        }

        /// <summary>
        /// Writes storage only if more than five seconds have passed since the map's last stamp.
        /// </summary>
        public void Save()
        {
            // The stamp is read before LastSaveSeconds is called. In the skip branch it is written
            // back when it lies after DateTime.MinValue and is not in the future.
            System.DateTime lastSave = map.lastTimeStamp;
            double seconds = map.LastSaveSeconds();
            // Saves five seconds or less after the last write are dropped, so many building
            // actions in a row write storage at most about once every five seconds.
            if (seconds > 5)
            {
                SaveLoadManager.Save();
            }
            else if (lastSave > System.DateTime.MinValue && lastSave <= System.DateTime.Now) map.lastTimeStamp = lastSave;
        }

        /// <summary>
        /// If no serialized save string exists yet, it calls Save first. It then sends the string,
        /// the formatted cash, the play seconds and LoadManager.VER to GameSparks.
        /// </summary>
        public void SaveRemote()
        {
            if (SaveLoadManager.SaveString == null || SaveLoadManager.SaveString == string.Empty) Save();

            gameSparks.SaveGame(SaveLoadManager.SaveString, Formater.FormatNumber(map.cash, true), gameData.PlaySeconds(), LoadManager.VER.ToString());
        }

        /// <summary>
        /// Shows the message passed in on the options panel's last save label.
        /// </summary>
        public void OnSaveRemote(string message)
        {
            uiGame.options.LastSaveLabel.text = message;
        }

        public void LoadResource()
        {
        }

        public void LoadUserID()
        {
        }

        /// <summary>
        /// Adds the window to the open list; a window already in the list is not added again, so it
        /// cannot appear twice.
        /// </summary>
        public void OpenWindow(UIWindow window)
        {
                      
            if (!openWindows.Contains(window))
            {
                openWindows.Add(window);
            }
        }

        /// <summary>
        /// Removing a window that is not in the list does nothing.
        /// </summary>
        public void CloseWindow(UIWindow window)
        {
            if (openWindows.Contains(window))
            {
                openWindows.Remove(window);
            }            
        }

        /// <summary>
        /// Handles Escape. It asks the most recently opened window to close itself; with no window
        /// open, it minimizes the app through the platform wrapper.
        /// </summary>
        public void CloseLastOpenWindow()
        {
            if (openWindows.Count > 0)
            {
                openWindows[openWindows.Count - 1].CloseWindow();
            }
            else
            {
                gameSparks.platform.Minimize();
            }
        }

        /// <summary>
        /// The order matters: the view is rebuilt from map, tiles are updated from the map data,
        /// and then one view and UI tick run so the screen shows the current values.
        /// </summary>
        public void RefreshMap()
        {
            hexMap.UpdateMap(map);
            map.UpdateTiles();
            hexMap.TickUpdate();
            uiGame.TickUpdate();
            uiGame.UpdateSpecialStore();
        }

        /// <summary>
        /// Tasks run only on Earth; on other areas the task panel is hidden. A tutorial task opens
        /// the tasks window but leaves the panel hidden.
        /// </summary>
        public void LoadCurrentTask()
        {
            if (gameData.mapArea == MapAreaType.Earth)
            {
                taskControl.LoadCurrentTask();

                if (taskControl.currentTask != null)
                {
                    uiGame.tasks.OpenWindow();
                    uiGame.TasksControl.SetActive(taskControl.currentTask.type != TaskType.Tutorial);
                }
                else
                {
                    uiGame.TasksControl.SetActive(false);
                }
            }
            else {
                uiGame.TasksControl.SetActive(false);
            }
        }

        /// <summary>
        /// Moves to the next task and opens the tasks window if there is one.
        /// </summary>
        public void NextTask()
        {
            taskControl.NextTask();

            if (taskControl.currentTask != null)
            {
                uiGame.tasks.OpenWindow();
            }
        }

        /// <summary>
        /// Hides the zeppelin and shows the crate overlay, then sets how many 60-tick ping periods
        /// Update waits before showing the zeppelin again.
        /// </summary>
        public void DropCrate()
        {
            _zeppelin = Random.Range(2, 3);
            hexMap.zeppelin.Hide();
            uiGame.taskOverlays.ZeppelinCrate.Show();
        }

        /// <summary>
        /// Pays 8% of the session cash: with a cashSession of 50,000, the reward is 4,000.
        /// </summary>
        public void ZeppelinReward()
        {
            double reward = map.cashSession * 0.08f;
            map.AddCash(reward);
            string rewardStr = Formater.FormatNumber(reward, true);
            uiGame.zeppelinReward.Open(rewardStr);
        }

        /// <summary>
        /// Spends tech points on a special item. Zero or negative buy amounts count as one, and
        /// each case charges only when the points cover the cost; otherwise nothing changes. Boost
        /// prices depend on the levels already bought, Gold and Colonists are priced per unit, and
        /// Key is priced by the keys bought this session, ignoring the amount.
        /// </summary>
        public void TechSpecialBoost(TechSpecialType type)
        {
            double cost = 0;
            int amount = Mathf.Max(1, buyAmount);
            switch (type)
            {
                case TechSpecialType.Boost:
                    cost = values.GetTechGoldExchange(amount, (int)map.boostLevels);

                    if (gameData.techPoints >= cost)
                    {
                        gameData.techPoints -= cost;
                        map.boostLevels += amount;
                        map.UpdateBoost();
                    }

                    break;
                case TechSpecialType.Gold:
                    // With TechGoldCost 10 and a buy amount of 5, this costs 50 points and adds 5
                    // times TechGoldValue in cash.
                    cost = values.TechGoldCost * amount;

                    if (gameData.techPoints >= cost)
                    {
                        gameData.techPoints -= cost;
                        map.AddCash(map.mapValues.TechGoldValue * amount);
                    }

                    break;
                case TechSpecialType.Key:
                    cost = values.GetKeyBaseCost((int)map.keysSession);

                    if (gameData.techPoints >= cost)
                    {
                        gameData.techPoints -= cost;
                        map.AddKey();
                    }
                    break;
                case TechSpecialType.Colonists:
                    cost = values.TechColonistsCost * amount;

                    if (gameData.techPoints >= cost)
                    {
                        gameData.techPoints -= cost;
                        map.specialCash += values.TechColonistsAmount * amount;
                    }
                    break;
            }
        }

        /// <summary>
        /// Plays the sound once and ignores further calls for one second.
        /// </summary>
        public void PlayFantastic()
        {
            if(!_fantastic)
            {
                SoundManager.PlaySound("fantastic");
                _fantastic = true;
                DOVirtual.DelayedCall(1f, () => {
                    _fantastic = false;
                });
            }
        }

        /// <summary>
        /// Handles a finished task, then saves through the throttled Save. Map tasks pay their
        /// reward and move on, Metropolis tasks pay the city reward, and every other type just
        /// moves to the next task.
        /// </summary>
        private void OnTaskUpdated(TaskBase task)
        {
            switch (task.type)
            {
                case TaskType.Map:
                    if (task.hasReward)
                    {
                        // Only the first reward entry is paid; other reward types than Gold and
                        // TimeCrystal pay nothing.
                        TaskEntry taskEntry = task.rewards[0];
                        switch (taskEntry.rewardType)
                        {
                            case TaskRewardType.Gold:
                                map.AddCash(taskEntry.amount);
                                break;
                            case TaskRewardType.TimeCrystal:
                                gameData.crystals += (int)taskEntry.amount;
                                break;
                        }
                    }

                    NextTask();
                    break;
                case TaskType.Metropolis:
                    // Metropolis tasks do not call NextTask; the city loads its own next task.
                    // Cash is added every time, but the reward window opens at most once per 20
                    // seconds.
                    MetropolisTask metropolisTask = task as MetropolisTask;
                    double finalGoldReward = metropolisTask.cashReward;

                    map.AddCash(metropolisTask.cashReward);
                    metropolisTask.metropolis.AddXP(metropolisTask.xpReward);
                    metropolisTask.metropolis.IncreaseFriendliness();
                    metropolisTask.metropolis.LoadTask(true);

                    if (!_cityReward)
                    {
                        uiGame.cityReward.Open(finalGoldReward, metropolisTask);
                        _cityReward = true;  
                        
                        DOVirtual.DelayedCall(20f, () => {
                            _cityReward = false;
                        });
                    }
                    break;
                default:
                    NextTask();
                    break;
            }

            Save();
        }

        /// <summary>
        /// Pays 1% of the session cash per passenger (200,000 gives 2,000), and completes the
        /// current task if it is a PassengerTransfer map task.
        /// </summary>
        public void PassengerDelivered(Metropolis metropolis)
        {
            map.AddCash(map.cashSession * 0.01f);

            if (taskControl.currentTask is MapTask)
            {
                if((taskControl.currentTask as MapTask).taskMapType == MapTaskType.PassengerTransfer)
                {
                    (taskControl.currentTask as MapTask).Complete();
                }
            }
        }

        /// <summary>
        /// Shows the time travel panel, stops ticking and hands the seconds to warp. When warp
        /// raises Complete, OnWarp calls TimeTraveled.
        /// </summary>
        public void TimeTravel(int seconds)
        {
            uiGame.timeTravel.gameObject.SetActive(true);
            PausePlay();
            warp.Jump(seconds);
        }

        /// <summary>
        /// Shortens the launch countdown of every launch building by the given seconds.
        /// </summary>
        public void ReduceTimeBuildings(int seconds)
        {
            for (int i = map.launchBuildings.Count - 1; i >= 0; --i)
            {
                map.launchBuildings[i].ReduceLaunchTime(seconds);
            }
        }

        /// <summary>
        /// Ends a warp. It adds the cash earned during the warp, refreshes and resumes play, and
        /// takes the jumped seconds off the TV boost. For jumps over 60 seconds it shows a summary;
        /// then it loads the task and saves.
        /// </summary>
        public void TimeTraveled()
        {
            map.AddCash(warp.earnedCash, true);

            RefreshMap();
            ResumePlay();

            if (gameData.tvBoost)
            {
                gameData.DecreaseTVBoost(warp.seconds);
                if (!gameData.tvBoost)
                {
                    uiGame.ShowBoost(false);
                }
            }

            if (warp.seconds > 60) //Minutos
            {
                uiGame.PlayResumed(warp.seconds, warp.earnedCash);
            }

            LoadCurrentTask();
            Save();
        }

        /// <summary>
        /// Spends tech points on a city's tech boost. The cost and the level gain both use
        /// GetBuyAmount on the current boost level, and nothing changes when the points fall short.
        /// </summary>
        public void BoostMetropolis(Metropolis metropolis)
        {
            double techPoints = gameData.techPoints;
            double cost = values.GetTechCost(GetBuyAmount(metropolis.techBoost), metropolis.techBoost);

            if (techPoints >= cost)
            {
                gameData.techPoints -= cost;
                metropolis.IncreaseTechBoost(GetBuyAmount(metropolis.techBoost));
            }
        }

        /// <summary>
        /// A positive buyAmount is returned as it is. Otherwise the result is the level times its
        /// negation: with buyAmount -2 and level 10 this gives 20, and with buyAmount 0 it gives 0.
        /// </summary>
        public int GetBuyAmount(int level)
        {
            if (buyAmount > 0) return buyAmount;

            return level * (buyAmount * -1);
        }

        /// <summary>
        /// Runs the game once per real second. A frame adds its delta, and each whole second runs
        /// one tick: map update, income, view and UI tick, boost countdown and the timers. Frames
        /// that add up to no whole second only update the train stops.
        /// </summary>
        void Update()
        {
            // An exception in a tick is logged and swallowed, so the loop tries again on the next
            // frame.
            try { 
                // While paused or after speed hack detection, Escape is ignored too.
                if (!_running || _hack) return;

                if (Input.GetKeyUp(KeyCode.Escape))
                {
                    CloseLastOpenWindow();
                }

                _accumulatedDelta += Time.deltaTime;

                // Deltas of 0.4 and 0.7 add up to 1.1, giving one tick with 0.1 left over; a
                // 3.2-second hitch runs three ticks in one frame.
                if (_accumulatedDelta >= 1)
                {
                    while (_accumulatedDelta >= 1)
                    {
                        _accumulatedDelta--;

                        map.TickUpdate();
                        // moneyPS is added once per tick, so it is earned per second of real time.
                        map.AddCash(map.moneyPS);

                        hexMap.TickUpdate();
                        uiGame.TickUpdate();

                        //Timers
                        if (++_autoSave >= 30)
                        {
                            uiGame.UpdateSpecialStore();
                            // Negative cash is set to zero before each autosave.
                            map.cash = map.cash < 0 ? 0 : map.cash;
                            Save();
                            _autoSave = 0;
                        }

                        if (++_autoSaveRemote >= 93)
                        {
                            SaveRemote();
                            _autoSaveRemote = 0;
                        }     

                        // Each tick uses up one second of the TV boost, and the boost icon hides
                        // when it runs out.
                        if (gameData.tvBoost)
                        {
                            gameData.DecreaseTVBoost(1);
                            if (!gameData.tvBoost)
                            {
                                uiGame.ShowBoost(false);
                            }
                        }

                        // Every 60 ticks, the zeppelin appears if its counter has reached zero;
                        // otherwise the counter drops by one. A ping with the map, cash and play
                        // time is then logged.
                        if (++_pingAnalytics == 60)
                        {
                            if (_zeppelin <= 0)
                            {
                                hexMap.ShowZeppelin();
                            }
                            else
                            {
                                _zeppelin--;
                            }

                            _pingAnalytics = 0;
                            gameSparks.LogEvent("Ping", new Dictionary<string, object>()
                        {
                            { "Map", map.mapArea.ToString() },
                            { "Cash", map.cash.ToString() },
                            { "Play Time", gameData.PlaySeconds() }
                        }); //This increases api call numbers fast
                        }
                    }
                }
                else
                {
                    // Runs only on frames where less than one second has built up.
                    map.UpdateTrainStops();
                }
            }
            catch (System.Exception e)
            {
                game.gameSparks.LogError(e.Message, e.StackTrace);
                Debug.LogError(e.Message);
                Debug.LogError(e.StackTrace);
            }
        }

        /// <summary>
        /// Starts ticking and turns on the camera's map mode; PausePlay undoes both.
        /// </summary>
        public void ResumePlay()
        {
            _running = true;
            touchCamera.mapMode = true;
        }

        /// <summary>
        /// Paid boosters go to GameSparks as a purchase, while ChangeTile only opens its help
        /// window; other types do nothing here. The effects are applied in ActivateBooster, which
        /// this class calls directly only from ReplenishDeposits.
        /// </summary>
        public void BuyBooster(BoosterType booster)
        {               
            switch (booster)
            {
                case BoosterType.TimeCrystals2:
                case BoosterType.TimeCrystals24:
                case BoosterType.DoubleProduction4:
                case BoosterType.DoubleProduction24:
                case BoosterType.ResetKeep:
                case BoosterType.InstaReplenish:
                case BoosterType.Coins1:
                case BoosterType.Coins2:
                case BoosterType.Coins3:
                case BoosterType.InstaUpgrade:
                case BoosterType.ProductionBoost:
                    gameSparks.BuyItem(booster);
                    break;
                case BoosterType.ChangeTile:
                    SelectNone();
                    uiGame.changeResourceHelp.Open();
                    break;
            }
        }

        /// <summary>
        /// Closes the store, logs the booster and applies its effect, then saves through the
        /// throttled Save.
        /// </summary>
        public void ActivateBooster(BoosterType booster)
        {
            game.uiGame.store.gameObject.SetActive(false);

            gameSparks.LogEvent("Booster", new Dictionary<string, object>{
                {"Name", booster.ToString() }
            });

            switch (booster)
            {
                case BoosterType.TimeCrystals2:
                    gameData.crystals += 2;
                    uiGame.succesfulPurchase.Open(booster, "+2 Time Crystals!");
                    break;                    
                case BoosterType.TimeCrystals24:
                    gameData.crystals += 24;
                    uiGame.succesfulPurchase.Open(booster, "+24 Time Crystals!");
                    break;                   
                case BoosterType.DoubleProduction4:
                    // 4 × 3600 + 40 is 14,440 seconds of double production; the 24-hour pack below
                    // adds 24 × 3600 + 240 = 86,640.
                    gameData.AddTVBoost(4*3600+40);
                    uiGame.ShowBoost(true);
                    uiGame.succesfulPurchase.Open(booster, "Double production for 4 Hours!");
                    break;
                case BoosterType.DoubleProduction24:
                    gameData.AddTVBoost(24*3600+240);
                    uiGame.ShowBoost(true);
                    uiGame.succesfulPurchase.Open(booster, "Double production for 24 Hours!");
                    break;
                case BoosterType.ChangeTile:
                    // Uses the tile and type chosen in the change resource panel, then refreshes
                    // the selected tile; _currentTile must not be null here.
                    map.mapValues.SetBaseResource(uiGame.changeResource.tile, uiGame.changeResource.selectedType);
                    _currentTile.OnTileUpdate();
                    UpdateTile();
                    Save();

                    uiGame.ShowAlert("Changed tile to " + TypeUtil.GetTypeString(uiGame.changeResource.selectedType.ToString()) + "!");
                break;              
                case BoosterType.ResetKeep:
                    ResetKeepGame();
                    uiGame.succesfulPurchase.Open(booster, "Map resetted, enjoy your Tech Points!");
                    break;
                case BoosterType.TimeCrystals100:
                    gameData.crystals += 100;
                    break;
                case BoosterType.InstaReplenish:
                    // Refills the selected tile's deposit, and if the tile has an extractor,
                    // clears its depleted flag and warning; with no tile selected it does nothing.
                    if(currentTile != null)
                    {
                        currentTile.ReplenishDepletedResource();
                        if(currentTile.hasBuilding && currentTile.building.type == BuildingType.Extractor)
                        {
                            (currentTile.building as ExtractorBuilding).depleted = false;
                            (currentTile.building as ExtractorBuilding).SetWarning(WarningType.None);
                        }

                        OnSelectTile(currentTile);
                        uiGame.ShowAlert("Deposits replenished!");
                    }
                    break;
                case BoosterType.InstaUpgrade:
                    // Finishes the upgrade only when the selected building is a Metropolis, but
                    // the alert shows for any building.
                    if (currentTile != null && currentTile.hasBuilding)
                    {
                        if(currentTile.building.type == BuildingType.Metropolis)
                        {
                            (currentTile.building as Metropolis).EndUpgrade();
                        }                        
                        uiGame.ShowAlert("City Upgrated!");
                    }
                    break;
                case BoosterType.Coins1:
                    // Coin packs scale with session cash: Coins1 is ×1,000, Coins2 ×2,000,000,
                    // Coins3 ×3,000,000,000, SpecialPack1 ×1,000,000 plus 4 crystals, and
                    // CoinsAssist ×0.123. A cashSession of 1,000 gives Coins2 2,000,000,000.
                    double coins = map.cashSession * 1000;
                    map.AddCash(coins);

                    uiGame.succesfulPurchase.Open(booster, Formater.FormatNumber(coins, true) + " Coins!");
                    break;
                case BoosterType.Coins2:
                    coins = map.cashSession * 2000 * 1000;
                    map.AddCash(coins);

                    uiGame.succesfulPurchase.Open(booster, Formater.FormatNumber(coins, true) + " Coins!");
                    break;
                case BoosterType.Coins3:
                    coins = map.cashSession * 3000 * 1000 * 1000;
                    map.AddCash(coins);

                    uiGame.succesfulPurchase.Open(booster, Formater.FormatNumber(coins, true) + " Coins!");
                    break;
                case BoosterType.SpecialPack1:
                    coins = map.cashSession * 1000 * 1000;
                    map.AddCash(coins);
                    gameData.crystals += 4;

                    uiGame.succesfulPurchase.Open(booster, Formater.FormatNumber(coins, true));                    
                    break;
                case BoosterType.TimeCrystal:
                    gameData.crystals += 1;
                    break;
                case BoosterType.CoinsAssist:
                    coins = map.cashSession * 0.123f;
                    map.AddCash(coins);
                    break;
            }
            Save();
        }

        /// <summary>
        /// Starts the purchase for changing a tile's resource; its effect comes through
        /// ActivateBooster.
        /// </summary>
        public void ChangeTileType()
        {
            gameSparks.BuyItem(BoosterType.ChangeTile);
        }

        /// <summary>
        /// Builds a building of the given type on the selected tile. Each case works out the cost,
        /// returns with nothing changed if cash is short, subtracts the cost, creates the building
        /// and logs it. AddBuilding and a save follow. _currentTile must be set before this is
        /// called.
        /// </summary>
        public void Create(BuildingType buildingType, ResourceType type = ResourceType.NULL)
        {
            Building building = null;
            double cost;

            switch (buildingType)
            {
                case BuildingType.Extractor:
                    // Extractors get more expensive per resource. With two extractors already
                    // mining this tile's resource, the cost function gets a count of 3.
                    int extractors = 0;
                    for (int i = game.map.extractorsBuildings.Count - 1; i >= 0; --i)
                    {
                        if (game.map.extractorsBuildings[i].resource.type == _currentTile.resource.type)
                        {
                            extractors++;
                        }                        
                    }
                    cost = values.GetExtractorBaseCost(map.mapValues.techValues.resources[currentTile.resource.type].baseCost, extractors + 1);
                    if (cost > map.cash) return;

                    map.cash -= cost; //Base cost

                    building = new ExtractorBuilding(_currentTile, map.mapValues.techValues.resources[_currentTile.resource.type]);
                    // The type is taken from the tile, so AddBuilding gets the mined resource
                    // whatever was passed in.
                    type = _currentTile.resource.type;
                    gameSparks.LogEvent("Create", new Dictionary<string, object> {
                        {"Building Type", buildingType },
                        {"ResourceType", type },
                        {"Coords", _currentTile.coords.row+","+_currentTile.coords.col }
                    });
                    break;
                case BuildingType.Factory:
                    // A factory's price is the base cost of the resource it makes, with no scaling
                    // by count.
                    Resource resource = map.mapValues.techValues.resources[type];
                    cost = resource.baseCost;
                    if (cost > map.cash) return;

                    map.cash -= cost; //Base cost

                    building = new FactoryBuilding(_currentTile, resource);
                    gameSparks.LogEvent("Create", new Dictionary<string, object> {
                        {"Building Type", buildingType },
                        {"ResourceType", type },
                        {"Coords", _currentTile.coords.row+","+_currentTile.coords.col }
                    });
                    break;
                case BuildingType.Station:
                    // Stations, tracks, fabricators and launch pads are priced by how many of that
                    // kind the map already has.
                    cost = values.GetStationBaseCost(map.trainStations.Count);
                    if (cost > map.cash) return;

                    map.cash -= cost; //Base cost
                    building = new TrainStation(_currentTile);
                    gameSparks.LogEvent("Create", new Dictionary<string, object> {
                        {"Building Type", buildingType },
                        {"ResourceType", "" },
                        {"Coords", _currentTile.coords.row+","+_currentTile.coords.col }
                    });
                    break;
                case BuildingType.Tracks:
                    cost = values.GetTracksBaseCost(map.trainTracks.Count);
                    if (cost > map.cash) return;

                    map.cash -= cost; //Base cost
                    building = new TrainTracks(_currentTile);

                    gameSparks.LogEvent("Create", new Dictionary<string, object> {
                        {"Building Type", buildingType },
                        {"ResourceType", "" },
                        {"Coords", _currentTile.coords.row+","+_currentTile.coords.col }
                    });
                    break;
                case BuildingType.Fabricator:
                    cost = values.GetFabricatorBaseCost(map.fabricatorBuildings.Count);
                    if (cost > map.cash) return;

                    map.cash -= cost; //Base cost
                    building = new Fabricator(_currentTile);
                    gameSparks.LogEvent("Create", new Dictionary<string, object> {
                        {"Building Type", buildingType },
                        {"ResourceType", "" },
                        {"Coords", _currentTile.coords.row+","+_currentTile.coords.col }
                    });
                    break;
                case BuildingType.LaunchPad:
                    cost = values.GetLaunchPadBaseCost(map.launchBuildings.Count);
                    if (cost > map.cash) return;

                    map.cash -= cost; //Base cost
                    building = new LaunchPad(_currentTile);

                    gameSparks.LogEvent("Create", new Dictionary<string, object>
                    {
                        {"Building Type", buildingType },
                        {"ResourceType", "" },
                        {"Coords", _currentTile.coords.row+","+_currentTile.coords.col }
                    });
                    break;
            }

            AddBuilding(building, type);
            Save();
        }

        /// <summary>
        /// Stops ticking and turns off the camera's map mode; ResumePlay undoes both.
        /// </summary>
        public void PausePlay()
        {
            _running = false;
            touchCamera.mapMode = false;
        }

        /// <summary>
        /// The three mode methods choose which handler receives camera tile taps by adding one and
        /// removing the other two; removing a handler that is not subscribed does nothing.
        /// </summary>
        public void TileSelectMode()
        {
            touchCamera.tileSelected += OnSelectTile;
            touchCamera.tileSelected -= OnTrainStationSelectTile;
            touchCamera.tileSelected -= OnDeleteTile;

            _currentTile = null;
        }

        public void TrainStationSelectMode()
        {
            touchCamera.tileSelected -= OnSelectTile;
            touchCamera.tileSelected += OnTrainStationSelectTile;
            touchCamera.tileSelected -= OnDeleteTile;
        }

        public void DeleteSelectMode()
        {
            touchCamera.tileSelected -= OnSelectTile;
            touchCamera.tileSelected -= OnTrainStationSelectTile;
            touchCamera.tileSelected += OnDeleteTile;
        }

        /// <summary>
        /// Clears the selection and refreshes the tile panel with no tile.
        /// </summary>
        public void SelectNone()
        {
            _currentTile = null;
            UpdateTile();
        }

        /// <summary>
        /// Selecting the tile already selected does nothing. Otherwise it clears the panel,
        /// recomputes the building's values, refreshes the panel and UI and highlights the tile.
        /// The tile must not be null, since it is dereferenced.
        /// </summary>
        public void OnSelectTile(Tile tile)
        {
            if (_currentTile != tile)
            {
                uiGame.ClearTile();
                _currentTile = tile;

                if(_currentTile.building != null)
                {
                    _currentTile.building.UpdateValues();
                }

                UpdateTile();
                uiGame.TickUpdate();
                hexMap.SetSelected(tile);
            }
        }

        /// <summary>
        /// Changes the selection and highlight only, with no panel refresh or value update.
        /// </summary>
        public void OnHighlightTile(Tile tile)
        {
            if (_currentTile != tile)
            {
                _currentTile = tile;

                hexMap.SetSelected(tile);
            }
        }

        /// <summary>
        /// In station select mode, only taps on train stations are passed to the train controls.
        /// </summary>
        public void OnTrainStationSelectTile(Tile tile)
        {
            if (tile.hasBuilding && tile.building is TrainStation)
            {
                uiGame.controls.train.SelectTrainStation(tile.building as TrainStation);
            }
        }

        public void OnDeleteTile(Tile tile)
        {
            uiGame.massDelete.OnSelectTile(tile);
        }

        /// <summary>
        /// Stores the new amount and recomputes the selected building's values, then refreshes the
        /// panel.
        /// </summary>
        public void SetBuyAmount(int amount)
        {
            buyAmount = amount;
            uiGame.ClearTile();

            if (_currentTile != null && _currentTile.building != null)
            {
                _currentTile.building.UpdateValues();
            }

            UpdateTile();
        }

        /// <summary>
        /// Opens an area for one key, which needs at least one. It completes an AreaUnlock map
        /// task, then clears the selection and redraws. The map must be a StoryMap for the cast,
        /// and this method does not save.
        /// </summary>
        public void UnlockArea(UnlockBuilding unlockArea)
        {
            if (map.keys < 1) return;

            map.keys -= 1;
            (map as StoryMap).ExploreArea(unlockArea.tile.area);

            //Check task
            if(taskControl.currentTask is MapTask)
            {
                if ((taskControl.currentTask as MapTask).taskMapType == MapTaskType.AreaUnlock)
                {
                    taskControl.currentTask.Complete();
                }
            }

            SelectNone();
            RefreshMap();
        }

        /// <summary>
        /// Cargo animations are only added while ticking, so no animations are spawned during warps
        /// or loading.
        /// </summary>
        public void AddMovingCargo(bool loading, Train train, Cargo cargo, int index)
        {
            if (!_running) return;
            hexMap.AddCargo(loading, train, cargo, index);
        }

        public void AddDirectMovingCargo(Building building, Building target, ResourceType type, long amount)
        {
            if (!_running) return;
            hexMap.AddDirectCargo(building, target, type, amount);
        }

        /// <summary>
        /// Turns tile coordinates into world position (column × HexTile.Width, row ×
        /// HexTile.Height) and tests it against the camera rectangle.
        /// </summary>
        public bool InScreen(Coords coords)
        {
            _coordsToScreen.Set(coords.col * HexTile.Width, coords.row * HexTile.Height);
            return touchCamera.CameraRect.Contains(_coordsToScreen);
        }

        /// <summary>
        /// Buys a train priced by the number of trains on the map, and returns null if cash is
        /// short. Otherwise it attaches the train to the station and the map, starts it at the
        /// station, saves and logs it.
        /// </summary>
        public Train CreateTrain(TrainStation trainStation)
        {
            double cost = values.GetTrainBaseCost(map.trains.Count);
            if (cost > map.cash) return null;

            map.cash -= cost; //Base cost
            Train train = new Train();
            trainStation.AddTrain(train);
            map.AddTrain(train);
            // The new train's route starts with only this station.
            train.SetPath(null, new List<TrainStation>() { trainStation });

            if(trainStation != null)
            {
                train.currentTile = trainStation.tile;
            }
                
            Save();

            gameSparks.LogEvent("Create", new Dictionary<string, object> {
                { "Building Type", "Train" },
                { "ResourceType", "" },
                { "Coords", trainStation.tile.coords.row+","+trainStation.tile.coords.col }
            });

            return train;
        }

        public void RemoveTrain(Train train)
        {
            hexMap.RemoveTrain(train);
            map.RemoveTrain(train);
        }

        /// <summary>
        /// Places a building on the selected tile and updates tech progress. If the resource raises
        /// the tech level, the level-up window shows the tech tree tab for the level just reached.
        /// The building's values and the panel are refreshed afterwards.
        /// </summary>
        public void AddBuilding(Building building, ResourceType type = ResourceType.NULL)
        {
            if(map.mapValues.UpdateTechLevel(map.techLevel, type))
            {
                map.IncreaseTechLevel();
                int index;
                // After IncreaseTechLevel, techLevel - 1 is the level just passed: reaching level
                // 4 asks for 3, and the index returned picks the tab.
                map.mapValues.NormalizeTechLevel(map.techLevel - 1, out index);
                ResourceType resourceType = map.mapValues.techTreeTabs[index];
                uiGame.techLevelUp.Open(values.resourceIcons.ResolveType(resourceType), TypeUtil.GetTypeString(resourceType.ToString()));
            }
            map.AddBuilding(_currentTile, building);
            map.mapValues.UpdateAvailable(type);

            building.UpdateValues();

            UpdateTile();
            UpdateNewTech();
        }

        /// <summary>
        /// Skipped while no map is loaded, as during the first Clear.
        /// </summary>
        private void UpdateNewTech()
        {
            if(map != null)
                uiGame.UpdateNewTech(map.mapValues.newMaterials);
        }

        public void ConfirmDeleteBuilding()
        {
            uiGame.OpenDeleteConfirm();
        }

        /// <summary>
        /// Deletes the selected tile's building, logs it, refreshes the panel and saves; a tile
        /// without a building is left alone.
        /// </summary>
        public void DeleteBuilding()
        {
            if (_currentTile.hasBuilding)
            {
                gameSparks.LogEvent("Delete", new Dictionary<string, object> {
                    { "Building Type", _currentTile.building.type },
                    { "Coords", _currentTile.coords.row+","+_currentTile.coords.col }
                });
                map.DeleteBuilding(_currentTile);
                UpdateTile();
                Save();
            }
        }

        /// <summary>
        /// Worked amounts: with buyAmount 5, a Mars upgrade costs 5 colonists and adds 5 levels;
        /// with buyAmount -2 and level 10, both become 20.
        /// </summary>
        public void UpdateBuilding(Building building)
        {
            // On Mars an upgrade also costs one colonist per level bought, and both checks
            // must pass before anything is charged.
            bool hasCash = map.cash >= building.updateCost;
            switch (map.mapArea)
            {
                case MapAreaType.Mars:
                    hasCash = hasCash && GetBuyAmount(building.level) <= map.specialCash;
                    break;
            }

            if (hasCash)
            {
                map.cash -= building.updateCost;
                switch (map.mapArea)
                {
                    case MapAreaType.Mars:
                        map.specialCash -= GetBuyAmount(building.level);
                        break;
                }
                building.IncreaseLevel(GetBuyAmount(building.level));
                _currentTile.OnBuildingUpgrade();
                UpdateTile();
                Save();
            }
        }

        /// <summary>
        /// Adds the train's object to the hex view.
        /// </summary>
        public void AddMapTrain(Train trainData)
        {
            hexMap.AddTrain(trainData);
        }

        /// <summary>
        /// Upgrades the extractor's storage if cash covers updateCost, adding GetBuyAmount levels
        /// based on the storage's own level.
        /// </summary>
        public void UpdateStorage(ExtractorBuilding building)
        {
            if (map.cash >= building.storage.updateCost)
            {
                map.cash -= building.storage.updateCost;
                building.storage.IncreaseLevel(GetBuyAmount(building.storage.level));
                UpdateTile();
                Save();
            }
        }

        /// <summary>
        /// Upgrades the storage for the factory's first ingredient; the same pattern is used for
        /// the second ingredient below.
        /// </summary>
        public void UpdateCraftingStorage1(FactoryBuilding building)
        {
            double cost = building.factoryStorages[building.factoryResource.ingredient1.type].updateCost;

            if (map.cash >= cost)
            {
                map.cash -= cost;
                building.factoryStorages[building.factoryResource.ingredient1.type].IncreaseLevel(GetBuyAmount(building.factoryStorages[building.factoryResource.ingredient1.type].level));
                UpdateTile();
                Save();
            }
        }

        public void UpdateCraftingStorage2(FactoryBuilding building)
        {
            double cost = building.factoryStorages[building.factoryResource.ingredient2.type].updateCost;

            if (map.cash >= cost)
            {
                map.cash -= cost;
                building.factoryStorages[building.factoryResource.ingredient2.type].IncreaseLevel(GetBuyAmount(building.factoryStorages[building.factoryResource.ingredient2.type].level));
                UpdateTile();
                Save();
            }
        }

        /// <summary>
        /// Upgrades a train if cash covers updateCost; no tile refresh follows, since a train does
        /// not belong to the selected tile.
        /// </summary>
        public void UpdateTrain(Train train)
        {
            if (map.cash >= train.updateCost)
            {
                map.cash -= train.updateCost;
                train.IncreaseLevel(GetBuyAmount(train.level));
                Save();
            }
        }

        /// <summary>
        /// Switching an extractor off shows the Off warning; any other mode clears the warning.
        /// </summary>
        public void UpdateBuildingMode(ExtractorBuilding building, BuildingMode mode)
        {
            building.mode = mode;
            if(mode == BuildingMode.Off)
            {
                building.SetWarning(WarningType.Off);
            }
            else
            {
                building.SetWarning(WarningType.None);
            }

            UpdateTile();
            Save();
        }

        /// <summary>
        /// Spends 5 cola to refill the selected tile's deposit through ActivateBooster; with less
        /// than 5 cola the not-enough window opens instead.
        /// </summary>
        public void ReplenishDeposits(Tile tile)
        {
            if (gameData.cola < 5)
            {
                uiGame.OnNotEnoughCola();
            }
            else
            {
                gameData.cola -= 5;
                ActivateBooster(BoosterType.InstaReplenish);
                gameSparks.LogEvent("Booster", new Dictionary<string, object> {
                    { "Name", "InstaReplenish" },
                    {"Type", currentTile.resource.type.ToString() }
                });
            }
        }

        /// <summary>
        /// If the train panel is open, the train is renamed; otherwise the selected tile's building
        /// is. The same order is used by GetBuildingName.
        /// </summary>
        public void SetBuildingName(string newName)
        {
            if (uiGame.controls.train.gameObject.activeSelf)
            {
                uiGame.controls.train.train.name = newName;
                uiGame.controls.train.Name.text = newName;
                hexMap.UpdateTrain(uiGame.controls.train.train);
            }
            else if (_currentTile != null && _currentTile.hasBuilding)
            {
                _currentTile.building.name = newName;
                UpdateTile();

                gameSparks.LogEvent("Rename", new Dictionary<string, object> {
                    { "Building Type", _currentTile.building.type },
                    { "Level", _currentTile.building.level },
                    { "Name", _currentTile.building.name }
                });
            }
        }

        public string GetBuildingName()
        {
            if (uiGame.controls.train.gameObject.activeSelf)
            {
                return uiGame.controls.train.train.name;
            }
            else if (_currentTile != null && _currentTile.hasBuilding)
            {
                return _currentTile.building.name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Resets the view and selection before a load or reset. It zeroes all four id counters,
        /// stops ticking, sets the buy amount back to 1 and recentres the camera.
        /// </summary>
        void Clear()
        {
            _currentTile = null; //Deselect tile

            if (map != null)
            {
                map.mapValues.ClearBuildings();
            }

            hexMap.Clear();
            hexMap.SetSelected(null);
            SelectNone();
            // Ids start again from 0; ResetGame puts them back afterwards while another planet's
            // map still exists.
            Tile.IDCOUNT = 0;
            Train.IDCOUNT = 0;
            Building.IDCOUNT = 0;
            Area.IDCOUNT = 0;

            _running = false;
            touchCamera.mapMode = false;
            uiGame.buyAmount.ResetUI();
            UpdateNewTech();
            // SetBuyAmount(1) also refreshes the now empty tile panel.
            SetBuyAmount(1);

            touchCamera.MoveCameraTo(Vector3.zero, false);
            touchCamera.ResetZoom();
        }

        void UpdateTile()
        {
            uiGame.UpdateTile(_currentTile);
        }

        /// <summary>
        /// Only the Complete event is handled; it finishes the warp through TimeTraveled.
        /// </summary>
        void OnWarp(WarpEventType type)
        {
            switch (type)
            {
                case WarpEventType.Complete:
                    TimeTraveled();
                    break;
            }
        }

        /// <summary>
        /// Closes the welcome screen five seconds after the call.
        /// </summary>
        void ClearWelcome()
        {
            if (uiGame.welcome != null)
            {
                DOVirtual.DelayedCall(5f, () =>
                {
                    uiGame.welcome.Close();
                });
            }
        }

        #region speed/time hack

        /// <summary>
        /// Called by the speed hack detector; it sets _hack and logs the event once per detection.
        /// </summary>
        void OnDetected()
        {
            _hack = true;
            gameSparks.LogEvent("Speed Hack");
        }
        #endregion

    }
}
