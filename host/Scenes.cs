// The game's scenes as the Unity project has them, one line an object: the menu, and a scene for
// each map (Level) that LevelManager loads. Children are named after the serialized fields they
// fill; what is not built here is filled by the engine as a blank placeholder.
using System;
using System.Linq;
using GoogleARCore.Examples.Common;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static class Scenes
{
    public const string Menu = "Menu";

    public static void Register()
    {
        Engine.RegisterScene(Menu, BuildMenu);
        foreach (Level level in new[] { Level.BLITZ, Level.INTRO, Level.MAP1 })
            Engine.RegisterScene(level.ToString(), BuildLevel);
        RegisterAr();
    }

    // AR mode: its scene (the device's camera, the gaze calibration, the world map shared over Photon,
    // the ARCore watchdog and its planes, the AR screen) and each player's ArClient.
    static void RegisterAr()
    {
        Engine.RegisterPrefab("ArClient", go => go.AddComponent<ArClient>());
        Engine.RegisterPrefab("TrackedPlane", go => go.AddComponent<DetectedPlaneVisualizer>());
        Engine.RegisterScene(Level.AR.ToString(), BuildAr);
    }

    static void BuildAr()
    {
        Camera arCamera = Add<Camera>("AR Camera");
        Engine.Set(Add<Camera>("CullingCamera").gameObject.AddComponent<ArCullingSetup>(), "arCamera", arCamera);
        ARCalibrationGuide guide = Engine.Set(Engine.Set(Add<ARCalibrationGuide>("ARCalibrationGuide"), "radius", 1f), "minSpacing", 1.5f);
        GameObject node = Child("nodeProto", guide.transform, false);
        Engine.Set(node.AddComponent<ARCalibrationNode>(), "maxAngle", 15f);
        node.AddComponent<Image>().fillAmount = 0f;
        NetworkedARManager map = Add<PhotonView>("NetworkedARManager").gameObject.AddComponent<NetworkedARManager>();
        Button transmit = Add<Button>("transmitButton", map.transform);
        transmit.onClick.AddListener(map.TransmitSerializedARWorldMap);
        transmit.gameObject.SetActive(false);
        Add<ArMatchManager>("ArMatchManager");
        Add<ArUIController>("ArUI");
        Engine.Set(Add<ARCoreController>("ARCoreController"), "TrackedPlanePrefab", Resources.Load<GameObject>("TrackedPlane"));
    }

    static void BuildMenu()
    {
        // What lasts through a match is on the objects that are kept when a level loads.
        GameController game = Add<GameController>("GameController");
        Engine.Set(Engine.Set(game, "globalWeaponRangeMultiplier", 1f), "globalWeaponSpeedMultiplier", 1f);
        Panel("cloudPrompt", game.transform, "cloudPromptText");
        Panel("cloudMessage", game.transform, "cloudMessageText");
        Engine.Set(game.gameObject.AddComponent<QualityControl>(), "qualityPresets", new[] {
            new QualityControl.QualityPreset { name = "Low", lowQualityCanopies = true, lowQualityShaders = true, noShadows = true },
            new QualityControl.QualityPreset { name = "Medium", lowQualityCanopies = true },
            new QualityControl.QualityPreset { name = "High" } });
        game.gameObject.AddComponent<AnalyticsManager>();
        game.gameObject.AddComponent<MissionsManager>();
        game.gameObject.AddComponent<TrophiesManager>();
        Add<NetworkManagerWiz>("NetworkManager").gameObject.AddComponent<LobbyManager>();
        Engine.Set(Add<SoundManager>("SoundManager"), "soundDict", Enum.GetValues(typeof(GameSound)).Cast<GameSound>()
            .Select(s => new SoundManager.GameSoundEntry { gameSound = s, soundClip = new AudioClip { name = s.ToString() } }).ToList());
        Add<EventManager>("EventManager");

        // The menus and the windows over them live under MenusManager, which is kept too.
        MenusManager menus = Add<MenusManager>("MenusManager");
        Transform ui = menus.transform;
        Add<Camera>("menuCamera", ui);
        Child("menuLight", ui);
        Child("arena", Add<MenuArena>("MenuArena", ui).transform);
        Add<CurrencyUI>("CurrencyUI", ui);
        Add<InfoAnimController>("InfoAnim", ui);
        Add<ArModeController>("ArModeController", ui);
        Child("window", Add<AlertWindow>("AlertWindow", ui).transform, false);
        Child("window", Add<ConfirmationWindow>("ConfirmationWindow", ui).transform, false);
        Child("panels", Add<TutorialPanels>("TutorialPanels", ui).transform, false);
        Transform overlay = Add<ConnectionOverlay>("ConnectionOverlay", ui).transform;
        foreach (string prompt in new[] { "loadingPrompt", "connectingPrompt", "joinFriendFailPrompt", "joinFailPrompt" })
            Child(prompt, overlay, false);
        Panel("prompt", Add<JoinGamePromptController>("JoinGamePrompt", ui).transform, "friendNameText");
        Engine.Set(Engine.Set(Add<Emailer>("Emailer", ui), "subject", "Support request"), "body", "Please describe the problem:");
        Child("prompt", Engine.Set(Add<RateUsPrompt>("RateUsPrompt", ui), "appStoreLinkAnd", GameController.GAME_URL).transform, false);
        Button solos = Add<Button>("SolosButton", Child("matchmakingPanelObj", ui, false).transform);
        solos.onClick.AddListener(() => GameController.SelectedGameType = GameType.SOLO);
        solos.gameObject.AddComponent<SolosButton>();
        MenuStart start = Add<MenuStart>("StartMenu", ui);
        Add<BestScoresUI>("BestScores", start.transform);
        Add<QuitBack>("QuitBack", start.transform);
        Add<ShowMenuArena>("ShowMenuArena", start.transform);
        Add<SharingUI>("ShareButton", start.transform);
        PromoButton promo = Add<Animation>("PromoButton", start.transform).gameObject.AddComponent<PromoButton>();
        Add<MeshRenderer>("objectToTexture", promo.transform);
        Child("widget", promo.transform, false);
        menus.menus = new Menu[] { start, SubMenu(ui, "CharacterMenu", MenuType.CHARACTER), SubMenu(ui, "FriendsMenu", MenuType.FRIENDS), SubMenu(ui, "MatchOverMenu", MenuType.MP_MATCH_OVER) };
    }

    /// <summary>A closed menu whose back button returns to the main menu.</summary>
    static Menu SubMenu(Transform ui, string name, MenuType type)
    {
        Menu menu = Add<Menu>(name, ui);
        menu.menuType = type;
        Button back = Add<Button>("Back", menu.transform);
        back.onClick.AddListener(() => MenusManager.Instance().OpenMenu(MenuType.START));
        back.gameObject.AddComponent<BackButton>().priority = 1;
        menu.gameObject.SetActive(false);
        return menu;
    }

    static void BuildLevel()
    {
        MatchManager match = Add<MatchManager>("MatchManager");
        Add<Text>("QuitGamePrompt", match.transform).gameObject.AddComponent<QuitGamePrompt>().gameObject.SetActive(false);
    }

    static T Add<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    static GameObject Child(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>A closed panel holding its text.</summary>
    static void Panel(string name, Transform parent, string text)
    {
        Add<Text>(text, Child(name, parent, false).transform);
    }
}
