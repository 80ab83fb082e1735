/*
 * Keeps the player's lasting progress and settings in static fields mirrored to PlayerPrefs, and
 * runs app-wide tasks from one object that survives scene loads. Awake reads settings, currency,
 * upgrade levels and stats from PlayerPrefs and builds the XP level table. Start begins a
 * coroutine that uploads a cloud snapshot whenever Save finds the data changed and no match is
 * running. Static mutators update a field and its PlayerPrefs key together. A separate manual
 * backup path signs the user in to Google Play through confirm prompts, then writes or reads one
 * DynamoDB item keyed by platform and player id, and the restore copies returned values into
 * fields and PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameController : MonoBehaviour {
    /// <summary>
    /// Set only by the lazy lookup in Instance; nothing here assigns it in Awake.
    /// </summary>
    private static GameController _instance;

    #region Sandbox
    [NonSerialized] public static int gamesPlayed = 0;
    #endregion

    #region Debug
    public const bool wizCloudDebug = true;
    #endregion

    #region Included Constants
    public const string GAME_URL = "https://play.google.com/store/apps/details?id=com.example.dinosbattleroyale";
    #endregion

    /// <summary>
    /// Inspector values that Awake copies into the static fields below, so other code can read them
    /// without an instance.
    /// </summary>
    [SerializeField] private float globalWeaponRangeMultiplier, globalWeaponSpeedMultiplier;
    public static float GlobalWeaponRangeMultiplier, GlobalWeaponSpeedMultiplier;

    /// <summary>
    /// Looks up a GameController in the loaded scenes on first use and caches it, returning null if
    /// none exists; DontDestroyOnLoad keeps the cached object alive across scene changes.
    /// </summary>
    public static GameController Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<GameController>();
            }
            return _instance;
        }
    }

    [SerializeField] private GameObject cloudPrompt;
    [SerializeField] private GameObject cloudMessage;
    [SerializeField] private Text cloudPromptText;
    [SerializeField] private Text cloudMessageText;
    [SerializeField] private BestScoresUI bestScoresUI;
    /// <summary>
    /// Action run when the player confirms the cloud prompt; each ShowCloudPrompt replaces it, and
    /// running it does not clear it.
    /// </summary>
    private Action cloudPromptAcceptAction;

    private static GameType _selectedGameType = GameType.SOLO;

    public static Difficulty difficulty = Difficulty.MEDIUM;
    public static bool aimAssist = true;
    public static bool enabledHaptics = true;
    public static bool gameInvites = false;

    [SerializeField] private Material _arStencilMaterial;
    public static Material arStencilMaterial;
    public static bool arMode = false;
    public static float arTwistAngle = 0f;
    [SerializeField] private GameObject arModeButton;

    /// <summary>
    /// Rough device score computed once in Awake from memory sizes and CPU clock; see the worked
    /// example there.
    /// </summary>
    public static float performanceRating;

    /// <summary>
    /// Awake marks these shirt and pant ids unlocked when their keys are missing.
    /// </summary>
    private string[] defaultUnlockedShirtIds = new string[] {
        "clothing_shirt_castaway"
    };

    private string[] defaultUnlockedPantIds = new string[] {
        "clothing_pants_00"
    };

    private string[] starterHeads = new string[] {
        "male_head_00",
        "male_head_01",
        "male_head_02",
        "male_head_03",

        "female_head_00",
        "female_head_01",
        "female_head_02",
        "female_head_03",
    };
    public static string defaultHeadId;

    /// <summary>
    /// Reloads the static fields before refreshing the menu, so the menu reads the new values; call
    /// after something rewrites the PlayerPrefs keys.
    /// </summary>
    public void DidUpdateGameData() {
        ReloadValuesFromPlayerPrefs();
        MenuStart.Instance.Refresh();
    }

    /// <summary>
    /// Reads the same keys with the same defaults as Awake, but takes upgrade levels as stored
    /// without Awake's 0 to 5 clamp.
    /// </summary>
    private void ReloadValuesFromPlayerPrefs() {
        aimAssist = PlayerPrefs.GetInt("aimAssist", 1) == 1;
        enabledHaptics = PlayerPrefs.GetInt("enabledHaptics", 1) == 1;
        gameInvites = PlayerPrefs.GetInt("gameInvites", 0) == 1;

        numCoins = PlayerPrefs.GetInt("numCoins", 40);
        earnableCoins = PlayerPrefs.GetInt("earnableCoins", 50);
        earnableCoinsLimit = PlayerPrefs.GetInt("earnableCoinsLimit", 50);
        earnableCoinsEventId = PlayerPrefs.GetInt("earnableCoinsEventId", -1);
        earnableCoinsBonus = PlayerPrefs.GetInt("earnableCoinsBonus", 0);
        numGems = PlayerPrefs.GetInt("numGems", 0);

        speedLevel = PlayerPrefs.GetInt("speedLevel", 0);
        armorLevel = PlayerPrefs.GetInt("armorLevel", 0);
        ammoLevel = PlayerPrefs.GetInt("ammoLevel", 0);
        coinMultLevel = PlayerPrefs.GetInt("coinMultLevel", 0);

        matchesRun = PlayerPrefs.GetInt("matchesRun", 0);

        selectedEmoteType = PlayerPrefs.GetInt("selectedEmoteType");

        menuTutorialStatus = PlayerPrefs.GetInt("menuTutorialStatus", 0);
    }

    public static GameType SelectedGameType {
        get {
            return _selectedGameType;
        }
        set {
            _selectedGameType = value;
        }
    }

    /// <summary>
    /// Starts a backup. With no signed-in local user it first shows a sign-in prompt whose accept
    /// action authenticates; otherwise it goes straight to the confirmation prompt. Either way
    /// StoreSaveState runs only after the player accepts a prompt.
    /// </summary>
    public void OnBackupUnlockablesPressed() {
        SoundManager.PlaySound2D(GameSound.Menu_Forward, 1);

        if (UnityEngine.Social.Active.localUser == null || !UnityEngine.Social.Active.localUser.authenticated) {
            ShowCloudPrompt(Localizer.String("gr_194", false, "Google Play") + " " + Localizer.String("gr_198"), () => {
                AuthenticateForBackup();
            });
        } else {
            OnAuthenticatedForBackup();
        }
    }

    /// <summary>
    /// Same two-step flow as the backup, ending in RestoreSaveState.
    /// </summary>
    public void OnRestoreUnlockablesPressed() {
        SoundManager.PlaySound2D(GameSound.Menu_Forward, 1);

        if (UnityEngine.Social.Active.localUser == null || !UnityEngine.Social.Active.localUser.authenticated) {
            ShowCloudPrompt(Localizer.String("gr_195", false, "Google Play") + " " + Localizer.String("gr_198"), () => {
                AuthenticateForRestore();
            });
        } else {
            OnAuthenticatedForRestore();
        }
    }

    /// <summary>
    /// Authentication is asynchronous. The callback treats both a failed sign-in and a local user
    /// id of "1000" as failure and shows an error message instead of the confirmation prompt.
    /// </summary>
    public void AuthenticateForBackup() {
        UnityEngine.Social.localUser.Authenticate((success) => {
            if (success && UnityEngine.Social.localUser.id != "1000") {
                OnAuthenticatedForBackup();
            } else {
                ShowCloudMessage(Localizer.String("gr_199"));
            }
        });
    }

    /// <summary>
    /// Restore counterpart of AuthenticateForBackup, with the same failure rule.
    /// </summary>
    public void AuthenticateForRestore() {
        UnityEngine.Social.localUser.Authenticate((success) => {
            if (success && UnityEngine.Social.localUser.id != "1000") {
                OnAuthenticatedForRestore();
            } else {
                ShowCloudMessage(Localizer.String("gr_199"));
            }
        });
    }

    /// <summary>
    /// Second prompt; the save request is sent only after the player accepts it.
    /// </summary>
    public void OnAuthenticatedForBackup() {
        ShowCloudPrompt(Localizer.String("gr_200"), () => {
            StoreSaveState();
        });
    }

    public void OnAuthenticatedForRestore() {
        ShowCloudPrompt(Localizer.String("gr_200"), () => {
            RestoreSaveState();
        });
    }


    /// <summary>
    /// Only one pending action is held, so opening a new prompt overwrites the previous one.
    /// </summary>
    private void ShowCloudPrompt(string message, Action acceptAction) {
        cloudPromptText.text = message;
        cloudPromptAcceptAction = acceptAction;
        cloudPrompt.SetActive(true);
    }

    private void ShowCloudMessage(string message) {
        cloudMessageText.text = message;
        cloudMessage.SetActive(true);
    }

    /// <summary>
    /// Both panels close before the action runs, because the action may open a new panel itself,
    /// and closing them afterwards would hide anything it opened at once.
    /// </summary>
    public void OnCloudPromptAccept() {
        SoundManager.PlaySound2D(GameSound.Menu_Forward, 1);

        CloseCloudPanels();
        if (cloudPromptAcceptAction != null) {
            cloudPromptAcceptAction();
        }
    }

    /// <summary>
    /// Cancel leaves cloudPromptAcceptAction set; the next prompt replaces it.
    /// </summary>
    public void OnCloudPromptCancel() {
        SoundManager.PlaySound2D(GameSound.Menu_Back, 1);

        CloseCloudPanels();
    }

    private void CloseCloudPanels() {
        cloudPrompt.SetActive(false);
        cloudMessage.SetActive(false);
    }

    /// <summary>
    /// Builds a PutItem body from the static fields and PlayerPrefs and sends it, and
    /// OnSaveStateStored reports the HTTP result. The "xp" attribute carries PlayerPrefs highScore,
    /// and the restore writes it back to that key.
    /// </summary>
    public void StoreSaveState() {
        // Expected to be a JSON array of strings. It goes into the body unescaped as the
        // friendsList string set and is left out when it equals "[]", since DynamoDB rejects an
        // empty string set.
        string friendsListString = NetworkManagerWiz.Instance().FriendsListMarshalled();

        // displayName keeps the locally chosen player name, while userName is then replaced by the
        // social platform's name; both are sent.
        string userName = PlayerPrefs.GetString("playerName", "unknown"), displayName = userName;
        string playerId = "0", os = "EDITOR";
        // The item key is os and the social id joined by a colon, e.g. "AND:12345" for id 12345;
        // RestoreSaveState builds the same key to find the item.
        playerId = UnityEngine.Social.localUser.id;
        userName = UnityEngine.Social.Active.localUser.userName;
        os = "AND";

        // The DynamoDB PutItem body is built by hand. Doubled braces are string.Format escapes for
        // literal { and }.
        string requestString = string.Format("{{"
            + "\"Item\": {{"
                + "\"userId\" : {{ \"S\": \"{0}\" }},"
                + (!string.Equals(friendsListString, "[]") ? "\"friendsList\" : {{ \"SS\": {12} }}," : string.Empty)
                + "\"ammoLevel\" : {{ \"N\": \"{1}\" }},"
                + "\"armorLevel\" : {{ \"N\": \"{2}\" }},"
                + "\"coinMultLevel\" : {{ \"N\": \"{3}\" }},"
                + "\"speedLevel\" : {{ \"N\": \"{4}\" }},"
                + "\"userName\" : {{ \"S\": \"{5}\" }},"
                + "\"displayName\" : {{ \"S\": \"{11}\" }},"
                + "\"coins\" : {{ \"N\": \"{6}\" }},"
                + "\"gems\" : {{ \"N\": \"{7}\" }},"
                + "\"xp\" : {{ \"N\": \"{8}\" }},"
                + "\"trophyUnlocked\" : {{ \"N\": \"{9}\" }},"
                + "\"friendId\" : {{ \"S\": \"{10}\" }}"
            + "}},"
            + "\"TableName\": \"GunsRoyale\""
        + "}}",
            JsonEscape(string.Format("{0}:{1}", os, playerId)),
            ammoLevel,
            armorLevel,
            coinMultLevel,
            speedLevel,
            JsonEscape(userName),
            numCoins,
            numGems,
            PlayerPrefs.GetInt("highScore", 0),
            PlayerPrefs.GetInt("trophyUnlocked", 0),
            JsonEscape(PlayerPrefs.GetString("friendId")),
            JsonEscape(displayName),
            friendsListString
        );

        // The request is asynchronous; the player sees no result until OnSaveStateStored shows a
        // message.
        DDBHelper.DynamoDBHTTP.Instance().SendWWWRequest(DDBHelper.DBOperation.PUT, requestString, OnSaveStateStored);
    }

    /// <summary>
    /// Sends a GetItem for the same "AND:&lt;social id&gt;" key that StoreSaveState writes;
    /// OnSaveStateRestored handles the reply.
    /// </summary>
    public void RestoreSaveState() {
        string playerId = "0", os = "EDITOR";
        playerId = UnityEngine.Social.localUser.id;
        os = "AND";

        string requestString = string.Format("{{"
            + "\"Key\": {{"
                + "\"userId\" : {{ \"S\": \"{0}\" }}"
            + "}},"
            + "\"TableName\": \"GunsRoyale\""
        + "}}",
            JsonEscape(string.Format("{0}:{1}", os, playerId))
        );

        DDBHelper.DynamoDBHTTP.Instance().SendWWWRequest(DDBHelper.DBOperation.GET, requestString, OnSaveStateRestored);
    }

    private static string JsonEscape(string value) {
        if (value == null) {
            return string.Empty;
        }
        System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
        foreach (char c in value) {
            switch (c) {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                default:
                    if (c < 0x20) {
                        sb.Append("\\u").Append(((int)c).ToString("x4"));
                    } else {
                        sb.Append(c);
                    }
                    break;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Success needs a non-null response with HTTP status 200; anything else, a null response
    /// included, shows the failure message.
    /// </summary>
    private void OnSaveStateStored(WWW response) {
        if (response != null && Util.GetResponseCode(response) == 200) {
            SoundManager.PlaySound2D(GameSound.Menu_Results_Regular, 1);
            ShowCloudMessage(Localizer.String("gr_211", false));
        } else {
            SoundManager.PlaySound2D(GameSound.Menu_Error, 1);
            ShowCloudMessage(Localizer.String("gr_212", false));
        }
    }

    /// <summary>
    /// There are three outcomes. A parsed reply whose item has a friendId is restored and reports
    /// gr_213. A parsed reply without one reports gr_214. Any null, non-200, empty or null-parsing
    /// reply falls through to gr_215.
    /// </summary>
    private void OnSaveStateRestored(WWW response) {
        if (response != null && Util.GetResponseCode(response) == 200 && !string.IsNullOrEmpty(response.text)) {
            // JsonUtility maps the typed attribute JSON onto DBRestoreResponse by field name;
            // attributes missing from the item stay null.
            DBRestoreResponse dbResponse = JsonUtility.FromJson<DBRestoreResponse>(response.text);
            if (dbResponse != null) {
                // Restore only proceeds when an item was found: every item StoreSaveState writes
                // has a friendId.
                if (dbResponse.Item != null && dbResponse.Item.friendId != null && !string.IsNullOrEmpty(dbResponse.Item.friendId.S)) {
                    // Each attribute is applied only when present, so a field missing from the
                    // item keeps its local value. int.Parse throws on a non-numeric N, which stops
                    // the restore partway after earlier fields were already written.
                    if (dbResponse.Item.ammoLevel != null && !string.IsNullOrEmpty(dbResponse.Item.ammoLevel.N)) {
                        // Restored levels are stored as given and go through Awake's 0 to 5 clamp
                        // only on the next launch.
                        ammoLevel = int.Parse(dbResponse.Item.ammoLevel.N);
                        PlayerPrefs.SetInt("ammoLevel", ammoLevel);
                    }

                    if (dbResponse.Item.armorLevel != null && !string.IsNullOrEmpty(dbResponse.Item.armorLevel.N)) {
                        armorLevel = int.Parse(dbResponse.Item.armorLevel.N);
                        PlayerPrefs.SetInt("armorLevel", armorLevel);
                    }

                    if (dbResponse.Item.coinMultLevel != null && !string.IsNullOrEmpty(dbResponse.Item.coinMultLevel.N)) {
                        coinMultLevel = int.Parse(dbResponse.Item.coinMultLevel.N);
                        PlayerPrefs.SetInt("coinMultLevel", coinMultLevel);
                    }

                    if (dbResponse.Item.speedLevel != null && !string.IsNullOrEmpty(dbResponse.Item.speedLevel.N)) {
                        speedLevel = int.Parse(dbResponse.Item.speedLevel.N);
                        PlayerPrefs.SetInt("speedLevel", speedLevel);
                    }

                    if (dbResponse.Item.clothingList != null && dbResponse.Item.clothingList.SS != null) {
                        List<string> remoteShirtIds = new List<string>(dbResponse.Item.clothingList.SS);
                    }

                    // Each stored friend key is added again through the network manager, with null
                    // as the second argument.
                    if (dbResponse.Item.friendsList != null && dbResponse.Item.friendsList.SS != null) {
                        foreach (string friendKeyOS in dbResponse.Item.friendsList.SS) {
                            NetworkManagerWiz.Instance().AddFriend(friendKeyOS, null);
                        }
                    }

                    if (dbResponse.Item.coins != null && !string.IsNullOrEmpty(dbResponse.Item.coins.N)) {
                        numCoins = int.Parse(dbResponse.Item.coins.N);
                        PlayerPrefs.SetInt("numCoins", numCoins);
                    }

                    if (dbResponse.Item.gems != null && !string.IsNullOrEmpty(dbResponse.Item.gems.N)) {
                        numGems = int.Parse(dbResponse.Item.gems.N);
                        PlayerPrefs.SetInt("numGems", numGems);
                    }

                    // xp is written back to highScore, the key StoreSaveState reads it from.
                    if (dbResponse.Item.xp != null && !string.IsNullOrEmpty(dbResponse.Item.xp.N)) {
                        int trueXP = int.Parse(dbResponse.Item.xp.N);
                        PlayerPrefs.SetInt("highScore", trueXP);
                    }

                    // Also set on TrophiesManager so the restored value takes effect without a
                    // reload.
                    if (dbResponse.Item.trophyUnlocked != null && !string.IsNullOrEmpty(dbResponse.Item.trophyUnlocked.N)) {
                        int trophyUnlocked = int.Parse(dbResponse.Item.trophyUnlocked.N);
                        TrophiesManager.trophyUnlocked = trophyUnlocked;
                        PlayerPrefs.SetInt("trophyUnlocked", trophyUnlocked);
                    }

                    if (dbResponse.Item.friendId != null && !string.IsNullOrEmpty(dbResponse.Item.friendId.S)) {
                        PlayerPrefs.SetString("friendId", dbResponse.Item.friendId.S);
                    }

                    // UI refresh happens only after every field is written: the currency display
                    // updates, and the best-scores panel reruns OnEnable if it is showing.
                    CurrencyUI.Instance().UpdateUI();
                    if (bestScoresUI != null && bestScoresUI.gameObject.activeSelf) {
                        bestScoresUI.OnEnable();
                    }

                    SoundManager.PlaySound2D(GameSound.Menu_Results_Regular, 1);
                    ShowCloudMessage(Localizer.String("gr_213", false));
                    // Returning here skips the generic failure message at the end.
                    return;
                } else {
                    SoundManager.PlaySound2D(GameSound.Menu_Error, 1);
                    ShowCloudMessage(Localizer.String("gr_214", false));
                    return;
                }
            }
        }

        SoundManager.PlaySound2D(GameSound.Menu_Error, 1);
        ShowCloudMessage(Localizer.String("gr_215", false));
    }

    /// <summary>
    /// Mirrors DynamoDB's typed attribute JSON, where each attribute is an object keyed by its
    /// type: S for a string, N for a number sent as a string, SS for a string set. JsonUtility
    /// needs these classes marked serializable with public fields. Inside ItemAttributes the name
    /// String means the nested class, while the lowercase string keyword still means System.String.
    /// </summary>
    [Serializable]
    public class DBRestoreResponse {
        public ItemAttributes Item;
        [Serializable] public class ItemAttributes {
            [Serializable] public class String {
                public string S;
            }

            [Serializable] public class Integer {
                public string N;
            }

            [Serializable] public class StringSet {
                public string[] SS;
            }

            public StringSet clothingList;
            public StringSet friendsList;
            public Integer ammoLevel;
            public Integer armorLevel;
            public Integer coinMultLevel;
            public Integer speedLevel;
            public Integer coins;
            public Integer gems;
            public Integer xp;
            public Integer trophyUnlocked;
            public String friendId;
        }
    }

    #region Progress Related
    /// <summary>
    /// Per-player match counters, stored as JSON under the PlayerPrefs key "playerStats" and loaded
    /// in Awake.
    /// </summary>
    [Serializable]
    public class Stats {
        public int onlineFirstPlaces;
        public int onlineSecondPlaces;
        public int onlineThirdPlaces;
        public int onlineKills;
        public int onlineMatches;

        public int offlineEasyWins;
        public int offlineMediumWins;
        public int offlineHardWins;
        public int offlineProWins;

        public int offlineKills;
        public int offlineMatches;
    }
    #endregion Progress Related

    #region Coins, Gems
    public static int numCoins;

    /// <summary>
    /// Coins still earnable in the current event, that pool's ceiling, the event id it was last
    /// reset for, and a 0/1 bonus flag; ResetEarnableCoins and AddEarnableCoins maintain them.
    /// </summary>
    public static int earnableCoins, earnableCoinsLimit, earnableCoinsEventId, earnableCoinsBonus;
    public static int numGems;

    public static int speedLevel;
    public static int armorLevel;
    public static int ammoLevel;
    public static int coinMultLevel;
    #endregion  Coins, Gems

    public static int matchesRun;
    public static int selectedEmoteType;
    public static int menuTutorialStatus;

    /// <summary>
    /// Cumulative XP needed to reach each level, built in Awake from levelXpSteps. It is null until
    /// Awake runs, so the level helpers below must not be called earlier.
    /// </summary>
    public static int[] levelXpTotals;
    /// <summary>
    /// XP cost of each level step. The first entry is 0, so level 0 starts at 0 XP, and the last
    /// value, 2000, is reused for every level past the table.
    /// </summary>
    public static int[] levelXpSteps = new int[] {
         0,
        100,
        105,
        115,
        125,
        140,
        165,
        200,
        250,
        325,
        400,
        500,
        650,
        775,
        900,
        1200,
        1500,
        2000
    };

    /// <summary>
    /// Returns the highest level whose cumulative total is at or below xp. With totals 0, 100, 205,
    /// 320 and so on up to 9450, xp 250 gives level 2, because 205 ≤ 250 &lt; 320. Past the table
    /// each level costs 2000 more, so xp 11450 gives 17 + 2000 / 2000 = 18. Negative xp gives 0.
    /// </summary>
    public static int XpToLevel(int xp) {
        if (xp >= levelXpTotals[levelXpTotals.Length - 1]) {
            return levelXpTotals.Length - 1 + ((xp - levelXpTotals[levelXpTotals.Length - 1]) / levelXpSteps[levelXpSteps.Length - 1]);
        }
        for (int i = 0; i < levelXpTotals.Length - 1; i++) {
            if (xp < levelXpTotals[i+1]) {
                return i;
            }
        }
        return 0;
    }

    /// <summary>
    /// Inverse of XpToLevel: level 2 gives 205, and level 18 gives 9450 + 1 × 2000 = 11450. Expects
    /// a level of at least 0, since a negative one would index outside the array.
    /// </summary>
    public static int LevelToXp(int level) {
        if (level > levelXpTotals.Length - 1) {
            return levelXpTotals[levelXpTotals.Length - 1] + ((level - (levelXpTotals.Length - 1)) * levelXpSteps[levelXpSteps.Length - 1]);
        }
        return levelXpTotals[level];
    }

    /// <summary>
    /// Fraction of the way through the current level. xp 250 is level 2, between 205 and 320, so
    /// (250 - 205) / 115 ≈ 0.39; InverseLerp keeps the result within 0 to 1.
    /// </summary>
    public static float ProgressToNextLevelNormalized(int xp) {
        int currLvl = XpToLevel(xp);
        int currXp = LevelToXp(currLvl);
        int nextXp = LevelToXp(currLvl + 1);
        return Mathf.InverseLerp(currXp, nextXp, xp);
    }

    #region Application Life-cycle

    public static Stats playerStats;

    /// <summary>
    /// Save sets this when the PlayerPrefs snapshot differs from lastCloudGameData, and
    /// CloudSaveLoop clears it just before uploading.
    /// </summary>
    private static bool isCloudSaveDirty = false;
    private static CloudSaveDataController.CloudGameData lastCloudGameData = null;

    /// <summary>
    /// Copies inspector values to statics, loads settings and progress, and creates first-run
    /// values; the static fields only hold real data once this has run.
    /// </summary>
    void Awake() {
        GlobalWeaponRangeMultiplier = globalWeaponRangeMultiplier;
        GlobalWeaponSpeedMultiplier = globalWeaponSpeedMultiplier;

        arStencilMaterial = _arStencilMaterial;

        aimAssist = PlayerPrefs.GetInt("aimAssist", 1) == 1;
        enabledHaptics = PlayerPrefs.GetInt("enabledHaptics", 1) == 1;
        gameInvites = PlayerPrefs.GetInt("gameInvites", 0) == 1;

        // calculate levelXpTotals at run time
        levelXpTotals = new int[levelXpSteps.Length];
        int tempSum = 0;
        // Running sum: steps 0, 100 and 105 give totals 0, 100 and 205.
        for (int i = 0; i < levelXpTotals.Length; i++) {
            tempSum += levelXpSteps[i];
            levelXpTotals[i] = tempSum;
        }

        Application.targetFrameRate = 60;

        // Keeps this controller, its coroutines and its sceneLoaded subscription alive across
        // scene loads.
        DontDestroyOnLoad(gameObject);

        // Per-install id, made once as a GUID with its hyphens removed (32 hex characters);
        // StoreSaveState sends it as friendId, which the restore requires.
        if (!PlayerPrefs.HasKey("friendId")) {
            PlayerPrefs.SetString("friendId", System.Guid.NewGuid().ToString().Replace("-", string.Empty));
        }

        // On first run, picks one of two head ids with equal weights and stores it, so later runs
        // reuse the same choice.
        if (!PlayerPrefs.HasKey("defaultHeadId")) {
            defaultHeadId = Util.WeightedChoice(new float[] {
                1f,
                1f
            }, "gary_head", "barbarian_head");
            PlayerPrefs.SetString("defaultHeadId", defaultHeadId);
        } else {
            defaultHeadId = PlayerPrefs.GetString("defaultHeadId");
        }

        // Writes only missing keys, so an existing value, even 0, is left unchanged.
        foreach (string clothingId in defaultUnlockedShirtIds) {
            if (!PlayerPrefs.HasKey(clothingId)) {
                PlayerPrefs.SetInt(clothingId, 1);
            }
        }

        foreach (string clothingId in defaultUnlockedPantIds) {
            if (!PlayerPrefs.HasKey(clothingId)) {
                PlayerPrefs.SetInt(clothingId, 1);
            }
        }

        numCoins = PlayerPrefs.GetInt("numCoins", 40);
        earnableCoins = PlayerPrefs.GetInt("earnableCoins", 50);
        earnableCoinsLimit = PlayerPrefs.GetInt("earnableCoinsLimit", 50);
        earnableCoinsEventId = PlayerPrefs.GetInt("earnableCoinsEventId", -1);
        earnableCoinsBonus = PlayerPrefs.GetInt("earnableCoinsBonus", 0);
        numGems = PlayerPrefs.GetInt("numGems", 0);

        speedLevel = PlayerPrefs.GetInt("speedLevel", 0);
        armorLevel = PlayerPrefs.GetInt("armorLevel", 0);
        ammoLevel = PlayerPrefs.GetInt("ammoLevel", 0);
        coinMultLevel = PlayerPrefs.GetInt("coinMultLevel", 0);

        // Upgrade levels are clamped to 0..5 on load; the Upgrade methods themselves apply no cap.
        if (speedLevel < 0) { speedLevel = 0; } else if (speedLevel > 5) { speedLevel = 5; }
        if (armorLevel < 0) { armorLevel = 0; } else if (armorLevel > 5) { armorLevel = 5; }
        if (ammoLevel < 0) { ammoLevel = 0; } else if (ammoLevel > 5) { ammoLevel = 5; }
        if (coinMultLevel < 0) { coinMultLevel = 0; } else if (coinMultLevel > 5) { coinMultLevel = 5; }

        matchesRun = PlayerPrefs.GetInt("matchesRun", 0);

        if (!PlayerPrefs.HasKey("selectedEmoteType")) {
            PlayerPrefs.SetInt("selectedEmoteType", 0);
        }
        selectedEmoteType = PlayerPrefs.GetInt("selectedEmoteType");

        menuTutorialStatus = PlayerPrefs.GetInt("menuTutorialStatus", 0);

        // Example: 4000 MB of system and 1000 MB of graphics memory give Lerp(4000, 1000, 0.4) =
        // 2800. A 2000 MHz clock × 8 cores gives 16000. Lerp(2800, 16000, 0.7) = 12040, so the
        // clock term dominates.
        int averageMemory = Mathf.RoundToInt(Mathf.Lerp(SystemInfo.systemMemorySize, SystemInfo.graphicsMemorySize, .4f));
        int clockRate = SystemInfo.processorFrequency * SystemInfo.processorCount;
        performanceRating = Mathf.RoundToInt(Mathf.Lerp(averageMemory, clockRate, .7f));
        Util.LogFormat("DEVICE PERFORMANCE RATING: {0}", performanceRating);

        // If FromJson returns null, a fresh Stats with every counter at 0 is used instead.
        Stats tempStats = JsonUtility.FromJson<Stats>(PlayerPrefs.GetString("playerStats", string.Empty));
        if (tempStats == null) {
            playerStats = new Stats();
        } else {
            playerStats = tempStats;
        }
    }

    /// <summary>
    /// Flips the setting, stores it as 1 or 0 and returns the new value.
    /// </summary>
    public static bool ToggleInvites() {
        gameInvites = !gameInvites;
        PlayerPrefs.SetInt("gameInvites", gameInvites ? 1 : 0);
        return gameInvites;
    }

    public static bool ToggleAimAssist() {
        aimAssist = !aimAssist;
        PlayerPrefs.SetInt("aimAssist", aimAssist ? 1 : 0);
        return aimAssist;
    }

    /// <summary>
    /// HasDoneTutorial checks only whether the key exists, so any stored value counts as done.
    /// </summary>
    public static void SetDoneTutorial() {
        PlayerPrefs.SetInt("didTutorial", 1);
    }

    public static bool HasDoneTutorial() {
        return PlayerPrefs.HasKey("didTutorial");
    }

    public static void SetEarnableCoinsBonus(bool isOn) {
        earnableCoinsBonus = isOn ? 1 : 0;
        PlayerPrefs.SetInt("earnableCoinsBonus", earnableCoinsBonus);
    }

    /// <summary>
    /// The flag is stored as 1 or 0, and only exactly 1 counts as enabled.
    /// </summary>
    public static bool IsEarnableCoinsBonusEnabled() {
        return earnableCoinsBonus == 1;
    }

    public static void IncrementMenuTutorialStatus() {
        menuTutorialStatus++;
        PlayerPrefs.SetInt("menuTutorialStatus", menuTutorialStatus);
    }
    
    /// <summary>
    /// Quality-settings shadow distance captured in Start, so that SetShadowDistance can restore it
    /// when leaving AR; before Start it holds 0.
    /// </summary>
    private static float _shadowDistance;
    private void InitShadows() {
        _shadowDistance = QualitySettings.shadowDistance;
    }
    /// <summary>
    /// AR mode uses a fixed shadow distance of 4; otherwise the captured value is restored.
    /// </summary>
    public static void SetShadowDistance(bool ar) {
        if (ar) {
            QualitySettings.shadowDistance = 4f;
        } else {
            QualitySettings.shadowDistance = _shadowDistance;
        }
    }

    /// <summary>
    /// Logs Photon's player count every 5 seconds until the coroutine is stopped.
    /// </summary>
    private IEnumerator PlayerCountCheck() {
        while (true) {
            yield return new WaitForSeconds(5f);
            Util.LogFormat("{0} CONCURRENT USERS", PhotonNetwork.countOfPlayers);
        }
    }

    /// <summary>
    /// Starts the cloud save loop, captures shadow settings, subscribes to scene loads, ensures a
    /// player name exists and hides the AR button on unsupported devices. It then calls Save to
    /// record a baseline snapshot for later comparisons.
    /// </summary>
    void Start() {
        StartCoroutine(CloudSaveLoop());

        InitShadows();

        SceneManager.sceneLoaded += OnSceneLoaded;

        if (!PlayerPrefs.HasKey("playerName")) {
            PlayerPrefs.SetString("playerName", RandomName());
        }

        if (!ArSupportWrapper.Instance().ArIsSupported()) {
            DebugWindow.PrintMessage("Disabling AR!", Color.red);
            arModeButton.gameObject.SetActive(false);
        } else {
            DebugWindow.PrintMessage("Allowing AR!", Color.green);
        }

        AppAdvisory.social.LeaderboardManager.LEADERBOARDID = "LEADERBOARD_ID_PLACEHOLDER";

        Save();

        // The leaderboard is initialized once per run, since the flag is set after the first init
        // and later Starts skip it.
        if (!AppAdvisory.social.LeaderboardManager.LEADERBOARD_INIT_IS_INITIALIZED) {
            AppAdvisory.social.LeaderboardManager.Init();
        }

        AppAdvisory.social.LeaderboardManager.LEADERBOARD_INIT_IS_INITIALIZED = true;
    }

    /// <summary>
    /// A negative num spends coins, and only gains advance COINS missions. No lower bound is
    /// applied here.
    /// </summary>
    public static void GetCoins(int num) {
        numCoins += num;
        PlayerPrefs.SetInt("numCoins", numCoins);

        if (num > 0) {
            MissionsManager.Instance().ProgressMissions(MissionGoal.COINS, num);
        }
    }

    /// <summary>
    /// earnableCoins is floored at 0, while the limit grows only when num is positive. From 50/50,
    /// adding 10 gives 60/60, and then subtracting 70 gives 0/60.
    /// </summary>
    public static void AddEarnableCoins(int num) {
        earnableCoins += num;
        if (earnableCoins < 0) {
            earnableCoins = 0;
        }
        if (num > 0) {
            earnableCoinsLimit += num;
        }

        PlayerPrefs.SetInt("earnableCoins", earnableCoins);
        PlayerPrefs.SetInt("earnableCoinsLimit", earnableCoinsLimit);
    }

    /// <summary>
    /// Resets the earnable pool for a new event and clears the bonus flag. It returns early when
    /// the event id matches the stored one and either the call is not custom or the stored event
    /// was custom too. With event 7 stored as non-custom, a custom call for 7 still resets.
    /// </summary>
    public static void ResetEarnableCoins(int num, int eventId, bool customEvent) {
        if (eventId == earnableCoinsEventId && (!customEvent || customEvent == (PlayerPrefs.GetInt("currentEventIsCustom", 0) == 1))) {
            return;
        }
        earnableCoins = num;
        earnableCoinsLimit = earnableCoins;
        earnableCoinsEventId = eventId;
        earnableCoinsBonus = 0;

        PlayerPrefs.SetInt("earnableCoins", earnableCoins);
        PlayerPrefs.SetInt("earnableCoinsLimit", earnableCoins);
        PlayerPrefs.SetInt("earnableCoinsEventId", eventId);
        PlayerPrefs.SetInt("earnableCoinsBonus", earnableCoinsBonus);
        PlayerPrefs.SetInt("currentEventIsCustom", customEvent ? 1 : 0);
    }

    public static void GetGems(int num) {
        numGems += num;
        PlayerPrefs.SetInt("numGems", numGems);
    }

    /// <summary>
    /// Each upgrade adds one level and saves it without a cap; a value over 5 is clamped only when
    /// Awake next loads it.
    /// </summary>
    public static void UpgradeSpeed() {
        speedLevel++;
        PlayerPrefs.SetInt("speedLevel", speedLevel);
    }

    public static void UpgradeArmor() {
        armorLevel++;
        PlayerPrefs.SetInt("armorLevel", armorLevel);
    }

    public static void UpgradeAmmo() {
        ammoLevel++;
        PlayerPrefs.SetInt("ammoLevel", ammoLevel);
    }

    public static void UpgradeCoinMult() {
        coinMultLevel++;
        PlayerPrefs.SetInt("coinMultLevel", coinMultLevel);
    }

    public static void IncrementMatchRun() {
        matchesRun++;
        PlayerPrefs.SetInt("matchesRun", matchesRun);
    }

    /// <summary>
    /// Flushes PlayerPrefs to disk, then takes a snapshot of the cloud data and marks it dirty if
    /// it differs from the previous one. Call after changing progress so that CloudSaveLoop uploads
    /// it.
    /// </summary>
    public static void Save() {
        PlayerPrefs.Save();
        CloudSaveDataController.CloudGameData cloudGameData = new CloudSaveDataController.CloudGameData();
        cloudGameData.FillFromPlayerPrefs();
        if (!(cloudGameData.Equals(lastCloudGameData))) {
            isCloudSaveDirty = true;
            Util.LogFormat("SET CLOUD DATA DIRTY");
        }
        lastCloudGameData = cloudGameData;
    }

    /// <summary>
    /// Polls every 3 seconds, waits while a match runs, and uploads only when the data is dirty and
    /// the main menu has opened. The flag is cleared before the upload, so a Save during the upload
    /// marks the data dirty again for the next pass.
    /// </summary>
    private IEnumerator CloudSaveLoop() {
        while (true) {
            yield return new WaitForSeconds(3f);
            while (MatchManager.InGame()) {
                yield return new WaitForSeconds(3f);
            }
            if (isCloudSaveDirty && MenuStart.hasOpened) {
                isCloudSaveDirty = false;
                CloudSaveDataController.Instance.SaveDataToGoogleCloud();
            }
        }
    }

    /// <summary>
    /// Quitting, losing focus and pausing all call Save, so progress is flushed when the app leaves
    /// the foreground.
    /// </summary>
    void OnApplicationQuit() {
        Save();
    }

    void OnApplicationFocus(bool hasFocus) {
        if (!hasFocus) {
            Save();
        }
    }

    void OnApplicationPause(bool pauseStatus) {
        if (pauseStatus) {
            Save();
        }
    }

    /// <summary>
    /// Escape, which Android also reports for its back key, presses the active BackButton with the
    /// highest priority. On a tie the first button found wins, because the comparison is strict,
    /// and only one button is pressed per key release.
    /// </summary>
    void Update() {
        if (Input.GetKeyUp(KeyCode.Escape)) {
            BackButton highestPriorityButton = null;
            BackButton[] backButtons = FindObjectsOfType<BackButton>();
            foreach (BackButton backButton in backButtons) {
                if (backButton.gameObject.activeInHierarchy) {
                    if (highestPriorityButton == null || backButton.priority > highestPriorityButton.priority) {
                        highestPriorityButton = backButton;
                    }
                }    
            }
            if (highestPriorityButton != null) {
                highestPriorityButton.Press();
            }
        }
    }
    #endregion Application Life-cycle

    /// <summary>
    /// Each scene load resets the name generator before new bot names are drawn.
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
        ClearNameConstraints();
    }

    public static void ClearNameConstraints() {
        NameGenerator.Reset();
    }

    /// <summary>
    /// Bots get generated first and last names. The local player gets a localized prefix plus a
    /// zero-padded number from 000 to 999, so 7 becomes "007".
    /// </summary>
    public static string RandomName(bool bot = false) {
        if (bot) {
            string firstName, lastName;
            return NameGenerator.RandomName(out firstName, out lastName);
        } else {
            return string.Format("{0} {1}", Localizer.String("gr_138", false), UnityEngine.Random.Range(0, 1000).ToString("D3"));
        }
    }

    private static string lastProcessedUrl = string.Empty;

    public static bool ParseFriendInvite(out string friendId, out string displayName) {
        friendId = null;
        displayName = null;
        return false;
    }

    public static bool ParseLobbyInvite(out string lobbyId) {
        lobbyId = null;
        return false;
    }
}
