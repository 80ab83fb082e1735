/*
 * Exercises a running match through MatchWorld: spawning and moving the local player, teams, the
 * tutorial, damage and armour, aiming, lunges, the zone, death and spectating, bonus guns,
 * healing, network serialization and positional sound. Remote players are copies that only the
 * RPCs a test sends move or change, so their hits and deaths come from MatchWorld.Hit and
 * MatchWorld.Dies. Private fields are read by name through MenuWorld.Get. Engine.RunFor and
 * Engine.Frames advance game time between steps.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The match core: the local player from the menu's matchmaking to the end of its match.</summary>
public class MatchTests
{
    static NetworkedPlayer Me { get { return MatchWorld.Me; } }

    /// <summary>
    /// Reads a field of any object by name, whatever its access.
    /// </summary>
    static T Get<T>(object owner, string field) { return MenuWorld.Get<T>(owner, field); }

    /// <summary>
    /// Whether the GameObject held in that field is active itself, regardless of its parents.
    /// </summary>
    static bool Active(Component owner, string field) { return Get<GameObject>(owner, field).activeSelf; }

    /// <summary>
    /// Puts a random armour piece of that clothing type on the player through the same RPC the game
    /// sends.
    /// </summary>
    static void Wear(NetworkedPlayer player, Clothing.Type type)
    {
        string id = PrefabFactory.Instance.RandomArmorPrefabId(Rarity.COUNT, type, true, true);
        player.photonView.RPC("EquipClothingWithDescriptor", PhotonTargets.All, PrefabFactory.Instance.GetClothingDescriptor(id));
    }

    static void Equip(NetworkedPlayer player, Weapon.Type type)
    {
        player.photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, PrefabFactory.Instance.GetWeaponDescriptor(Rarity.COUNT, type), false);
    }

    [Fact]
    public void AQuickMatchMakesTheLocalPlayerWhoSpawnsAtASpawnPointAndMoves()
    {
        MatchWorld.StartSolo();
        Assert.NotNull(Me.GetBody());
        Assert.Equal(PlayerPrefs.GetString("playerName"), Me.name);
        // The spawn point lies 40 units from the origin in the ground plane, checked to three
        // decimal places.
        Assert.Equal(40f, new Vector2(Me.transform.position.x, Me.transform.position.z).magnitude, 3);
        // Once the match starts, the room is closed and the start panel is hidden.
        Assert.False(PhotonNetwork.room.IsOpen);
        Assert.False(Active(UIManager.Instance(), "startPanel"));
        Vector3 start = Me.transform.position;
        // Holding the stick right for one second moves the player 8 to 10.5 units along x, and the
        // player stays at ground height.
        MatchWorld.Move(1f, 0f);
        Engine.RunFor(1f);
        MatchWorld.Move(0f, 0f);
        Assert.InRange(Me.transform.position.x - start.x, 8f, 10.5f);
        Assert.Equal(0f, Me.transform.position.y);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void InADuoMatchPlayersFillTeamsTwoByTwoAndSeeTheirTeammates()
    {
        MatchWorld.StartDuo();
        NetworkedPlayer[] others = { MatchWorld.AddPlayer(new Vector3(5f, 0f, 0f), "Ann"), MatchWorld.AddPlayer(new Vector3(-5f, 0f, 0f)), MatchWorld.AddPlayer(new Vector3(0f, 0f, 5f)) };
        Engine.Frames(2);
        // Teams fill two at a time in join order: the local player and Ann on team 0, the next two
        // players on team 1.
        Assert.Equal(new[] { 0, 0, 1, 1 }, new[] { Me.teamId }.Concat(others.Select(o => o.teamId)));
        Assert.True(Me.IsTeammate(others[0]));
        Assert.False(Me.IsTeammate(others[1]));
        Assert.Equal(2, MatchWorld.Match.RemainingTeams());
        // Ann, as a teammate, is named in the HUD teammate list.
        Assert.Contains("Ann", Get<UnityEngine.UI.Text>(UIManager.Instance(), "teammateList").text);
    }

    [Fact]
    public void TheTutorialSpawnsThePlayerAtOnceAndEndsOnceItsStepsAreDone()
    {
        MatchWorld.StartTutorial();
        Assert.True(MatchManager.isInTutorial);
        // The tutorial starts at once: two scenes are loaded within two seconds of game time.
        Assert.True(Engine.log.Count(l => l.StartsWith("Loaded scene")) == 2 && Time.time < 2f);
        Equip(Me, Weapon.Type.LIGHT);
        Wear(Me, Clothing.Type.BODY_ARMOR);
        Me.SwitchToGun(Weapon.Type.LIGHT);
        MatchWorld.Move(0f, 1f);
        Engine.RunFor(1.5f);
        MatchWorld.Move(0f, 0f);
        Assert.True(PhotonNetwork.inRoom);
        // Firing for 1.5 seconds spends some light ammo and completes the tutorial; the game then
        // leaves the room and returns to the start menu.
        MatchWorld.Attack(new Vector2(1f, 0f));
        Engine.RunFor(1.5f);
        MatchWorld.Attack(null);
        Assert.InRange(Get<int>(Me, "lightAmmo"), 0, 29);
        Assert.True(GameController.HasDoneTutorial());
        Assert.False(PhotonNetwork.inRoom);
        Assert.Equal(MenuType.START, MenusManager.Instance().GetCurMenuType());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void AHitTakesItsDamageLessTheArmoursResistance()
    {
        MatchWorld.StartSolo();
        // Without armour, a 0.2 hit takes health from 1 to 0.8.
        MatchWorld.Hit(Me, 0.2f);
        Assert.Equal(0.8f, Me.health, 4);
        Wear(Me, Clothing.Type.BODY_ARMOR);
        Engine.Frame();
        float resistance = Get<float>(Me, "damageResistance");
        Assert.InRange(resistance, 0.01f, 0.9f);
        Me.photonView.RPC("MeleeHitCheck", PhotonTargets.All, 0.2f, Vector3.zero, Vector3.forward, -1, -1, 0, Weapon.Effect.NONE);
        // With armour, damage is scaled by one minus the resistance: at a resistance of 0.5, the
        // 0.2 melee hit takes 0.1 and leaves 0.7. Health and its target agree at once.
        Assert.Equal(0.8f - 0.2f * (1f - resistance), Me.health, 4);
        Assert.Equal(Me.health, Me.healthTarget, 4);
        Engine.RunFor(3f);
        // Three seconds later wideViewJob is no longer running.
        Assert.False(Get<Job>(Me, "wideViewJob").running);
    }

    [Fact]
    public void HoldingAttackTurnsThePlayerToTheNearestEnemyInSightButNotThroughAWall()
    {
        MatchWorld.StartSolo();
        MatchWorld.AddPlayer(Me.transform.position + new Vector3(6f, 0f, 0f));
        // A wall on the Obstacles layer, three units away, stands between the player and the enemy
        // six units to the right.
        var wall = new GameObject("wall", typeof(BoxCollider)) { layer = LayerMask.NameToLayer("Obstacles") };
        wall.GetComponent<BoxCollider>().size = new Vector3(0.5f, 5f, 5f);
        wall.transform.position = Me.transform.position + new Vector3(3f, 0f, 0f);
        Me.GetBody().bodyPivot.rotation = Quaternion.identity;
        // A zero aim only presses the attack stick, with no drag direction.
        MatchWorld.Attack(Vector2.zero);
        Engine.RunFor(1f);
        // With the wall in the way the body keeps facing forward; once the wall is gone it turns
        // to the enemy on +x.
        Assert.True(Vector3.Angle(Me.GetBody().bodyPivot.forward, Vector3.forward) < 1f);
        Object.Destroy(wall);
        Engine.RunFor(1f);
        MatchWorld.Attack(null);
        Assert.True(Vector3.Angle(Me.GetBody().bodyPivot.forward, Vector3.right) < 5f);
    }

    [Fact]
    public void AMeleeLungeCarriesThePlayerAlongItsAimByItsReach()
    {
        MatchWorld.StartSolo();
        Vector3 start = Me.transform.position;
        Vector3 aim = Me.GetBody().bodyPivot.forward;
        // The lunge locks movement until it ends, within a second, and the player moves between
        // 0.15 and 0.24 units along the aim.
        Me.DoLunge(3f, 30f);
        Assert.True(Me.MovementLocked());
        Engine.RunFor(1f);
        Assert.False(Me.MovementLocked());
        Assert.InRange(Vector3.Dot(Me.transform.position - start, aim), 0.15f, 0.2f * 1.2f + 0.001f);
    }

    [Fact]
    public void OutsideTheZoneAPlayerIsHurtMoreAsTheZoneCloses()
    {
        MatchWorld.StartSolo();
        float damage, volume;
        // At the origin there is no damage and no sound; at 145 units the sound is at half volume
        // with no damage; at 160 units, beyond the edge at 150, the damage is 0.05 at full volume.
        PlayAreaWall.DamageAndVolume(Vector3.zero, out damage, out volume);
        Assert.Equal((0f, 0f), (damage, volume));
        PlayAreaWall.DamageAndVolume(new Vector3(145f, 0f, 0f), out damage, out volume);
        Assert.Equal((0f, 0.5f), (damage, volume));
        PlayAreaWall.DamageAndVolume(new Vector3(0f, 0f, 160f), out damage, out volume);
        Assert.Equal((0.05f, 1f), (damage, volume));
        Assert.Equal(new Vector3(0f, 0f, 150f), PlayAreaWall.ClosestInside(new Vector3(0f, 0f, 160f)));

        Me.transform.position = new Vector3(0f, 0f, 160f);
        // Two seconds outside the zone leave health between 0.88 and 0.93, with the zone damage
        // particles playing.
        Engine.RunFor(2f);
        Assert.InRange(Me.health, 0.88f, 0.93f);
        Assert.True(Get<ParticleSystem>(Me, "zoneDamage0").isPlaying);

        // After 150 seconds the zone no longer reaches 100 units, the damage at 160 has grown to
        // between 0.1 and 0.15, and the player is dead.
        Engine.RunFor(150f);
        Assert.False(PlayAreaWall.IsInArea(new Vector3(0f, 0f, 100f)));
        PlayAreaWall.DamageAndVolume(new Vector3(0f, 0f, 160f), out damage, out volume);
        Assert.InRange(damage, 0.1f, 0.15f);
        Assert.True(Me.isDead);

        // Once the zone is deactivated, the same point takes no damage.
        ZoneController.Instance().DeactivateZone();
        PlayAreaWall.DamageAndVolume(new Vector3(0f, 0f, 160f), out damage, out volume);
        Assert.Equal(0f, damage);
    }

    [Fact]
    public void TheDeadLocalPlayerLeavesACrateSpectatesAndItsMatchEnds()
    {
        MatchWorld.StartSolo();
        NetworkedPlayer other = MatchWorld.AddPlayer(Me.transform.position + Vector3.right * 5f);
        Equip(Me, Weapon.Type.LIGHT);
        // The crate is read before the death: it records light ammo from the equipped light gun
        // and no medium ammo.
        CratePickup crate = Get<CratePickup>(Me, "crate");
        MatchWorld.Hit(Me, 2f, other);
        Assert.True(Me.isDead);
        Assert.False(Me.IsAlive());
        Assert.True(crate.lightAmmo && !crate.mediumAmmo);
        Assert.NotNull(MatchWorld.Match.transform.Find("Ragdoll"));
        // The shooter is credited with one kill, and one player remains.
        Assert.Equal(1, MatchWorld.Match.ScoresList().Single(s => s.name == "Other").kills);
        Assert.Equal(1, MatchWorld.Match.RemainingPlayers());
        // After 3.5 seconds the camera and the observer follow the killer and the cover screen
        // shows; three more seconds leave the room and open the results.
        Engine.RunFor(3.5f);
        Assert.Same(other, Get<NetworkedPlayer>(FollowPlayer.Instance(), "player"));
        Assert.Same(other, NetworkedPlayer.observerPlayer);
        Assert.True(Active(UIManager.Instance(), "coverScreen"));
        Engine.RunFor(3f);
        Assert.False(PhotonNetwork.inRoom);
        Assert.Equal(MenuType.MP_MATCH_OVER, MenusManager.Instance().GetCurMenuType());
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void ADeadPlayersMatchGoesOnWhileATeammateLives()
    {
        MatchWorld.StartDuo();
        NetworkedPlayer mate = MatchWorld.AddPlayer(Me.transform.position + Vector3.right * 5f);
        MatchWorld.AddPlayer(Me.transform.position + Vector3.left * 5f);
        MatchWorld.AddPlayer(Me.transform.position + Vector3.forward * 5f);
        Engine.Frame();
        // While a teammate lives, the dead local player gets no cover screen and observes a living
        // player; the cover screen shows only once the teammate dies too.
        MatchWorld.Hit(Me, 2f);
        Engine.RunFor(4f);
        Assert.False(Active(UIManager.Instance(), "coverScreen"));
        Assert.True(NetworkedPlayer.observerPlayer.IsAlive());
        MatchWorld.Dies(mate, null);
        Engine.Frames(2);
        Assert.True(Active(UIManager.Instance(), "coverScreen"));
    }

    [Fact]
    public void ABonusGunBroughtToTheMatchIsEquippedOnceAsAReward()
    {
        // The saved StartBonusDescriptor is applied at spawn as a reward uzi, the player's view is
        // listed in roundTwoProcessIds, and the key is deleted.
        MatchWorld.StartSolo(() => PlayerPrefs.SetString("StartBonusDescriptor", "{\"baseId\": \"uzi\", \"type\": 1, \"rarity\": 1, \"capacity\": 90}"));
        Weapon.WeaponDescriptor gun = Get<Weapon.WeaponDescriptor>(Me, "lightDescriptor");
        Assert.True(gun.baseId == "uzi" && gun.isReward);
        Assert.Equal(new[] { Me.photonView.viewID }, Arena.Current().roundTwoProcessIds);
        Assert.False(PlayerPrefs.HasKey("StartBonusDescriptor"));
        // A later GiveBonusGun leaves the same descriptor in place, so the bonus gun is given only
        // once.
        Arena.Current().photonView.RPC("GiveBonusGun", PhotonTargets.MasterClient, "{\"baseId\": \"pistol\", \"type\": 1}", Me.photonView.viewID);
        Engine.Frame();
        Assert.Same(gun, Get<Weapon.WeaponDescriptor>(Me, "lightDescriptor"));
    }

    [Fact]
    public void TheLastOneStandingWinsTheMatch()
    {
        MatchWorld.StartSolo();
        NetworkedPlayer other = MatchWorld.AddPlayer(Me.transform.position + Vector3.right * 5f);
        // A hit that does not kill shows no cover screen; the death with the local player as
        // killer shows it and credits the local player with a kill.
        MatchWorld.Hit(other, 0.5f, Me);
        Assert.False(Active(UIManager.Instance(), "coverScreen"));
        MatchWorld.Dies(other, Me);
        Assert.True(other.isDead);
        Assert.True(Active(UIManager.Instance(), "coverScreen"));
        Assert.Equal(1, MatchWorld.Match.ScoresList().First(s => s.player == PhotonNetwork.player).kills);
        // coinsCollected is static, so it is reset before checking that GiveCoins adds 5.
        MenuMatchOverMP.coinsCollected = 0;
        Me.photonView.RPC("GiveCoins", PhotonTargets.All, 5);
        Assert.Equal(5, MenuMatchOverMP.coinsCollected);
        Engine.RunFor(3.5f);
        Assert.False(PhotonNetwork.inRoom);
        Assert.Equal(MenuType.MP_MATCH_OVER, MenusManager.Instance().GetCurMenuType());
    }

    [Fact]
    public void AHealthPackHealsSlowlyAndOnlyWhatIsMissing()
    {
        MatchWorld.StartSolo();
        Me.photonView.RPC("GiveHealthPickup", PhotonTargets.All, 7);
        // At full health the pack is not used.
        Assert.False(Me.UseHealth());
        MatchWorld.Hit(Me, 0.6f);
        // A 0.6 hit leaves 0.4, and AddHealth of 0.2 brings health back to 0.6 over two seconds.
        Me.AddHealth(0.2f);
        Engine.RunFor(2f);
        Assert.Equal(0.6f, Me.health, 4);
        // The pack raises the target to full once, and a second use is refused. Health then climbs
        // about 0.028 per second, reaching about 0.74 after five seconds.
        Assert.True(Me.UseHealth());
        Assert.Equal(1f, Me.healthTarget, 4);
        Assert.False(Me.UseHealth());
        Engine.RunFor(5f);
        Assert.Equal(0.6f + 0.028f * 5f, Me.health, 2);
    }

    [Fact]
    public void SyncWritesThePlayerAndAReadingCopyTakesItInTheSameOrder()
    {
        MatchWorld.StartDuo();
        MatchWorld.AddPlayer(new Vector3(3f, 0f, 3f));
        NetworkedPlayer copy = MatchWorld.AddPlayer(new Vector3(-3f, 0f, 3f));
        Assert.Equal(1, copy.teamId);
        MatchWorld.Hit(Me, 0.25f);
        // OnPhotonSerializeView is not public, so it is called by reflection with a writing
        // stream.
        var written = new PhotonStream(true, null);
        typeof(NetworkedPlayer).GetMethod("OnPhotonSerializeView", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(Me, new object[] { written, new PhotonMessageInfo() });
        object[] data = written.ToArray();
        // After a 0.25 hit, health 0.75 is written as 75. Slots 0, 3, 8 and 10 carry the position,
        // the dead flag and two zeros.
        Assert.Equal(new object[] { Me.transform.position, 75f, false, 0, 0f }, new[] { data[0], data[2], data[3], data[8], data[10] });
        // Reading the same array into another player must restore its health, dead flag, team
        // (changing it from 1), next spawn and position, so the read follows the write order.
        typeof(NetworkedPlayer).GetMethod("OnPhotonSerializeView", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(copy, new object[] { new PhotonStream(false, data), new PhotonMessageInfo() });
        Assert.Equal((0.75f, false, Me.teamId, Me.nextSpawnPosition), (copy.health, copy.isDead, copy.teamId, copy.nextSpawnPosition));
        Assert.Equal(Me.transform.position, copy.transform.position);
    }

    [Fact]
    public void InAMatchASoundFadesWithItsDistanceFromTheFollowedPlayer()
    {
        MatchWorld.StartSolo();
        AudioSource source = MenuWorld.Get<AudioSource>(Object.FindObjectOfType<SoundManager>(), "audioSource2D");
        Engine.RunFor(2f);
        // A sound 100 units from the followed player does not play on the 2D source; one 25 units
        // away does.
        SoundManager.PlaySoundAt(GameSound.Gameplay_Impact, FollowPlayer.Instance().transform.position + Vector3.right * 100f);
        Assert.False(source.isPlaying);
        SoundManager.PlaySoundAt(GameSound.Gameplay_Impact, FollowPlayer.Instance().transform.position + Vector3.right * 25f);
        Assert.True(source.isPlaying);
    }
}
