/*
 * Tests combat and dinosaurs in a match the host builds. The MatchWorld helpers (StartSolo,
 * StartDuo, AddPlayer, Hit, Health, Attack, Move) are imported statically. Hold equips the local
 * player and waits past the start gates. Face turns the body pivot that shots aim by, Wall adds
 * box colliders on the "Obstacles" layer, and Shown finds spawned effects by their clone names.
 * Mount puts the player beside a map dino and asks the master to mount it, and HitSpy records the
 * weapon effect that a melee hit RPC carries.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static MatchWorld;

/// <summary>Combat and dinosaurs in a match the host builds: guns, swings, projectiles, effects, mounts and rides.</summary>
public class CombatTests
{
    /// <summary>The local player holds the catalogue's gun of that type and rarity, facing along +x.</summary>
    static void Hold(Weapon.Type type, Rarity rarity)
    {
        Me.photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, PrefabFactory.Instance.GetWeaponDescriptor(rarity, type), false);
        Engine.Frame();
        // Switching waits a frame so the gun equipped by RPC is in place to switch to.
        Me.SwitchToGun(type);
        // Past the aim-up and cooldown gates, which count from the start of play.
        Engine.RunFor(0.5f);
        Face(Vector3.right);
    }

    /// <summary>
    /// Shots follow the body pivot, not the player's transform, so this is what aims them.
    /// </summary>
    static void Face(Vector3 direction) { Me.GetBody().bodyPivot.rotation = Quaternion.LookRotation(direction); }

    static NetworkedPlayer Other(Vector3 offset, string name = "Other") { return AddPlayer(Me.transform.position + offset, name); }

    static void Wall(Vector3 offset, Vector3 size)
    {
        var wall = new GameObject("wall", typeof(BoxCollider)) { layer = LayerMask.NameToLayer("Obstacles") };
        wall.GetComponent<BoxCollider>().size = size;
        wall.transform.position = Me.transform.position + offset;
    }

    /// <summary>
    /// Instantiated copies carry the prefab's name with "(Clone)" appended, so only spawned copies
    /// match, not the prefab itself.
    /// </summary>
    static IEnumerable<GameObject> Shown(string prefab) { return Object.FindObjectsOfType<GameObject>().Where(g => g.name == prefab + "(Clone)"); }

    /// <summary>
    /// Single requires the map to hold exactly one dino of that type and throws otherwise.
    /// </summary>
    static WorldDinosaur Dino(WorldDinosaur.Type type) { return Object.FindObjectsOfType<WorldDinosaur>().Single(d => d.dinoType == type); }

    /// <summary>The local player walks up to the dino and asks the master to mount it, as its prompt does.</summary>
    static WorldDinosaur Mount(WorldDinosaur.Type type)
    {
        WorldDinosaur dino = Dino(type);
        Me.transform.position = dino.transform.position + Vector3.left * 2f;
        // Two frames let the player's trigger add the dino to proximalDinos, which the test checks
        // before asking the master.
        Engine.Frames(2);
        Assert.Contains(dino, MenuWorld.Get<List<WorldDinosaur>>(Me, "proximalDinos"));
        dino.photonView.RPC("Mount", PhotonTargets.MasterClient, Me.photonView.viewID);
        // The second lets the master's mount take effect before the dino is returned.
        Engine.RunFor(1f);
        return dino;
    }

    [Fact]
    public void AShotSpendsAmmoAndItsTracerHitsTheFirstPlayerOnItsRayForTheGunsDamage()
    {
        StartSolo();
        // Both players stand on the same +x ray, at 5 and 9 units, so only the nearer one should
        // be hit.
        NetworkedPlayer first = Other(new Vector3(5f, 0f, 0f), "First"), behind = Other(new Vector3(9f, 0f, 0f), "Behind");
        Hold(Weapon.Type.LIGHT, Rarity.COMMON);
        int ammo = MenuWorld.Get<int>(Me, "lightAmmo");
        Me.FireOneOffAttack();
        Engine.Frames(10);
        Assert.Equal(ammo - 1, MenuWorld.Get<int>(Me, "lightAmmo"));
        // A common light gun deals 0.08, leaving 0.92.
        Assert.Equal(1f - 0.08f, Health(first), 4);
        Assert.Equal(1f, Health(behind));
        Assert.True(Me.GetComponentInChildren<FireEffect>().muzzleFlash.isPlaying);
        // The test picks the two-point tracer that starts above the ground. Its end lies 4 to 5
        // units out, at the first player standing at 5, not at the one behind.
        LineRenderer trace = Shown("tracer_standard").Select(t => t.GetComponentInChildren<LineRenderer>()).Single(l => l.positionCount == 2 && l.GetPosition(0).y > 0f);
        Assert.InRange(trace.GetPosition(1).x - Me.transform.position.x, 4f, 5f);
        // Tracers are removed within 0.2 s.
        Engine.RunFor(0.2f);
        Assert.Empty(Shown("tracer_standard"));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void ATracerStopsAtAWallAndSparesTeammates()
    {
        StartDuo();
        // The mate stands along +x and the foe along +z. The shielded player stands along -z,
        // behind the wall at -3.
        NetworkedPlayer mate = Other(new Vector3(4f, 0f, 0f), "Mate"), foe = Other(new Vector3(0f, 0f, 4f), "Foe"), shielded = Other(new Vector3(0f, 0f, -6f), "Shielded");
        Engine.Frames(2);
        Assert.True(Me.IsTeammate(mate) && !Me.IsTeammate(foe));
        Wall(new Vector3(0f, 0f, -3f), new Vector3(3f, 5f, 0.3f));
        Hold(Weapon.Type.LIGHT, Rarity.COMMON);
        foreach (Vector3 aim in new[] { Vector3.right, Vector3.forward, Vector3.back })
        {
            Face(aim);
            Me.FireOneOffAttack();
            // Half a second between shots clears the gun's cooldown.
            Engine.RunFor(0.5f);
        }
        Assert.Equal(1f, Health(mate));
        // A teammate takes no damage, but its marker animator gets the HitTeam flag.
        Assert.True(MenuWorld.Get<Animator>(mate, "teammateMarkerAnimator").GetBool("HitTeam"));
        Assert.Equal(1f - 0.08f, Health(foe), 4);
        Assert.Equal(1f, Health(shielded));
    }

    [Fact]
    public void WithoutAmmoTheTriggerDryFiresAndNothingIsHit()
    {
        StartSolo();
        NetworkedPlayer target = Other(new Vector3(5f, 0f, 0f));
        Hold(Weapon.Type.LIGHT, Rarity.COMMON);
        Engine.Set(Me, "lightAmmo", 0);
        // A zero vector holds the trigger and null releases it, so an empty magazine gets a
        // half-second press that hurts nobody.
        Attack(Vector2.zero);
        Engine.RunFor(0.5f);
        Attack(null);
        Assert.Equal(1f, Health(target));
    }

    [Fact]
    public void ASwingHitsThePlayersInItsWedgeOnceAndNotBehindAWall()
    {
        StartSolo();
        NetworkedPlayer front = Other(new Vector3(1.5f, 0f, 0f), "Front"), back = Other(new Vector3(-1.5f, 0f, 0f), "Back");
        // The front player is in reach and in the wedge, the back player is outside the wedge and
        // the far one is beyond reach. The walled player sits behind a wall at -0.8 on the -z
        // side.
        NetworkedPlayer far = Other(new Vector3(2.5f, 0f, 0f), "Far"), walled = Other(new Vector3(0.2f, 0f, -1.5f), "Walled");
        Wall(new Vector3(0f, 0f, -0.8f), new Vector3(3f, 5f, 0.3f));
        Engine.RunFor(0.5f);
        Face(Vector3.right);
        Me.FireOneOffAttack();
        Engine.RunFor(0.4f);
        // One swing deals 0.1 exactly once, leaving 0.9.
        Assert.Equal(0.9f, Health(front), 4);
        Assert.Equal(1f, Health(back));
        Assert.Equal(1f, Health(far));
        Face(Vector3.back);
        Me.FireOneOffAttack();
        Engine.RunFor(0.4f);
        Assert.Equal(1f, Health(walled));
        GameObject impact = Shown("HitImpact").First();
        Assert.True(impact.GetComponent<ParticleSystem>().isPlaying);
        // The impact effect plays and is inactive 1.5 s later.
        Engine.RunFor(1.5f);
        Assert.False(impact.activeSelf);
    }

    [Fact]
    public void ALaserShotExplodesAndItsBlastHurtsThoseInReachAndInSightButNotTeammates()
    {
        StartDuo();
        NetworkedPlayer mate = Other(new Vector3(6f, 0f, 2f), "Mate"), target = Other(new Vector3(6f, 0f, 0f), "Target");
        // Near is 1.8 units from the target, within the blast, and Out is 4.5 units away, beyond
        // it. Covered has a wall between it and the target, and Mate is a teammate.
        NetworkedPlayer near = Other(new Vector3(6f, 0f, -1.8f), "Near"), out_ = Other(new Vector3(6f, 0f, -4.5f), "Out");
        NetworkedPlayer covered = Other(new Vector3(7.5f, 0f, 1f), "Covered");
        Wall(new Vector3(7f, 0f, 1f), new Vector3(0.3f, 5f, 1f));
        Engine.Frames(2);
        Hold(Weapon.Type.HEAVY, Rarity.RARE);
        Engine.Set(Me, "heavyAmmo", 1);
        Me.FireOneOffAttack();
        Engine.RunFor(1f);
        // Three shots of 0.2: the target takes each once (the blast, not also the direct hit), as does its neighbour.
        Assert.Equal(0.4f, Health(target), 4);
        Assert.Equal(0.4f, Health(near), 4);
        Assert.Equal(1f, Health(out_));
        Assert.Equal(1f, Health(covered));
        Assert.Equal(1f, Health(mate));
        Assert.True(MenuWorld.Get<Animator>(mate, "teammateMarkerAnimator").GetBool("HitTeam"));
        // An impact is shown at the near player's position.
        Assert.Contains(Shown("LaserImpact"), e => (e.transform.position - near.transform.position).magnitude < 0.01f);
        // Six seconds later no shot or explosion clone remains.
        Engine.RunFor(6f);
        Assert.Empty(Shown("LaserShot"));
        Assert.Empty(Shown("LaserExplosion"));
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void ANetworkedProjectileReportsItsHitOnAnotherClientsPlayer()
    {
        StartSolo();
        OtherClient other = OtherClient.JoinRoom("Foe");
        GameObject foe = other.Instantiate("NetworkedPlayer");
        // The other client's player stands at z = 20. The shot is fired from z = 18 with no
        // rotation, so it travels along +z into that player.
        foe.transform.position = new Vector3(0f, 0f, 20f);
        NetworkedProjectile shot = NetworkedProjectile.Create();
        shot.Fire(new Vector3(0f, 1f, 18f), Quaternion.identity, 0);
        Engine.RunFor(1f);
        var hit = other.rpcs.Single(r => r.method == "HitCheck").args;
        // The other client receives one HitCheck with damage 0.2 in argument 0, the shot's view id
        // in argument 3 and no effect in argument 5.
        Assert.Equal(new object[] { 0.2f, shot.photonView.viewID, Weapon.Effect.NONE }, new[] { hit[0], hit[3], hit[5] });
    }

    [Fact]
    public void ARiderMountsThroughTheMasterRidesFastBitesAndDismounts()
    {
        StartSolo();
        WorldDinosaur dino = Mount(WorldDinosaur.Type.RAPTOR);
        Assert.True(Me.IsOnDino());
        Assert.True(dino.IsHidden());
        Assert.False(dino.GetComponent<SphereCollider>().enabled);
        // Mounting widens the player's capsule to 0.9, and dismounting brings it back to 0.63. A
        // raptor starts at 1.5 health.
        Assert.Equal(0.9f, Me.GetComponent<CapsuleCollider>().radius);
        Assert.Equal(1.5f, Me.baseDinoObj.health);

        Vector3 start = Me.transform.position;
        Move(0f, 1f);
        Engine.RunFor(1f);
        Move(0f, 0f);
        // One second at full forward input must cover between 8 and 10.5 units scaled by 1.4, that
        // is 11.2 to 14.7.
        Assert.InRange(Me.transform.position.z - start.z, 8f * 1.4f, 10.5f * 1.4f);

        NetworkedPlayer prey = Other(new Vector3(1.5f, 0f, 0f), "Prey");
        // The spy records the effect of the melee hit RPC that reaches the prey.
        prey.gameObject.AddComponent<HitSpy>();
        Face(Vector3.right);
        Me.FireOneOffAttack();
        Engine.RunFor(1f);
        // A bite deals 0.2 with the DINO effect and sets the lunge animation flag.
        Assert.Equal(0.8f, Health(prey), 4);
        Assert.Equal(Weapon.Effect.DINO, prey.GetComponent<HitSpy>().effect);
        Assert.True(Me.baseDinoObj.GetComponent<Animator>().GetBool("LungeAttack"));

        Vector3 at = Me.transform.position;
        // Dismounting returns true. The world dino reappears where the rider stood, still at its
        // full 1.5.
        Assert.True(Me.DoDinoDismount());
        Engine.RunFor(1f);
        Assert.False(Me.IsOnDino());
        Assert.False(dino.IsHidden());
        Assert.Equal(at, dino.transform.position);
        Assert.Equal(1.5f, dino.currentHealth);
        Assert.Equal(0.63f, Me.GetComponent<CapsuleCollider>().radius);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void TheDinoTakesItsRidersDamageUntilItDiesAndDropsItsCorpse()
    {
        StartSolo();
        WorldDinosaur dino = Mount(WorldDinosaur.Type.TREX);
        // Damage on a rider goes to the dino: 3 leaves the T-rex at 1 while the rider stays at 1.
        Hit(Me, 3f);
        Assert.Equal(1f, Me.health);
        Assert.Equal(1f, Me.baseDinoObj.health, 4);
        Assert.True(Me.IsOnDino());
        // The next 1.5 is more than the dino's remaining 1. It dies, leaves one ragdoll, unseats
        // the rider and keeps the rider unharmed.
        Hit(Me, 1.5f);
        Assert.Equal(1f, Me.health);
        Engine.RunFor(1f);
        Assert.Single(Shown("DinoRagdoll"));
        Assert.False(Me.IsOnDino());
        Assert.True(dino.IsHidden());
        // The dead dino stays hidden and refuses another mount. Later hits then land on the
        // player, so 0.25 leaves 0.75.
        dino.photonView.RPC("Mount", PhotonTargets.MasterClient, Me.photonView.viewID);
        Engine.RunFor(1f);
        Assert.False(Me.IsOnDino());
        Hit(Me, 0.25f);
        Assert.Equal(0.75f, Me.health, 4);
    }

    [Fact]
    public void AnEmoteHoldsThePlayerWhileItsEffectPlays()
    {
        StartSolo();
        Me.photonView.RPC("DoEmote", PhotonTargets.All, 2);
        Engine.RunFor(0.3f);
        // Movement is locked while the emote's particle effect plays, and it is free again 1.8 s
        // after the emote started.
        Assert.True(Me.MovementLocked());
        Assert.True(Me.GetComponentInChildren<EmoteEffect>().GetComponent<ParticleSystem>().isPlaying);
        Engine.RunFor(1.5f);
        Assert.False(Me.MovementLocked());
    }
}

/// <summary>The weapon effect of the last swing's hit that reached its player.</summary>
class HitSpy : MonoBehaviour
{
    public Weapon.Effect effect;

    /// <summary>
    /// The method name matches the RPC the hit is sent as, so this script on the player receives
    /// the same call and keeps its effect argument.
    /// </summary>
    [PunRPC]
    void MeleeHitCheck(float damage, Vector3 point, Vector3 direction, int shooter, int aiShooter, int impact, Weapon.Effect effect) { this.effect = effect; }
}
