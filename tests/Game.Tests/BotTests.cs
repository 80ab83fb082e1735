/*
 * Tests bot behaviour in a simulated match. Most tests start a match through MatchWorld with AI
 * players, arrange the world (positions, loot, hits, teammates, observers), and step the engine
 * with Engine.RunUntil or RunFor. They then read each bot's private state string and its
 * controller's target. The helpers share the static match: StartWithBot clears the map's loot,
 * Place must run while the bot still idles, and OnMap registers a pickup so a bot's search can
 * resolve it. The last test runs a small two-state machine directly on SimpleFSM, with no match at
 * all.
 */
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The bots of a match, from the master's room filling to their deaths.</summary>
public class BotTests
{
    static NetworkedPlayer Me { get { return MatchWorld.Me; } }

    /// <summary>
    /// The array is a snapshot of the players that are bots right now, so a killed bot that leaves
    /// the match is missing from later calls.
    /// </summary>
    static AIPlayer[] Bots() { return MatchWorld.Match.NetworkedPlayers().OfType<AIPlayer>().ToArray(); }

    static AIPlayer StartWithBot(GameType type = GameType.SOLO)
    {
        // Exactly one bot is asked for, which is what lets Bots().Single() below succeed; any
        // other count would make it throw.
        MatchWorld.StartWithBots(type, 1);
        // The map's own loot is taken away: what the bot finds is what the test puts there.
        foreach (WorldPickup loot in Object.FindObjectsOfType<WorldPickup>().Where(p => !p.IsHidden()))
            Object.Destroy(loot.gameObject);
        return Bots().Single();
    }

    /// <summary>
    /// Reads the bot's private stateString by name. The tests compare it with values such as
    /// "wander", "attacking", "retreating", "fleeing", "looting", "healing", "pushing", "warpath"
    /// and "dead".
    /// </summary>
    static string State(AIPlayer bot) { return MenuWorld.Get<string>(bot, "stateString"); }

    /// <summary>
    /// The controller's target stays null while the bot has nobody to chase, as the fleeing case
    /// checks.
    /// </summary>
    static NetworkedPlayer Target(AIPlayer bot) { return bot.GetComponent<AIController>().target; }

    static float Distance(Component a, Component b) { return Vector3.Distance(a.transform.position, b.transform.position); }

    /// <summary>The bot is put there while it still idles (its first second), before it looks around.</summary>
    static void Place(AIPlayer bot, Vector3 at)
    {
        bot.transform.position = at;
        // Setting the destination to the same spot keeps the nav agent from walking the bot back
        // to wherever it was heading before the move.
        bot.SetDestination(at);
    }

    /// <summary>A solo match's bot 6 units from the local player, armed with an SMG in hand or not.</summary>
    static AIPlayer BotBesideMe(bool armed)
    {
        AIPlayer bot = StartWithBot();
        // Six units along +x keeps the human within the bot's sight, so it can switch to attacking
        // within the attack test's 150 steps.
        Place(bot, Me.transform.position + Vector3.right * 6f);
        if (armed)
            Equip(bot, Weapon.Type.LIGHT);
        // Two frames let the equip RPC and the new position take effect before the caller starts
        // its checks.
        Engine.Frames(2);
        return bot;
    }

    static void Equip(NetworkedPlayer player, Weapon.Type type)
    {
        // Going through the RPC sent to all players equips the gun the way the network does,
        // locally included.
        player.photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, PrefabFactory.Instance.GetWeaponDescriptor(Rarity.COUNT, type), false);
    }

    /// <summary>Something on the map a bot can find: its collider on the pickups' layer, known by its owner.</summary>
    static T OnMap<T>(Vector3 at) where T : Component, IWorldPickup
    {
        // The collider sits on the "Pickups" layer so a physics query on that layer can find it.
        // The PhotonView gives it a network identity.
        var go = new GameObject(typeof(T).Name, typeof(PhotonView), typeof(SphereCollider)) { layer = LayerMask.NameToLayer("Pickups") };
        go.transform.position = at;
        T pickup = go.AddComponent<T>();
        // The registry maps the collider back to its IWorldPickup. Without it, a collider the bot
        // hits could not be turned into the pickup it stands for.
        ColliderDictionaryManager.Instance.Register<IWorldPickup>(go.GetComponent<Collider>(), pickup);
        return pickup;
    }

    /// <summary>A gun the master puts on the map (none: it stays out of sight, to go in a crate).</summary>
    static WeaponPickup Gun(Vector3? at, Weapon.Type type)
    {
        WeaponPickup gun = WeaponPickup.CreateRandom(Rarity.COUNT, type);
        // With a null position the gun is never dropped and stays hidden, ready to be added to a
        // crate.
        if (at != null)
            gun.Drop(at.Value, Quaternion.identity, false);
        return gun;
    }

    [Fact]
    public void TheMasterFillsTheRoomWithNamedBotsThatSpawnAtTheSpawnPoints()
    {
        // Three bots plus the local human give the four score entries and four distinct positions
        // checked below.
        MatchWorld.StartWithBots(GameType.SOLO, 3);
        AIPlayer[] bots = Bots();
        Assert.Equal(3, bots.Length);
        // Each name must be two capitalised words joined by one space, and fakeName must equal the
        // object's name.
        Assert.All(bots, b => Assert.True(b.IsAlive() && b.name == b.fakeName && Regex.IsMatch(b.name, "^[A-Z][a-z]+ [A-Z][a-z]+$")));
        Assert.Equal(3, bots.Select(b => b.name).Distinct().Count());
        Assert.Equal(4, MatchWorld.Match.ScoresList().Count);
        // In the ground plane every bot stands 40 units from the origin, checked to two decimals,
        // which puts the spawn points on one ring.
        Assert.All(bots, b => Assert.Equal(40f, new Vector2(b.transform.position.x, b.transform.position.z).magnitude, 2));
        Assert.Equal(4, MatchWorld.Match.NetworkedPlayers().Select(p => p.transform.position).Distinct().Count());
    }

    [Fact]
    public void ABotWandersFromNodeToNodeOfTheLoop()
    {
        AIPlayer bot = StartWithBot();
        Transform[] nodes = Arena.Current().AiWanderLoop().nodes;
        // The assert fails if no bot destination equals a loop node within 100 steps.
        Assert.True(Engine.RunUntil(() => nodes.Any(n => n.position == bot.navAgent.destination), 100));
        Assert.Equal("wander", State(bot));
        Vector3 first = bot.navAgent.destination;
        // The test waits for the bot to pick its next node. It must then still be within 10 units
        // of the first node, which shows it went there before moving on.
        Assert.True(Engine.RunUntil(() => bot.navAgent.destination != first, 300));
        Assert.Contains(nodes, n => n.position == bot.navAgent.destination);
        Assert.True(Vector3.Distance(bot.transform.position, first) <= 10f);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void ABotSeesThePlayerInRangeAndAttacksFromItsPreferredDistance()
    {
        AIPlayer bot = BotBesideMe(true);
        Assert.True(Engine.RunUntil(() => State(bot) == "attacking", 150));
        Assert.Same(Me, Target(bot));
        // A second of fighting gives the bot time to close to its preferred range. The velocity
        // wait then confirms it has stopped there, between 2.9 and 8.1 units away.
        Engine.RunFor(1f);
        Assert.True(Engine.RunUntil(() => bot.navAgent.velocity == Vector3.zero, 100));
        Assert.Equal("attacking", State(bot));
        Assert.InRange(Distance(bot, Me), 2.9f, 8.1f);
        // The test takes light ammo between 0 and 29 as proof that the bot has fired.
        Assert.InRange(MenuWorld.Get<int>(bot, "lightAmmo"), 0, 29);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void AHurtBotRetreatsWhenArmedAndFleesWhenNot()
    {
        AIPlayer bot = BotBesideMe(true);
        // A hit of 0.85 from the human switches the state at once, with no frame stepped. An armed
        // bot retreats and gets more than 9 units away within a second.
        MatchWorld.Hit(bot, 0.85f, Me);
        Assert.Equal("retreating", State(bot));
        Engine.RunFor(1f);
        Assert.True(Distance(bot, Me) > 9f);

        // BotBesideMe starts a new match, so this is a fresh unarmed bot and not the one above.
        bot = BotBesideMe(false);
        MatchWorld.Hit(bot, 0.85f, Me);
        Assert.Equal("fleeing", State(bot));
        // A fleeing bot drops its target, and it is still fleeing and beyond 15 units after 1.5 s.
        Assert.Null(Target(bot));
        Engine.RunFor(1.5f);
        Assert.Equal("fleeing", State(bot));
        Assert.True(Distance(bot, Me) > 15f);
    }

    [Fact]
    public void AGunlessBotFetchesTheNearestGunAndHoldsIt()
    {
        AIPlayer bot = StartWithBot();
        // Both guns lie on the side of the bot away from the human, the light one at 4 units and
        // the heavy one at 8, so the nearer gun is also the cheaper one.
        Vector3 away = (bot.transform.position - Me.transform.position).normalized;
        WeaponPickup far = Gun(bot.transform.position + away * 8f, Weapon.Type.HEAVY);
        WeaponPickup near = Gun(bot.transform.position + away * 4f, Weapon.Type.LIGHT);
        Assert.True(bot.NeedsGun());
        Assert.True(Engine.RunUntil(() => !bot.NeedsGun(), 400));
        // Picking a gun up hides it. The far gun staying visible shows that only the nearest one
        // was taken.
        Assert.True(near.IsHidden() && !far.IsHidden());
        Assert.True(Distance(bot, near) <= 1f);
        // Two more frames let the equip reach currentWeaponDescriptor.
        Engine.Frames(2);
        Assert.Equal(Weapon.Type.LIGHT, MenuWorld.Get<Weapon.WeaponDescriptor>(bot, "currentWeaponDescriptor").type);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void AGunlessBotTakesTheGunOutOfACrate()
    {
        AIPlayer bot = StartWithBot();
        Vector3 at = bot.transform.position + (bot.transform.position - Me.transform.position).normalized * 4f;
        CratePickup crate = PrefabFactory.Instance.CreateCrate(at, Quaternion.identity);
        WeaponPickup gun = Gun(null, Weapon.Type.MEDIUM);
        // The crate gets the melee gun first and the medium gun second. The bot must come away
        // with the medium one, compared by baseId in its medium slot, while the first content ends
        // up not hidden.
        foreach (WeaponPickup content in new[] { Gun(null, Weapon.Type.MELEE), gun })
            crate.photonView.RPC("AddPickup", PhotonTargets.All, content.photonView.viewID);
        Assert.True(Engine.RunUntil(() => !bot.NeedsGun(), 400));
        Assert.Equal(gun.gunDescriptor.baseId, MenuWorld.Get<Weapon.WeaponDescriptor>(bot, "mediumDescriptor").baseId);
        Assert.False(crate.contents[0].IsHidden());
    }

    [Fact]
    public void AHurtBotWithAHealthPackHeals()
    {
        AIPlayer bot = StartWithBot();
        bot.photonView.RPC("GiveHealthPickup", PhotonTargets.All, 7);
        // Setting healthTarget to 0.4 along with health leaves no pending regeneration. The only
        // way back up is the pack, which lifts the target from 0.4 to 0.9.
        bot.health = bot.healthTarget = 0.4f;
        Assert.True(Engine.RunUntil(() => State(bot) == "healing", 400));
        Assert.True(Engine.RunUntil(() => State(bot) == "wander", 150));
        Assert.Equal(0.9f, bot.healthTarget, 4);
        Assert.False(bot.ShouldHeal());
    }

    [Fact]
    public void ABotThatSeesADinosaurGoesToMountIt()
    {
        AIPlayer bot = StartWithBot();
        Equip(bot, Weapon.Type.LIGHT);
        // The dino is placed 5 units beyond the bot, away from the human. While fetching it the
        // bot reports "looting" and must come within 1 unit of it.
        WorldDinosaur dino = OnMap<WorldDinosaur>(bot.transform.position + (bot.transform.position - Me.transform.position).normalized * 5f);
        Assert.True(Engine.RunUntil(() => bot.TargetingDino(), 150));
        Assert.Equal("looting", State(bot));
        Assert.True(Engine.RunUntil(() => Distance(bot, dino) <= 1f, 100));
    }

    [Fact]
    public void ABotMountsTheMapsDinosaurItReachesAndIsThrownOffWhenItDies()
    {
        AIPlayer bot = StartWithBot();
        Equip(bot, Weapon.Type.LIGHT);
        // The test uses the map's nearest dinosaur, not a made one, so the real mount path is
        // taken.
        WorldDinosaur dino = Object.FindObjectsOfType<WorldDinosaur>().OrderBy(d => Distance(d, bot)).First();
        Place(bot, dino.transform.position + Vector3.right * 4f);
        // A mount locks movement for a while. The wait needs both riding and unlocked movement,
        // with a long budget of 2000 steps.
        Assert.True(Engine.RunUntil(() => bot.IsOnDino() && !bot.MovementLocked(), 2000));
        Assert.True(dino.IsHidden());
        BaseDinosaur ridden = bot.baseDinoObj;
        // Hits on a rider land on the ridden dino. Blows of 0.25 repeat until its health reaches
        // zero, and the rider must then be thrown off alive.
        while (ridden.health > 0f)
            MatchWorld.Hit(bot, 0.25f);
        Assert.True(Engine.RunUntil(() => !bot.IsOnDino(), 200));
        Assert.True(bot.IsAlive());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void AKilledBotDiesStopsAndLeavesTheMatch()
    {
        AIPlayer bot = BotBesideMe(false);
        // The 1.5 s wait lets the bot settle into its unarmed behaviour before the killing hit of
        // 2.
        Engine.RunFor(1.5f);
        MatchWorld.Hit(bot, 2f, Me);
        Assert.True(bot.isDead);
        Assert.Equal("dead", State(bot));
        Assert.Empty(Bots());
        // The human's own score entry is the one whose aiViewId is negative. Bots' entries share
        // the master's player, so that is what tells them apart.
        Assert.Equal(1, MatchWorld.Match.ScoresList().First(s => s.player == PhotonNetwork.player && s.aiViewId < 0).kills);
        Vector3 at = bot.transform.position;
        Engine.RunFor(2f);
        // Over two seconds a dead bot neither moves nor leaves the "dead" state.
        Assert.Equal(at, bot.transform.position);
        Assert.Equal("dead", State(bot));
    }

    [Fact]
    public void OnlyFromHardOnAnArmedBotPushesAWeakTarget()
    {
        // Each difficulty starts its own match. Difficulty is a static, set after the start and
        // before the bot meets its target.
        foreach (Difficulty difficulty in new[] { Difficulty.MEDIUM, Difficulty.HARD })
        {
            AIPlayer bot = StartWithBot(GameType.SOLO);
            GameController.difficulty = difficulty;
            // The weak player stands 5 units from the bot (z = -30 against -25) at 0.25 health.
            // Only HARD should turn the bot's attack into "pushing" within 200 steps.
            NetworkedPlayer weak = MatchWorld.AddPlayer(new Vector3(0f, 0f, -30f));
            weak.health = 0.25f;
            Place(bot, new Vector3(0f, 0f, -25f));
            Equip(bot, Weapon.Type.LIGHT);
            Assert.True(Engine.RunUntil(() => Target(bot) == weak, 150));
            bool pushed = Engine.RunUntil(() => State(bot) == "pushing", 200);
            Assert.Equal(difficulty == Difficulty.HARD, pushed);
        }
    }

    [Fact]
    public void ABotTeammateLandsBesideItsHumanAndComesToHelpWhenTheHumanIsHit()
    {
        // In a duo the single bot is the human's teammate. It lands 1.5 units from them and has no
        // bot teammates.
        AIPlayer bot = StartWithBot(GameType.DUO);
        Assert.True(bot.IsTeammate(Me));
        Assert.Equal(1.5f, Distance(bot, Me), 2);
        Assert.Empty(MatchWorld.Match.AITeammates(bot));
        NetworkedPlayer.SetMySpawnPosition(new Vector3(10f, 0f, 0f));
        // The bot's next spawn follows the human's at a 1.5-unit x offset: (10, 0, 0) gives (11.5,
        // 0, 0).
        Assert.Equal(new Vector3(11.5f, 0f, 0f), bot.nextSpawnPosition);
        NetworkedPlayer enemy = MatchWorld.AddPlayer(Me.transform.position + Vector3.right * 15f);
        // One hit of 0.1 from an enemy 15 units away sends the teammate pushing at once, with that
        // enemy as its target. Within 2 s it must close to under 4 units.
        MatchWorld.Hit(Me, 0.1f, enemy);
        Assert.Equal("pushing", State(bot));
        Assert.Same(enemy, Target(bot));
        Engine.RunFor(2f);
        Assert.True(Distance(bot, enemy) < 4f);
    }

    [Fact]
    public void ABotJoinsTheFightItsBotTeammateReports()
    {
        // With three bots in a duo, bots 1 and 2 make one team, as the teammates check asserts.
        MatchWorld.StartWithBots(GameType.DUO, 3);
        AIPlayer[] bots = Bots();
        Assert.Equal(new[] { bots[2] }, MatchWorld.Match.AITeammates(bots[1]));
        // Bot 1 stands 9.5 units from the enemy and bot 2 stands 11 units away on the far side.
        // Bot 2 is expected to join through its teammate's report, in the same step that bot 1
        // acquires the target.
        Place(bots[1], new Vector3(0f, 0f, -20f));
        Place(bots[2], new Vector3(1.5f, 0f, -20f));
        NetworkedPlayer enemy = MatchWorld.AddPlayer(new Vector3(-9.5f, 0f, -20f));
        Assert.True(Engine.RunUntil(() => Target(bots[1]) == enemy, 150));
        Assert.Equal("pushing", State(bots[2]));
        Assert.Same(enemy, Target(bots[2]));
    }

    [Fact]
    public void ASpectatedBotOnTheWarpathLeavesADeadTargetForTheNearestEnemyOnTheMap()
    {
        AIPlayer bot = StartWithBot();
        NetworkedPlayer other = MatchWorld.AddPlayer(bot.transform.position + Vector3.right * 3f);
        // Being spectated is what puts the bot on the warpath, with the nearby player as its
        // target.
        NetworkedPlayer.SetObserver(bot);
        Assert.True(Engine.RunUntil(() => State(bot) == "warpath", 100));
        Assert.Same(other, Target(bot));
        // Moving the bot 5 units further from the human means the new target is picked across the
        // map, more than 10 units away, and not because it is close.
        Place(bot, bot.transform.position + (bot.transform.position - Me.transform.position).normalized * 5f);
        MatchWorld.Dies(other, null);
        Assert.True(Engine.RunUntil(() => Target(bot) == Me, 300));
        Assert.True(Distance(bot, Me) > 10f);
    }

    /// <summary>A machine of two states: each runs a job counting its frames; "bounce" goes on to "b" as it is entered.</summary>
    class Machine : SimpleFSM
    {
        /// <summary>
        /// Three named states are used: bounce never keeps control and never gets a job, so only a
        /// and b count frames.
        /// </summary>
        public readonly State a = new State("a"), b = new State("b"), bounce = new State("bounce");
        public int aFrames, bFrames;
        /// <summary>
        /// Writes go to the base class's state. The test shows that this runs EnterState, because
        /// setting bounce ends on b.
        /// </summary>
        public State Current { get { return state; } set { state = value; } }

        protected override void EnterState(State s)
        {
            // Entering bounce sets state to b, which enters b in turn, so an enter may redirect
            // the machine.
            if (s == bounce)
                state = b;
            else
                state.AddJob(new Job(Count(s), true));
        }

        IEnumerator Count(State s)
        {
            while (true)
            {
                // Any state other than a counts into bFrames. In practice that is only b.
                if (s == a) aFrames++; else bFrames++;
                yield return null;
            }
        }
    }

    [Fact]
    public void AStateChangeKillsTheOldStatesJobsAndAnEnterMaySetTheStateAgain()
    {
        Machine fsm = null;
        World.Load(() => fsm = World.Add<Machine>("fsm"));
        fsm.Current = fsm.a;
        Engine.Frames(5);
        Assert.Equal(5, fsm.aFrames);
        fsm.Current = fsm.bounce;
        Assert.Same(fsm.b, fsm.Current);
        Engine.Frames(5);
        // After the bounce, aFrames stays at 5, which shows the job of a was killed. Meanwhile b's
        // one job counted 5 frames.
        Assert.Equal((5, 5), (fsm.aFrames, fsm.bFrames));
        fsm.Current = fsm.b;
        Engine.Frames(3);
        // Setting b again while in b gives 5 + 3 = 8 and not 11, so the re-entry still leaves one
        // counting job per frame.
        Assert.Equal(8, fsm.bFrames);
    }
}
