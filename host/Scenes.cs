// The game's scenes as the Unity project has them, one line an object: the menu, and a scene for
// each map (Level) that LevelManager loads. Children are named after the serialized fields they
// fill; what is not built here is filled by the engine as a blank placeholder.
using System;
using System.Linq;
using GoogleARCore.Examples.Common;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

public static class Scenes
{
    public const string Menu = "Menu";

    public static void Register()
    {
        Engine.RegisterScene(Menu, BuildMenu);
        foreach (Level level in new[] { Level.BLITZ, Level.INTRO, Level.MAP1 })
            Engine.RegisterScene(level.ToString(), () => { BuildLevel(); BuildArena(level); BuildWanderLoop(); });
        RegisterMatchPrefabs();
        RegisterBots();
        RegisterPickupPrefabs();
        RegisterAr();
        RegisterCombat();
    }

    // AR mode: its scene (the device's camera, the gaze calibration, the world map shared over Photon,
    // the ARCore watchdog and its planes, the AR screen), which a match's map comes with in AR mode,
    // and each player's ArClient.
    static void RegisterAr()
    {
        Engine.RegisterPrefab("ArClient", go => go.AddComponent<ArClient>());
        Engine.RegisterPrefab("TrackedPlane", go => go.AddComponent<DetectedPlaneVisualizer>());
        Engine.RegisterScene(Level.AR.ToString(), BuildAr);
    }

    /// <summary>AR mode's parts, under its ArMatchManager, which takes them along when the room is left.</summary>
    static void BuildAr()
    {
        Transform ar = Add<ArMatchManager>("ArMatchManager").transform;
        // The device's camera, posed by the tracking device; it culls from above the table, so nothing on it is dropped.
        Camera arCamera = Add<ArCoreCameraScaler>("AR Camera", ar).gameObject.AddComponent<Camera>();
        arCamera.gameObject.AddComponent<DisableFrustumCulling>();
        Engine.Set(Add<Camera>("CullingCamera", ar).gameObject.AddComponent<ArCullingSetup>(), "arCamera", arCamera);
        ARCalibrationGuide guide = Engine.Set(Engine.Set(Add<ARCalibrationGuide>("ARCalibrationGuide", ar), "radius", 1f), "minSpacing", 1.5f);
        GameObject node = Child("nodeProto", guide.transform, false);
        Engine.Set(node.AddComponent<ARCalibrationNode>(), "maxAngle", 15f);
        node.AddComponent<Image>().fillAmount = 0f;
        NetworkedARManager map = Add<PhotonView>("NetworkedARManager", ar).gameObject.AddComponent<NetworkedARManager>();
        Button transmit = Add<Button>("transmitButton", map.transform);
        transmit.onClick.AddListener(map.TransmitSerializedARWorldMap);
        transmit.gameObject.SetActive(false);
        Add<Button>("readyButton", map.transform).onClick.AddListener(() => ArClient.mine.ToggleReady());
        Add<ArUIController>("ArUI", ar);
        Engine.Set(Add<ARCoreController>("ARCoreController", ar), "TrackedPlanePrefab", Resources.Load<GameObject>("TrackedPlane"));
    }

    /// <summary>The main menu's AR button: AR mode on, with its short shadows, then a quick match, hosted on AR's map.</summary>
    static void ArModeButton(GameController game, Transform start)
    {
        Button ar = Add<Button>("ArModeButton", start);
        ar.onClick.AddListener(() => { GameController.arMode = true; GameController.SetShadowDistance(true); NetworkManagerWiz.Instance().JoinRandomGame(); });
        Engine.Set(game, "arModeButton", ar.gameObject);
    }

    /// <summary>
    /// Combat: the impact effects and the laser's projectile that EffectsManager pools, the networked
    /// projectile, a dinosaur's body (the kinds' stats are the game's data) and its corpse, an emote;
    /// the players' attack parts: the swing's mask, the tracers' reach, the muzzle flash, the emotes.
    /// </summary>
    static void RegisterCombat()
    {
        foreach (var (name, sound) in new[] { ("HitImpact", GameSound.Gameplay_Impact), ("BiteImpact", GameSound.Gameplay_Bite),
            ("LaserImpact", GameSound.Gameplay_Impact), ("LaserExplosion", GameSound.Gameplay_Explosion) })
            Engine.RegisterPrefab(name, go => { go.AddComponent<ParticleSystem>(); go.AddComponent<ImpactEffect>().impactSound = sound; });
        Engine.RegisterPrefab("LaserShot", go =>
        {
            go.AddComponent<Rigidbody>();
            go.AddComponent<SphereCollider>().radius = 0.2f;
            go.AddComponent<ParticleSystem>();
            go.AddComponent<TrailRenderer>();
            Engine.Set(Engine.Set(Engine.Set(go.AddComponent<Projectile>(), "speed", 20f), "range", 15f), "areaOfEffectRadius", 2.5f);
            foreach (var (field, effect) in new[] { ("worldImpactEffect", E_EFFECTTYPE.LASER_IMPACT), ("playerImpactEffect", E_EFFECTTYPE.LASER_IMPACT),
                ("areaOfEffectWorldEffect", E_EFFECTTYPE.LASER_EXPLOSION), ("areaOfEffectPlayerEffect", E_EFFECTTYPE.LASER_IMPACT) })
                Engine.Set(go.GetComponent<Projectile>(), field, effect);
        });
        Engine.RegisterPrefab("NetworkedProjectile", go =>
        {
            go.AddComponent<PhotonView>();
            go.AddComponent<Rigidbody>();
            SphereCollider trigger = go.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.enabled = false;
            go.AddComponent<NetworkedProjectile>();
        });
        GameObject corpse = Engine.RegisterPrefab("DinoRagdoll", go =>
        {
            go.AddComponent<Rigidbody>();
            go.AddComponent<CapsuleCollider>().center = Vector3.up;
            go.AddComponent<RagdollSplash>();
            Add<SphereCollider>("bone", go.transform).gameObject.AddComponent<RagdollSplashTrigger>();
        });
        Engine.RegisterPrefab("Dinosaur", go =>
        {
            go.AddComponent<CapsuleCollider>().center = Vector3.up;
            go.AddComponent<Animator>();
            Engine.Set(go.AddComponent<BaseDinosaur>(), "ragdollPrefab", corpse);
        });
        Engine.RegisterPrefab("Emote", go => { go.AddComponent<ParticleSystem>(); go.AddComponent<EmoteEffect>().sound = GameSound.Gameplay_Emote; }).GetComponent<EmoteEffect>().duration = 1f;
        foreach (string prefab in new[] { "NetworkedPlayer", "AIPlayer" })
        {
            NetworkedPlayer player = Resources.Load<NetworkedPlayer>(prefab);
            FireEffect fire = player.GetComponentInChildren<FireEffect>();
            Engine.Set(fire, "meleeMask", (LayerMask)((1 << LayerMask.NameToLayer("Players")) | (1 << LayerMask.NameToLayer("Obstacles"))));
            fire.muzzleFlash = fire.gameObject.AddComponent<ParticleSystem>();
            foreach (var (tracer, range) in new[] { ("tracer_short", 8f), ("tracer_standard", 15f), ("tracer_long", 30f) })
                Engine.Set(fire.transform.Find(tracer).GetComponent<BulletTracer>(), "range", range);
            Engine.Set(player, "emoteEffects", new[] { Resources.Load<EmoteEffect>("Emote") });
        }
    }

    /// <summary>A map's effects (what EffectsManager pools, by type) and its dinosaurs, one of each kind, that players can mount.</summary>
    static void BuildCombat(Transform arena)
    {
        Engine.Set(GameObject.Find("EffectsManager").GetComponent<EffectsManager>(), "effectPrefabs", new[] {
            (E_EFFECTTYPE.PROJECTILE_LASERSHORT, "LaserShot"), (E_EFFECTTYPE.HIT_IMPACT, "HitImpact"), (E_EFFECTTYPE.BITE_IMPACT, "BiteImpact"),
            (E_EFFECTTYPE.LASER_IMPACT, "LaserImpact"), (E_EFFECTTYPE.LASER_EXPLOSION, "LaserExplosion") }
            .Select(e => new EffectsManager.EffectPrefab { type = e.Item1, prefab = Resources.Load<GameObject>(e.Item2) }).ToArray());
        WorldDinosaur.Type[] kinds = { WorldDinosaur.Type.RAPTOR, WorldDinosaur.Type.TRICERATOPS, WorldDinosaur.Type.TREX };
        for (int i = 0; i < kinds.Length; i++)
        {
            GameObject dino = new GameObject("Dinosaur") { layer = LayerMask.NameToLayer("Pickups") };
            dino.transform.SetParent(arena, false);
            dino.transform.localPosition = Quaternion.Euler(0f, i * 120f + 60f, 0f) * Vector3.forward * 20f;
            dino.AddComponent<PhotonView>();
            dino.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
            SphereCollider prompt = dino.AddComponent<SphereCollider>();
            prompt.isTrigger = true;
            prompt.radius = 3f;
            dino.AddComponent<CapsuleCollider>().center = Vector3.up;
            dino.AddComponent<Animator>();
            dino.AddComponent<WorldDinosaur>().dinoType = kinds[i];
        }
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
        SoundManager sound = Engine.Set(Add<SoundManager>("SoundManager"), "soundDict", Enum.GetValues(typeof(GameSound)).Cast<GameSound>()
            .Select(s => new SoundManager.GameSoundEntry { gameSound = s, soundClip = new AudioClip { name = s.ToString() } }).ToList());
        // In a match, sounds fade from full within 10 m of the followed player to nothing past 40 m.
        Engine.Set(Engine.Set(sound, "attenuationFalloffStart", 10f), "attenuationFalloffEnd", 40f);
        Engine.Set(sound, "attenuationFalloffCurve", new AnimationCurve { keys = new[] { new Keyframe { value = 1f, outTangent = -1f }, new Keyframe { time = 1f, inTangent = -1f } } });
        // The menus' music and the match's wind loop play, at 0.30, through one source.
        AudioSource music = Add<AudioSource>("menuMusic", sound.transform);
        music.loop = true;
        music.volume = 0.30f;
        Engine.Set(Engine.Set(sound, "music", new AudioClip { name = "music" }), "wind", new AudioClip { name = "wind" });
        Add<EventManager>("EventManager");

        // The menus and the windows over them live under MenusManager, which is kept too.
        MenusManager menus = Add<MenusManager>("MenusManager");
        Transform ui = menus.transform;
        Add<Camera>("menuCamera", ui);
        Add<Light>("menuLight", ui).gameObject.AddComponent<DisableLightCulling>();
        // The UI's event system lasts through a match; its drag threshold follows the screen's size.
        Add<EventSystem>("EventSystem").gameObject.AddComponent<DragThreshholdSetter>().gameObject.AddComponent<DontDestroy>();
        Child("arena", Add<MenuArena>("MenuArena", ui).transform);
        Add<CurrencyUI>("CurrencyUI", ui);
        Add<InfoAnimController>("InfoAnim", ui);
        Add<ArModeController>("ArModeController", ui);
        Child("window", Add<AlertWindow>("AlertWindow", ui).transform, false);
        Child("window", Add<ConfirmationWindow>("ConfirmationWindow", ui).transform, false);
        TutorialPanels tutorial = Add<TutorialPanels>("TutorialPanels", ui);
        Add<Button>("Close", Child("panels", tutorial.transform, false).transform).onClick.AddListener(tutorial.CloseTutorialPanels);
        Transform overlay = Add<ConnectionOverlay>("ConnectionOverlay", ui).transform;
        foreach (string prompt in new[] { "loadingPrompt", "connectingPrompt", "joinFriendFailPrompt", "joinFailPrompt" })
            Child(prompt, overlay, false);
        // The connecting prompt's dot pulses; a failure to join hides after three seconds.
        Add<dotPulse>("dot", overlay.Find("connectingPrompt"));
        foreach (string failure in new[] { "joinFriendFailPrompt", "joinFailPrompt" })
            Engine.Set(overlay.Find(failure).gameObject.AddComponent<HideAfter>(), "after", 3f);
        Panel("prompt", Add<JoinGamePromptController>("JoinGamePrompt", ui).transform, "friendNameText");
        Engine.Set(Engine.Set(Add<Emailer>("Emailer", ui), "subject", "Support request"), "body", "Please describe the problem:");
        RateUsPrompt rate = Engine.Set(Add<RateUsPrompt>("RateUsPrompt", ui), "appStoreLinkAnd", GameController.GAME_URL);
        Transform ratePrompt = Child("prompt", rate.transform, false).transform;
        Add<Button>("Yes", ratePrompt).onClick.AddListener(rate.PressedYes);
        Add<Button>("No", ratePrompt).onClick.AddListener(rate.PressedNo);
        MenuStart start = Add<MenuStart>("StartMenu", ui);
        Add<Button>("PlayButton", start.transform).onClick.AddListener(menus.OpenMatchmakingMenu);
        Add<Button>("CharactersButton", start.transform).onClick.AddListener(() => { menus.PrepareCharacterMenuTransition(); menus.TransitionFromStartMenu(); });
        Add<Button>("FriendsButton", start.transform).onClick.AddListener(() => { menus.PrepareFriendsMenuTransition(); menus.TransitionFromStartMenu(); });
        // The coins this event can still give pulse between white and gold.
        Engine.Set(Engine.Set(Engine.Set(Add<Text>("earnableCoinsText", start.transform).gameObject.AddComponent<SinColor>(), "colorA", Color.white), "colorB", Color.yellow), "speed", 4f);
        ArModeButton(game, start.transform);
        MatchmakingPanel(ui);
        Add<BestScoresUI>("BestScores", start.transform);
        Add<QuitBack>("QuitBack", start.transform);
        Add<ShowMenuArena>("ShowMenuArena", start.transform);
        Add<SharingUI>("ShareButton", start.transform);
        PromoButton promo = Add<Animation>("PromoButton", start.transform).gameObject.AddComponent<PromoButton>();
        promo.gameObject.AddComponent<Button>().onClick.AddListener(promo.OnClick);
        Add<MeshRenderer>("objectToTexture", promo.transform);
        Child("widget", promo.transform, false);
        BuildStore(ui);
        menus.menus = new Menu[] { start, CharacterMenu(ui), FriendsMenu(ui), MatchOverMenu(ui) };
    }

    /// <summary>
    /// The match-over menu, awake from the start and showing its first child when open: the results
    /// (their texts are the menu's blank placeholders), the loot box that banks the prize coins when it
    /// closes, the coins' and the rewarded ad's animator, the trophies, play again and the picture
    /// button; then the two snapshot rigs (kept) that picture the best result, for this menu and for
    /// sharing from the main menu and the character menu's shares window.
    /// </summary>
    static Menu MatchOverMenu(Transform ui)
    {
        MenuMatchOverMP menu = SubMenu<MenuMatchOverMP>(ui, "MatchOverMenu", MenuType.MP_MATCH_OVER);
        menu.staysAwake = true;
        Transform m = Child("content", menu.transform, false).transform;
        menu.transform.Find("Back").SetParent(m, false); // content is now its first child
        menu.gameObject.SetActive(true);
        Add<LootBoxMenuController>("lootBox", m);
        Add<AfterMatchCoins>("coins", Child("resultsPanel_NORMAL", m).transform);
        Child("trophyBodyParent", m);
        Animator dm = Engine.AnimationEvent(Add<Animator>("dmAnimator", m), "GetCoins", "DoCoinUIUpdate");
        Engine.Set(dm.gameObject.AddComponent<DoResultsShim>(), "menu", menu);
        Transform buttons = Child("continueButtons", dm.transform, false).transform;
        Add<Button>("Continue", buttons).onClick.AddListener(() => MenusManager.Instance().OpenMenu(MenuType.START));
        Button again = Add<Button>("PlayAgain", buttons);
        again.onClick.AddListener(() => menu.PlayAgain(""));
        Engine.Set(menu, "playAgainButtons", new[] { again });
        Transform ad = Child("rewardedAdButton", dm.transform, false).transform;
        Add<Button>("WatchAd", ad).onClick.AddListener(menu.WatchAdPressed);
        Add<Button>("NoThanks", ad).onClick.AddListener(menu.NoThanksPressed);
        Transform trophy = Child("trophy", dm.transform).transform;
        trophy.gameObject.AddComponent<DisableShimForAnim>();
        Add<Button>("TrophyPrize", trophy).onClick.AddListener(menu.TrophyPrizeAccepted);
        foreach (string art in new[] { "trophies", "trophyTitles", "topBands", "midBands", "bottomBands" })
            Engine.Set(menu, art, TrophiesManager.targetXP.Select(xp => Child(art, trophy, false)).ToArray());
        Animator picture = Add<Animator>("pictureButton", m);
        Add<Button>("Share", picture.transform).onClick.AddListener(() => HighScoreSnapshot.Instance().Share());
        GameObject photo = Child("snapshotRenderer", picture.transform, false);

        GameObject shares = ui.Find("CharacterMenu/CharacterSelectButtons/sharesWindow").gameObject;
        Add<SharesCount>("SharesCount", shares.transform);
        HighScoreSnapshot best = SnapshotRig<HighScoreSnapshot, SnapshotCamera>(shares);
        Engine.Set(Engine.Set(best, "mmo", menu), "snapshotRenderers", new[] { photo.AddComponent<MeshRenderer>() });
        ShareSnapshot share = SnapshotRig<ShareSnapshot, SnapshotShareCamera>(shares);
        Add<Button>("Share", shares.transform).onClick.AddListener(share.Share);
        ui.Find("StartMenu/ShareButton").gameObject.AddComponent<Button>().onClick.AddListener(share.Share);
        return menu;
    }

    /// <summary>A snapshot's rig: its camera (rendered on demand), the body's place and a light.</summary>
    static T SnapshotRig<T, TCamera>(GameObject sharesWindow) where T : Snapshot where TCamera : MonoBehaviour
    {
        T rig = Add<T>(typeof(T).Name);
        Camera camera = Add<Camera>("camera", rig.transform);
        camera.enabled = false;
        camera.gameObject.AddComponent<TCamera>();
        Child("bodyParent", rig.transform);
        Add<Light>("light", rig.transform);
        return Engine.Set(rig, "sharesWindow", sharesWindow);
    }

    /// <summary>
    /// The character menu: the wheel of characters (kept with the menus, as purchases reach it) and its
    /// unlock buttons, the character list, the clothing collection and the social prize; the menu soldier
    /// and the catalogue's factory stand beside the menus.
    /// </summary>
    static Menu CharacterMenu(Transform ui)
    {
        Add<SoldierStand>("SoldierStand");
        Add<CharacterWheel>("CharacterWheel", ui);
        MenuCharacter menu = SubMenu<MenuCharacter>(ui, "CharacterMenu", MenuType.CHARACTER);
        Transform m = menu.transform;
        CharacterSelectButtons select = Add<CharacterSelectButtons>("CharacterSelectButtons", m);
        Add<Text>("nameText", select.transform);
        Button[] buttons = { Add<Image>("button0", select.transform).gameObject.AddComponent<Button>(), Add<Image>("button1", select.transform).gameObject.AddComponent<Button>() };
        for (int i = 0; i < 2; i++) { int d = i; buttons[i].onClick.AddListener(() => select.ButtonPressed(d)); }
        Engine.Set(Engine.Set(select, "buttons", buttons.Select(b => b.gameObject).ToArray()), "buttonImages", buttons.Select(b => b.GetComponent<Image>()).ToArray());
        Engine.Set(select, "buttonTexts", buttons.Select(b => Add<Text>("text", b.transform)).ToArray());
        Engine.Set(Engine.Set(select, "gemImages", buttons.Select(b => Child("gem", b.transform)).ToArray()), "vidImages", buttons.Select(b => Child("vid", b.transform)).ToArray());
        GameObject insta = Child("instaSubWindow", select.transform, false);
        Child("sharesWindow", select.transform, false);
        GameObject diamond = Child("diamondMemWindow", select.transform, false);
        Add<Button>("Subscribe", diamond.transform).onClick.AddListener(() => Purchaser.Instance().BuySubscription());
        Add<Button>("Close", diamond.transform).onClick.AddListener(() => diamond.SetActive(false));
        Add<Button>("diamondButton", select.transform).onClick.AddListener(() => diamond.SetActive(true));
        // Battle takes the chosen character back to the main menu's matchmaking.
        Add<Button>("battleButton", select.transform).onClick.AddListener(() => { MenusManager.Instance().OpenMenu(MenuType.START); MenusManager.Instance().OpenMatchmakingMenu(); });
        Add<Button>("Previous", m).onClick.AddListener(() => CharacterWheel.Instance.Turn(-1));
        Add<Button>("Next", m).onClick.AddListener(() => CharacterWheel.Instance.Turn(1));
        Add<Button>("videoButton", m).onClick.AddListener(() => AdController.Instance().ShowRewardedVideoAd(AdController.RewardID.COINS_20));
        SocialPrize social = Engine.Set(Add<SocialPrize>("SocialPrize", m), "instaWindow", insta);
        Add<Button>("Follow", insta.transform).onClick.AddListener(social.OpenInstagramForPrize);

        CharacterPanel characters = Add<CharacterPanel>("CharacterPanel", m);
        Add<RectTransform>("scrollRect", characters.transform).gameObject.AddComponent<ScrollRect>();
        Add<Image>("loadingBar", characters.transform);
        Add<Button>("dismissButton", characters.transform).onClick.AddListener(() => characters.gameObject.SetActive(false));
        CharacterPanelEntry character = Add<CharacterPanelEntry>("entryProto", Child("entryParent", characters.transform).transform);
        Add<Image>("mainImage", character.transform);
        character.gameObject.AddComponent<Button>().onClick.AddListener(character.OnButtonPressed);
        characters.gameObject.SetActive(false);
        Add<Button>("CharactersButton", m).onClick.AddListener(() => characters.gameObject.SetActive(true));

        ClothingPanel clothing = Add<ClothingPanel>("ClothingPanel", m);
        RectTransform view = Add<RectTransform>("scrollRect", clothing.transform);
        view.gameObject.AddComponent<ScrollRect>();
        ClothingPanelEntry entry = Add<ClothingPanelEntry>("entryProto", Child("entryParent", clothing.transform).transform);
        Add<Image>("mainImage", entry.transform);
        Add<Image>("LockIcon", Child("lockObject", entry.transform).transform);
        Transform center = Add<RectTransform>("centerTransform", entry.transform);
        Add<RectTransform>("clothingParentTransform", center);
        Add<RectTransform>("scalerTransform", center);
        foreach (string locked in new[] { "locked_facebook", "locked_twitter", "locked_rate", "locked_youtube", "locked_share" })
            Child(locked, entry.transform, false);
        Engine.Set(Engine.Set(entry, "scrollRect", view), "rarityColors", new Color[] { Color.white, new Color(0.3f, 0.8f, 0.3f), new Color(0.3f, 0.5f, 1f) });
        clothing.gameObject.SetActive(false);
        Add<Button>("ClothingButton", m).onClick.AddListener(() => clothing.gameObject.SetActive(true));
        return menu;
    }

    /// <summary>The store (Purchaser, kept, its window closed) and the ads (AdController, kept) with the
    /// windows their purchases and rewards reach; the item factory (kept) makes the bonus gun.</summary>
    static void BuildStore(Transform ui)
    {
        Engine.Set(Engine.Set(Add<PrefabFactory>("PrefabFactory"), "dontDestroyOnLoad", true), "pickupUIPrefab", Resources.Load<AmmoPickupUI>("AmmoPickupUI"));
        Purchaser store = Add<Purchaser>("Purchaser");
        Transform coins = Child("coinGroup", Child("canvas", store.transform, false).transform).transform;
        foreach (string price in new[] { "coins1Text", "beastPackPrice", "heroPackPrice", "noAdsPrice" })
            Add<Text>(price, coins);
        Transform offer = Child("noAdsHeroOfferWindow", store.transform, false).transform;
        store.noAdsHeroPrice = new[] { Add<Text>("noAdsHeroPrice", coins), Add<Text>("noAdsHeroPrice", offer) };
        foreach (var (name, press) in new (string, UnityAction)[] { ("BuyGems", store.BuyGemsPack), ("BuyBeastPack", store.BuyBeastPack),
            ("BuySurvivorPack", store.BuySurvivorPack), ("noAdsHeroStoreButton", store.BuyNoAdsAndHeroPack), ("noAdsStoreButton", store.BuyNoAds), ("Close", store.Dismiss) })
            Add<Button>(name, coins).onClick.AddListener(press);
        coins.Find("noAdsStoreButton").gameObject.AddComponent<HideAdUI>();
        SettingsWindow(ui);
        GameObject confirmation = GameObject.Find("ConfirmationWindow").transform.Find("window").gameObject;
        Add<Button>("OK", confirmation.transform).onClick.AddListener(() => confirmation.SetActive(false));

        Transform ads = Add<AdController>("AdController").transform;
        Child("specialOfferWindow", ads, false);
        Transform lootBox = Add<LootBox>("LootBox", ui).transform;
        Child("spinButton", lootBox, false);
        Child("videoButton", Add<DailyPrize>("DailyPrize", ui).transform);
        // The windows that offer a reward for a rewarded video, each with its button.
        foreach (var (window, reward) in new[] { (Add<WatchAgainMenu>("WatchAgainMenu", ui).transform, AdController.RewardID.FREE_GEMS),
            (lootBox, AdController.RewardID.RE_SPIN), (Add<RewardBox>("RewardBox", ui).transform, AdController.RewardID.PRIZE_BOX_COINS),
            (Child("window", Add<PerkPrompt>("PerkPrompt", ui).transform).transform, AdController.RewardID.POWER_UP), (Child("newEventWindow", ads).transform, AdController.RewardID.MORE_BATTLE_COINS) })
            Add<Button>(reward == AdController.RewardID.RE_SPIN ? "reSpinButton" : "videoButton", window).onClick.AddListener(() => AdController.Instance().ShowRewardedVideoAd(reward));
    }

    /// <summary>
    /// The settings window (closed), which the main menu's Settings button opens showing each setting as
    /// it stands and its Close button (the back key's while it is open) closes: the game invites and aim
    /// assist toggles, whose check marks show the value each press sets; the cloud backup and restore,
    /// with the cloud prompt's Accept and Cancel and the message's OK; the support mail; the studio's
    /// social pages.
    /// </summary>
    static void SettingsWindow(Transform ui)
    {
        SettingsMenu settings = Add<SettingsMenu>("SettingsMenu", ui);
        Transform w = settings.transform;
        GameObject invites = Toggle(w, "InvitesToggle", GameController.ToggleInvites);
        GameObject aimAssist = Toggle(w, "AimAssistToggle", GameController.ToggleAimAssist);
        Add<Button>("SettingsButton", ui.Find("StartMenu")).onClick.AddListener(() =>
        {
            invites.SetActive(GameController.gameInvites);
            aimAssist.SetActive(GameController.aimAssist);
            settings.gameObject.SetActive(true);
        });
        Button close = Add<Button>("Close", w);
        close.onClick.AddListener(() => settings.gameObject.SetActive(false));
        close.gameObject.AddComponent<BackButton>().priority = 2;
        GameController game = GameObject.Find("GameController").GetComponent<GameController>();
        Transform prompt = game.transform.Find("cloudPrompt"), message = game.transform.Find("cloudMessage");
        SocialPrize social = Engine.Set(Engine.Set(Add<SocialPrize>("SocialPrize", w), "urlDiscord", "https://discord.gg/example_studio"), "urlReddit", "https://www.reddit.com/r/example_studio/");
        foreach (var (parent, name, press) in new (Transform, string, UnityAction)[] { (w, "BackupButton", game.OnBackupUnlockablesPressed),
            (w, "RestoreButton", game.OnRestoreUnlockablesPressed), (prompt, "Accept", game.OnCloudPromptAccept), (prompt, "Cancel", game.OnCloudPromptCancel),
            (message, "OK", game.OnCloudPromptCancel), (w, "SupportButton", ui.Find("Emailer").GetComponent<Emailer>().SendEmail),
            (w, "FacebookButton", social.OpenFacebook), (w, "TwitterButton", social.OpenTwitter), (w, "YoutubeButton", social.OpenYoutube),
            (w, "DiscordButton", social.OpenDiscord), (w, "RedditButton", social.OpenReddit), (w, "InstagramButton", social.OpenInstagram) })
            Add<Button>(name, parent).onClick.AddListener(press);
        // The cloud prompt asks a player who is not signed in to sign in: its background and its sign-in button.
        prompt.gameObject.AddComponent<SignInBG>();
        prompt.Find("Accept").gameObject.AddComponent<SignInButton>();
        settings.gameObject.SetActive(false);
    }

    /// <summary>A setting's toggle: a press flips it, and its check mark shows the new value.</summary>
    static GameObject Toggle(Transform parent, string name, Func<bool> toggle)
    {
        Button button = Add<Button>(name, parent);
        GameObject check = Child("Checkmark", button.transform);
        button.onClick.AddListener(() => check.SetActive(toggle()));
        return check;
    }

    /// <summary>
    /// The friends menu: an entry for each friend, with the friend's name and status, and a button that
    /// invites a friend; and the join prompt's Join and Close.
    /// </summary>
    static Menu FriendsMenu(Transform ui)
    {
        FriendsMenu menu = SubMenu<FriendsMenu>(ui, "FriendsMenu", MenuType.FRIENDS);
        Add<Text>("entryProto", Child("entryParent", menu.transform).transform).gameObject.SetActive(false);
        Add<Button>("InviteButton", menu.transform).onClick.AddListener(() => NetworkManagerWiz.Instance().InviteFriend());
        JoinGamePromptController join = ui.Find("JoinGamePrompt").GetComponent<JoinGamePromptController>();
        Add<Button>("Join", join.transform.Find("prompt")).onClick.AddListener(join.Join);
        Add<Button>("Close", join.transform.Find("prompt")).onClick.AddListener(join.Close);
        return menu;
    }

    /// <summary>
    /// The matchmaking panel that Play opens: a quick match of each game type (SOLO pressed by itself
    /// when team modes are off), a private game, and its back button, which closes it.
    /// </summary>
    static void MatchmakingPanel(Transform ui)
    {
        GameObject panel = Child("matchmakingPanelObj", ui, false);
        foreach (GameType type in new[] { GameType.SOLO, GameType.DUO, GameType.SQUAD })
            Add<Button>(type + "Button", panel.transform).onClick.AddListener(() =>
            {
                panel.SetActive(false);
                GameController.SelectedGameType = type;
                NetworkManagerWiz.Instance().JoinRandomGame();
            });
        panel.transform.Find("SOLOButton").gameObject.AddComponent<SolosButton>();
        Add<Button>("PrivateGameButton", panel.transform).onClick.AddListener(() => { panel.SetActive(false); NetworkManagerWiz.Instance().CreateGame(true); });
        Button back = Add<Button>("Back", panel.transform);
        back.onClick.AddListener(() => panel.SetActive(false));
        back.gameObject.AddComponent<BackButton>().priority = 2;
    }

    /// <summary>A closed menu whose back button returns to the main menu.</summary>
    static T SubMenu<T>(Transform ui, string name, MenuType type) where T : Menu
    {
        T menu = Add<T>(name, ui);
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
        match.gameObject.AddComponent<PhotonView>();
        Add<Text>("QuitGamePrompt", match.transform).gameObject.AddComponent<QuitGamePrompt>().gameObject.SetActive(false);
        if (GameController.arMode) BuildAr();
    }

    /// <summary>What a map holds for a match: the arena and its spawn points, the match's services, the camera and the HUD.</summary>
    static void BuildArena(Level level)
    {
        Arena arena = Add<Arena>("Arena");
        arena.gameObject.AddComponent<PhotonView>();
        Engine.Set(arena, "spawnPoints", Enumerable.Range(0, 18).Select(i => Child("SpawnPoint", arena.transform).transform).ToArray());
        for (int i = 0; i < 18; i++)
            arena.transform.GetChild(i).localPosition = Quaternion.Euler(0f, i * 20f, 0f) * Vector3.forward * 40f;
        Add<NetworkController>("NetworkController").gameObject.AddComponent<PhotonView>();
        Engine.Set(Add<PrefabFactory>("PrefabFactory"), "pickupUIPrefab", Resources.Load<AmmoPickupUI>("AmmoPickupUI"));
        Add<EffectsManager>("EffectsManager");
        Add<ZoneController>("Zone");
        // The zone's wall: its texture scrolls, and repeats along the wall as the wall grows.
        Transform wall = Add<PlayAreaWall>("PlayAreaWall").transform;
        Engine.Set(Add<MeshRenderer>("wallMesh", wall).gameObject.AddComponent<AnimatedTexture>(), "scaleObject", wall);
        Add<FootstepController>("FootstepController");
        Add<VisibilityController>("VisibilityController");
        Add<InputManager>("InputManager");
        Add<PlayerIndicators>("PlayerIndicators");
        Add<ArenaUIController>("ArenaUIController");
        Camera camera = Add<Camera>("MainCamera", Add<FollowPlayer>("MainCameraTarget").transform);
        camera.transform.localPosition = new Vector3(0f, 15f, -9f);
        camera.transform.localRotation = Quaternion.Euler(60f, 0f, 0f);
        Child("cameraChild", camera.transform);
        Transform ui = Add<UIManager>("UIManager").transform;
        Child("miniMap", ui, false);
        Child("coverScreen", ui, false);
        Add<NetworkGUIManager>("NetworkGUIManager", ui);
        Add<Arrow>("Arrow", ui);
        BuildPickupsAndHud(arena.transform, ui.GetComponent<UIManager>());
        if (level == Level.INTRO)
        {
            Add<TutorialManager>("TutorialManager");
            // A hologram of an enemy stands beside the tutorial's loot.
            HologramEnemy hologram = Add<HologramEnemy>("HologramEnemy", arena.transform);
            hologram.transform.localPosition = Vector3.forward * 30f;
            Engine.Set(Engine.Set(hologram, "spawnEffect", Resources.Load<GameObject>("HitImpact")), "dieEffect", Resources.Load<GameObject>("LaserExplosion"));
            Engine.Set(Engine.Set(hologram, "spawnSound", new AudioClip { name = "HologramSpawn" }), "dieSound", new AudioClip { name = "HologramDie" });
        }
        BuildCombat(arena.transform);
    }

    /// <summary>What PhotonNetwork.Instantiate makes in a match.</summary>
    static void RegisterMatchPrefabs()
    {
        Engine.RegisterPrefab("NetworkedPlayer", Player<NetworkedPlayer>);
    }

    /// <summary>
    /// The pickups (PickupPool's, the crates, the drops a player leaves): a blank model, and on the
    /// Pickups layer a trigger that players walk into and a solid part that the overlap queries of
    /// players and bots find; and the "+N" indicator shown where something is picked up.
    /// </summary>
    static void RegisterPickupPrefabs()
    {
        Engine.RegisterPrefab("AmmoPickup", go =>
        {
            AmmoPickup ammo = Pickup<AmmoPickup, AmmoPickupTrigger>(go, "smgAmmo", "shotgunAmmo", "rifleAmmo");
            Engine.Set(go.GetComponentInChildren<AmmoPickupTrigger>(), "ammoPickup", ammo);
        });
        Engine.RegisterPrefab("WeaponPickup", go => Child("gunParent", Pickup<WeaponPickup, WorldPickupTrigger>(go).transform));
        Engine.RegisterPrefab("ClothingPickup", go => Child("clothingParent", Pickup<ClothingPickup, WorldPickupTrigger>(go).transform));
        Engine.RegisterPrefab("HealthPickup", go => Add<MeshRenderer>("model", Pickup<HealthPickup, WorldPickupTrigger>(go).transform));
        Engine.RegisterPrefab("CratePickup", go => Add<MeshRenderer>("model", Pickup<CratePickup, WorldPickupTrigger>(go).transform));
        Engine.RegisterPrefab("AmmoPickupUI", go =>
        {
            go.AddComponent<Animator>();
            foreach (string icon in new[] { "health", "grenade", "smg", "shotgun", "rifle" })
                Add<Text>("amount", Child(icon, go.transform).transform);
            go.AddComponent<AmmoPickupUI>();
        });
    }

    static T Pickup<T, TTrigger>(GameObject go, params string[] children) where T : WorldPickup where TTrigger : WorldPickupTrigger
    {
        go.AddComponent<PhotonView>();
        foreach (string child in children)
            Add<MeshRenderer>(child, go.transform);
        TTrigger trigger = Add<TTrigger>("pickupTrigger", go.transform);
        trigger.gameObject.layer = LayerMask.NameToLayer("Pickups");
        trigger.gameObject.AddComponent<SphereCollider>().isTrigger = true;
        trigger.gameObject.AddComponent<BoxCollider>();
        trigger.gameObject.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The match's pickups and HUD: the pool the master makes pickups from; the map's loot (a weapon and
    /// a piece of armour at four places near its edge, filled by the master as the match opens); the weapon
    /// slots (their buttons, in the HUD's order, take the gun in hand), the armour and health slots,
    /// each taking the pickup it compares; the prompt to mount a dino; the teammates' edge markers.
    /// </summary>
    static void BuildPickupsAndHud(Transform arena, UIManager ui)
    {
        Add<PickupPool>("PickupPool");
        for (int i = 0; i < 4; i++)
            foreach (var (loot, angle) in new[] { ("WeaponPickup", 8f), ("ClothingPickup", -8f) })
                UnityEngine.Object.Instantiate(Resources.Load<GameObject>(loot), Quaternion.Euler(0f, i * 90f + angle, 0f) * Vector3.forward * 34f, Quaternion.identity, arena);
        Transform hud = Child("slots", ui.transform).transform;
        Weapon.Type[] hudOrder = { Weapon.Type.MELEE, Weapon.Type.LIGHT, Weapon.Type.HEAVY, Weapon.Type.MEDIUM };
        var weaponSlots = new WeaponSlot[hudOrder.Length];
        for (int i = 0; i < hudOrder.Length; i++)
        {
            int button = i;
            WeaponSlot slot = weaponSlots[(int)hudOrder[i]] = Add<WeaponSlot>(hudOrder[i] + "Slot", hud);
            slot.gameObject.AddComponent<Button>().onClick.AddListener(() => ui.GunButtonPressed(button));
            Add<Button>("compare", slot.transform).onClick.AddListener(() => slot.SelectComparedWeapon(slot.currentComparisonPickup));
            // The bonus ammo's "+" flashes when the bonus comes.
            Add<Text>("ammoText_plus", slot.transform).gameObject.AddComponent<HighlightFlash>();
        }
        var clothingSlots = new ClothingSlot[(int)Clothing.Type.SHIRT];
        for (int i = 0; i < clothingSlots.Length; i++)
        {
            ClothingSlot slot = clothingSlots[i] = Add<ClothingSlot>((Clothing.Type)i + "Slot", hud);
            Add<Button>("compare", slot.transform).onClick.AddListener(() => slot.SelectComparedClothing(slot.currentComparisonPickup));
        }
        HealthSlot health = Add<HealthSlot>("healthSlot", hud);
        health.gameObject.AddComponent<Button>().onClick.AddListener(health.UseHealth);
        Add<Button>("compare", health.transform).onClick.AddListener(() => health.SelectComparedHealthPickup(health.currentComparisonPickup));
        Add<Text>("healthPacksText", health.transform);
        Child("weaponHighlight", hud);
        Button dino = Add<Button>("dinoPrompt", hud);
        dino.onClick.AddListener(ui.DinoPromptPressed);
        dino.gameObject.SetActive(false);
        DismountAndEmoteButtons(hud);
        Engine.Set(Engine.Set(Engine.Set(ui, "weaponSlots", weaponSlots), "clothingSlots", clothingSlots), "teammateColors", new[] { Color.green, Color.cyan, Color.yellow, Color.red });
        RectTransform canvas = Add<RectTransform>("EdgeMarkers", ui.transform);
        canvas.gameObject.AddComponent<Canvas>();
        Engine.Set(canvas.gameObject.AddComponent<EdgeMarkerController>(), "markers", Enumerable.Range(0, 4).Select(i =>
        {
            Image marker = Add<Image>("marker", canvas);
            marker.gameObject.SetActive(false);
            return marker.gameObject.AddComponent<EdgeMarker>();
        }).ToArray());
    }

    /// <summary>The HUD's dismount button (the local rider gets off its dino) and emote button (the local player plays its selected emote).</summary>
    static void DismountAndEmoteButtons(Transform hud)
    {
        Add<Button>("dismountButton", hud).onClick.AddListener(() => NetworkedPlayer.myPlayer.DoDinoDismount());
        Add<Button>("emoteButton", hud).onClick.AddListener(() => NetworkedPlayer.myPlayer.photonView.RPC("DoEmote", PhotonTargets.All, GameController.selectedEmoteType));
    }

    static void Player<T>(GameObject go) where T : NetworkedPlayer
    {
        go.layer = LayerMask.NameToLayer("Players");
        go.AddComponent<PhotonView>();
        NetworkedPlayer player = go.AddComponent<T>();
        Engine.Set(Engine.Set(player, "grenadeTargetMask", (LayerMask)(1 << go.layer)), "aimAssistBlockMask", (LayerMask)(1 << LayerMask.NameToLayer("Obstacles")));
        go.AddComponent<CapsuleCollider>().center = Vector3.up;
        go.AddComponent<SphereCollider>().isTrigger = true;
        go.AddComponent<NavMeshObstacle>();
        Add<HealthBar>("healthBar", go.transform).gameObject.AddComponent<FaceCamera>();
        FireEffect fire = Engine.Set(Add<FireEffect>("fireEffect", go.transform), "shooter", player);
        foreach (string tracer in new[] { "tracer_standard", "tracer_short", "tracer_long" })
            Engine.Set(fire, tracer, Engine.Set(Add<BulletTracer>(tracer, fire.transform), "shooter", player));
    }

    /// <summary>
    /// The bots: a player driven by its AIController on a NavMeshAgent, which sees players and pickups
    /// on their layers; a map's wander loop (outer nodes, and inner ones inside the last zone).
    /// </summary>
    static void RegisterBots()
    {
        Engine.RegisterPrefab("AIPlayer", go =>
        {
            Player<AIPlayer>(go);
            go.AddComponent<NavMeshAgent>();
            Engine.Set(Engine.Set(go.AddComponent<AIController>(), "targetMask", (LayerMask)(1 << go.layer)), "pickupsMask", (LayerMask)(1 << LayerMask.NameToLayer("Pickups")));
        });
    }

    static void BuildWanderLoop()
    {
        AIWanderLoop loop = Add<AIWanderLoop>("AIWanderLoop");
        loop.nodes = Enumerable.Range(0, 8).Select(i => Child("node", loop.transform).transform).ToArray();
        for (int i = 0; i < 8; i++)
            loop.nodes[i].localPosition = Quaternion.Euler(0f, i * 45f, 0f) * Vector3.forward * (i % 2 == 0 ? 22f : 8f);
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
