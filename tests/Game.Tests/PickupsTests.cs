/*
 * Drives solo and duo matches through MatchWorld and checks pickups end to end. It covers the
 * master's loot on the map; ammo, guns, armour and health packs taken by walking over them or by
 * pressing the HUD slots' buttons; a crate holding a dead player's things; a teammate's edge
 * marker; the RPCs a late joiner receives; and AR-mode rarities. Private fields are read by
 * reflection through MenuWorld.Get. Beside drops a pickup next to the stopped local player and
 * runs two frames, so the touch and the slot's comparison are in place before a test asserts. Each
 * test starts its own match before using Me.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>Pickups, crates and the HUD's slots in a match the host starts.</summary>
public class PickupsTests
{
    /// <summary>
    /// The local player of the match that the test has just started, so it is read only after
    /// MatchWorld.StartSolo or StartDuo.
    /// </summary>
    static NetworkedPlayer Me { get { return MatchWorld.Me; } }

    /// <summary>
    /// MenuWorld.Get walks the type and its base types, so private fields declared on a parent
    /// class are found as well. A name that matches no field throws MissingFieldException.
    /// </summary>
    static T Get<T>(object owner, string field) { return MenuWorld.Get<T>(owner, field); }

    /// <summary>
    /// The HUD keeps its weapon slots in an array indexed by the numeric value of Weapon.Type, so
    /// the enum's order must match the array's order.
    /// </summary>
    static WeaponSlot WeaponSlot(Weapon.Type type) { return Get<WeaponSlot[]>(UIManager.Instance(), "weaponSlots")[(int)type]; }

    /// <summary>
    /// Clicks a child of the slot by name, "compare" by default, as MenuWorld.Press does for a path
    /// under a root.
    /// </summary>
    static void Press(Component slot, string button = "compare") { slot.transform.Find(button).GetComponent<Button>().onClick.Invoke(); }

    /// <summary>
    /// Renderers on inactive children are included. A pickup that is not hidden but has its
    /// renderers off, as a crate's contents are, therefore does not count as shown.
    /// </summary>
    static bool Shown(WorldPickup pickup) { return !pickup.IsHidden() && pickup.GetComponentsInChildren<Renderer>(true).All(r => r.enabled); }

    /// <summary>The pickup lies that far to the right of the local player, who stands still; a fixed step later it is touched.</summary>
    static T Beside<T>(T pickup, float right) where T : WorldPickup
    {
        // Stopping the player first keeps its position fixed between the drop and the check.
        MatchWorld.Move(0f, 0f);
        pickup.Drop(Me.transform.position + Vector3.right * right, Quaternion.identity, false);
        // Two frames let the overlap register and the slot pick the pickup up for comparison.
        Engine.Frames(2);
        return pickup;
    }

    [Fact]
    public void TheMasterFillsTheMapsLootWithAmmoBesideTheGunsAndThePlayersDrops()
    {
        MatchWorld.StartSolo();
        WeaponPickup[] guns = Arena.Current().GetComponentsInChildren<WeaponPickup>();
        ClothingPickup[] armour = Arena.Current().GetComponentsInChildren<ClothingPickup>();
        // The arena's children hold four guns and four armour pieces.
        Assert.Equal((4, 4), (guns.Length, armour.Length));
        // Each gun's descriptor points back at its own view id, and each gun has a Weapon model
        // under it.
        Assert.All(guns, g => Assert.True(Shown(g) && g.gunDescriptor.worldCounterpartId == g.photonView.viewID && g.GetComponentInChildren<Weapon>() != null));
        // Only clothing types up to BACKPACK in the enum's order are placed on the map.
        Assert.All(armour, a => Assert.True(Shown(a) && a.descriptor.type <= Clothing.Type.BACKPACK));
        Assert.Equal(34f, guns[0].transform.position.magnitude, 3);
        // Hidden ammo is left out. Each visible ammo pickup must lie within 1.6 units of a gun of
        // its own type and hold half the full amount for that type.
        foreach (AmmoPickup ammo in Object.FindObjectsOfType<AmmoPickup>().Where(a => !a.IsHidden()))
        {
            Assert.Contains(guns, g => g.GetGunType() == ammo.ammoType && (g.transform.position - ammo.transform.position).magnitude < 1.6f);
            Assert.Equal(AmmoPickup.AmmoAmount(ammo.ammoType) / 2, ammo.ammoAmount);
        }
        // The player's health drop exists before it is used, with its view id kept on the player,
        // and it stays hidden until it is dropped.
        PhotonView health = PhotonView.Find(Get<int>(Me, "healthDropId"));
        Assert.True(health.GetComponent<HealthPickup>().IsHidden());
        Assert.Equal(Weapon.Type.HEAVY, PhotonView.Find(Get<int>(Me, "heavyAmmoDropId")).GetComponent<AmmoPickup>().ammoType);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void WalkingOverAmmoCollectsItUpToTheGunsCapacityWithAPlusIndicator()
    {
        MatchWorld.StartSolo();
        // This ammo is for a type the player has no gun for, so it stays on the ground and the
        // medium slot keeps its no-gun, no-ammo image on.
        AmmoPickup shells = Beside(AmmoPickup.Create(Weapon.Type.MEDIUM), 0.5f);
        Assert.False(shells.IsHidden());
        Assert.True(Get<Image>(WeaponSlot(Weapon.Type.MEDIUM), "noGunNoAmmo").enabled);

        // A pistol holds 90: from 30, two pickups give 25 each and a third the 10 left; the fourth stays.
        Me.photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, PrefabFactory.Instance.GetWeaponDescriptor(Rarity.COMMON, Weapon.Type.LIGHT), false);
        // Range(2, 4) gives four items whose values go unused. The loop places them 2, 3, 4 and 5
        // units to the right.
        AmmoPickup[] ammo = Enumerable.Range(2, 4).Select(x => AmmoPickup.Create(Weapon.Type.LIGHT)).ToArray();
        for (int i = 0; i < ammo.Length; i++)
            ammo[i].Drop(Me.transform.position + Vector3.right * (2 + i), Quaternion.identity, false);
        Engine.Frame();
        // Walking right for 0.6 s passes over all four. The fourth is left in place and not hidden
        // because the gun is already full.
        MatchWorld.Move(1f, 0f);
        Engine.RunFor(0.6f);
        MatchWorld.Move(0f, 0f);
        Assert.Equal(90, Get<int>(Me, "lightAmmo"));
        Assert.Equal(new[] { true, true, true, false }, ammo.Select(a => a.IsHidden()));
        // A taken pickup also has its renderer turned off.
        Assert.False(ammo[0].GetComponentInChildren<Renderer>().enabled);
        Assert.Equal("90", Get<Text>(WeaponSlot(Weapon.Type.LIGHT), "ammoText").text);
        AmmoPickupUI[] indicators = Object.FindObjectsOfType<AmmoPickupUI>();
        // The indicators are sorted by text, so "+10" comes before the two "+25".
        Assert.Equal(new[] { "+10", "+25", "+25" }, indicators.Select(i => i.transform.Find("smg/amount").GetComponent<Text>().text).OrderBy(t => t));
        // After 3.2 more seconds, every plus indicator has been turned off.
        Engine.RunFor(3.2f);
        Assert.All(indicators, i => Assert.False(i.gameObject.activeSelf));
    }

    [Fact]
    public void TheNearestComparedGunIsTakenFromTheHudAndTheOldOneIsDropped()
    {
        MatchWorld.StartSolo();
        WeaponSlot slot = WeaponSlot(Weapon.Type.LIGHT);
        // The far gun is at 0.9 and the near one at 0.4. The slot compares the nearer one, even
        // though the far one was dropped first.
        WeaponPickup far = Beside(WeaponPickup.CreateRandom(Rarity.COUNT, Weapon.Type.LIGHT), 0.9f);
        WeaponPickup near = Beside(WeaponPickup.CreateRandom(Rarity.COUNT, Weapon.Type.LIGHT), 0.4f);
        Assert.Same(near, slot.currentComparisonPickup);
        // Pressing compare equips the near gun at once and moves the HUD highlight under this
        // slot.
        Press(slot);
        Assert.Equal(near.gunDescriptor.baseId, Me.GunDescriptors()[(int)Weapon.Type.LIGHT].baseId);
        Assert.Same(slot.transform, Get<Transform>(UIManager.Instance(), "weaponHighlight").parent);
        // After two frames the taken gun is hidden and the slot falls back to the next nearest
        // gun, the far one.
        Engine.Frames(2);
        Assert.True(near.IsHidden());
        Assert.Same(far, slot.currentComparisonPickup);
        // Taking the far gun drops the gun it replaces half a unit above the player. That gun is
        // then the nearest, so it becomes the comparison again.
        Press(slot);
        Engine.Frames(2);
        Assert.Equal(far.gunDescriptor.baseId, Me.GunDescriptors()[(int)Weapon.Type.LIGHT].baseId);
        Assert.True(far.IsHidden() && Shown(near));
        Assert.Equal(Me.transform.position + Vector3.up * 0.5f, near.transform.position);
        Assert.Same(near, slot.currentComparisonPickup);

        // Equipping over the RPC leaves the highlight where it was. Only pressing the heavy slot's
        // own button moves it.
        Me.photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, PrefabFactory.Instance.GetWeaponDescriptor(Rarity.COUNT, Weapon.Type.HEAVY), false);
        Assert.Same(slot.transform, Get<Transform>(UIManager.Instance(), "weaponHighlight").parent);
        WeaponSlot(Weapon.Type.HEAVY).GetComponent<Button>().onClick.Invoke();
        Assert.Same(WeaponSlot(Weapon.Type.HEAVY).transform, Get<Transform>(UIManager.Instance(), "weaponHighlight").parent);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void ArmourTakenFromTheHudChangesResistanceAndSpeedAndDropsThePieceItReplaces()
    {
        MatchWorld.StartSolo();
        // The clothing slots are indexed by Clothing.Type.
        ClothingSlot slot = Get<ClothingSlot[]>(UIManager.Instance(), "clothingSlots")[(int)Clothing.Type.BODY_ARMOR];
        ClothingPickup first = Beside(ClothingPickup.CreateRandom(Rarity.COMMON, Clothing.Type.BODY_ARMOR), 0.4f);
        // The first piece is taken while the slot is empty, and the second, rarer piece then
        // replaces it.
        Press(slot);
        Engine.Frames(2);
        ClothingPickup second = Beside(ClothingPickup.CreateRandom(Rarity.RARE, Clothing.Type.BODY_ARMOR), 0.4f);
        Assert.Same(second, slot.currentComparisonPickup);
        Press(slot);
        Engine.Frames(2);
        // The expected values add the upgrade-level bonuses to fixed base values and pass them
        // through the same ActualArmor and ActualSpeed conversions. They are compared to four
        // decimals.
        Assert.Equal(Clothing.ActualArmor(0.4f + Clothing.ArmorBonus(GameController.armorLevel)), Get<float>(Me, "damageResistance"), 4);
        Assert.Equal(Clothing.ActualSpeed(-0.05f + Clothing.SpeedBonus(GameController.speedLevel)), Get<float>(Me, "speedMultiplier"), 4);
        Assert.True(second.IsHidden() && Shown(first));
        Assert.Same(first, slot.currentComparisonPickup);
    }

    [Fact]
    public void AHealthPackLeftNearbyIsTakenFromTheHealthSlot()
    {
        MatchWorld.StartSolo();
        HealthSlot slot = Get<HealthSlot>(UIManager.Instance(), "healthSlot");
        HealthPickup pack = PhotonView.Find(Get<int>(Me, "healthDropId")).GetComponent<HealthPickup>();
        // The master places the player's own health drop 0.4 units to the right, near enough for
        // the health slot to compare it.
        Arena.Current().photonView.RPC("DropHealthPickup", PhotonTargets.MasterClient, Me.transform.position + Vector3.right * 0.4f, Quaternion.identity, pack.photonView.viewID);
        Engine.Frames(2);
        Assert.Same(pack, slot.currentComparisonPickup);
        Press(slot);
        // The count text changes as soon as the button is pressed, before any frame runs.
        Assert.Equal("1/2", Get<Text>(UIManager.Instance(), "healthPacksText").text);
        Engine.Frames(2);
        Assert.True(pack.IsHidden());
        // With the pack taken, nothing is left to compare, and the player still has room for
        // another pack.
        Assert.Null(slot.currentComparisonPickup);
        Assert.True(Get<int>(Me, "healthPacks") == 1 && Me.HasHealthPackSpace());
    }

    [Fact]
    public void ACrateHoldsADeadPlayersThingsWhereItFellAndGivesThemBack()
    {
        MatchWorld.StartSolo();
        // The other player is 20 units away, so nothing made for it is touched by the local player
        // before the crate is dropped.
        NetworkedPlayer other = MatchWorld.AddPlayer(Me.transform.position + Vector3.right * 20f);
        Arena.Current().photonView.RPC("MakeCrate", PhotonTargets.MasterClient, other.photonView.viewID);
        Arena.Current().photonView.RPC("MakeDrops", PhotonTargets.MasterClient, other.photonView.viewID);
        CratePickup crate = Get<CratePickup>(other, "crate");
        WeaponPickup rifle = WeaponPickup.CreateRandom(Rarity.COUNT, Weapon.Type.HEAVY);
        // The other player picks up the rifle, which hides it until the crate gives it back.
        rifle.photonView.RPC("PickUp", PhotonTargets.MasterClient, other.photonView.viewID);
        HealthPickup health = PhotonView.Find(Get<int>(other, "healthDropId")).GetComponent<HealthPickup>();
        Engine.Frame();
        Assert.False(Shown(crate) || Shown(rifle) || Shown(health));

        // What the other player's client sends as it dies (NetworkedPlayer.Die).
        Vector3 fell = Me.transform.position + Vector3.right * 3f;
        crate.photonView.RPC("AddPickup", PhotonTargets.All, rifle.photonView.viewID);
        crate.photonView.RPC("AddPickup", PhotonTargets.All, health.photonView.viewID);
        // The third flag is the one that crate.heavyAmmo reports later.
        crate.photonView.RPC("SetAmmo", PhotonTargets.All, false, false, true);
        Arena.Current().photonView.RPC("DropCratePickup", PhotonTargets.All, fell, Quaternion.identity, crate.photonView.viewID);
        Engine.Frame();
        Assert.True(Shown(crate));
        Assert.Equal(new WorldPickup[] { rifle, health }, crate.contents);
        // A rifle inside the crate is not hidden, but every renderer on it is off, and it lies
        // within 0.4 units of where the crate fell.
        Assert.True(!rifle.IsHidden() && !rifle.GetComponentsInChildren<Renderer>().Any(r => r.enabled) && (rifle.transform.position - fell).magnitude < 0.4f);

        // The local player with a rifle of its own walks to it: it takes the crate's rifle ammo once, and the rifle it compares.
        Me.photonView.RPC("EquipGunWithDescriptor", PhotonTargets.All, PrefabFactory.Instance.GetWeaponDescriptor(Rarity.COMMON, Weapon.Type.HEAVY), false);
        // The player walks right to the crate, stops, and two frames let the touch and the slot
        // comparison settle.
        MatchWorld.Move(1f, 0f);
        Engine.RunFor(0.25f);
        MatchWorld.Move(0f, 0f);
        Engine.Frames(2);
        Assert.Equal(45, Get<int>(Me, "heavyAmmo"));
        // The crate's heavy-ammo flag clears when the ammo is taken, so touching the crate again
        // gives no more.
        Assert.False(crate.heavyAmmo);
        Assert.Same(rifle, WeaponSlot(Weapon.Type.HEAVY).currentComparisonPickup);
        // Taking the rifle through the slot removes it from the crate, leaving only the health
        // pack.
        Press(WeaponSlot(Weapon.Type.HEAVY));
        Assert.Equal(rifle.gunDescriptor.baseId, Me.GunDescriptors()[(int)Weapon.Type.HEAVY].baseId);
        Assert.Equal(new WorldPickup[] { health }, crate.contents);
        Assert.Empty(Engine.exceptions);
    }

    [Fact]
    public void AnOffScreenTeammateHasAMarkerOnTheScreensEdgeInItsColour()
    {
        MatchWorld.StartDuo();
        // The teammate is 60 units to the right, off screen, so a single marker is made for it.
        NetworkedPlayer mate = MatchWorld.AddPlayer(Me.transform.position + new Vector3(60f, 0f, 0f), "Ann");
        Engine.Frames(3);
        Assert.True(Me.IsTeammate(mate));
        EdgeMarker marker = EdgeMarkerController.Instance.GetComponentsInChildren<EdgeMarker>().Single();
        Assert.Equal(Color.cyan, marker.GetComponent<Image>().color);
        // The marker sits on the right edge of the marker controller's rect, compared to three
        // decimals.
        Assert.Equal(((RectTransform)EdgeMarkerController.Instance.transform).rect.xMax, marker.transform.localPosition.x, 3);
        // High above, behind the camera and to its left: the marker is on the left edge.
        mate.photonView.RPC("SpawnRPC", PhotonTargets.All, Me.transform.position + new Vector3(-10f, 30f, -17f), Quaternion.identity);
        Engine.Frames(3);
        Assert.Equal(((RectTransform)EdgeMarkerController.Instance.transform).rect.xMin, marker.transform.localPosition.x, 3);
        // Its client moves it next to the local player.
        mate.transform.position = Me.transform.position + Vector3.right;
        mate.photonView.RPC("SpawnRPC", PhotonTargets.All, mate.transform.position, Quaternion.identity);
        Engine.Frames(3);
        // Once the teammate is beside the player, the marker goes back to the controller's local
        // origin.
        Assert.Equal(Vector3.zero, marker.transform.localPosition);
    }

    [Fact]
    public void ALateJoinerIsToldWhatEachPickupHolds()
    {
        MatchWorld.StartSolo();
        OtherClient late = OtherClient.JoinRoom("Late");
        Engine.Frames(2);
        // Only pickups whose private isSetUp flag is set count, and the late joiner must receive
        // one SetUp RPC for each of them.
        WorldPickup[] setUp = Object.FindObjectsOfType<WorldPickup>().Where(p => Get<bool>(p, "isSetUp")).ToArray();
        Assert.Equal(setUp.Length, late.rpcs.Count(r => r.method == "SetUp"));
        WeaponPickup gun = Arena.Current().GetComponentInChildren<WeaponPickup>();
        // The first argument of SetUp is the gun's descriptor as JSON.
        Assert.Contains(late.rpcs, r => r.method == "SetUp" && (string)r.args[0] == JsonUtility.ToJson(gun.gunDescriptor));
    }

    [Fact]
    public void ArModeGunsHaveTheRarityAskedForButMeleeOnesAreAlwaysRare()
    {
        MatchWorld.StartSolo();
        // A fixed seed makes the 40 draws the same on every run, and they include at least one
        // melee gun.
        Random.InitState(3);
        WeaponPickup[] guns = Enumerable.Range(0, 40).Select(i => WeaponPickup.CreateRandomForArMode(Rarity.COMMON)).ToArray();
        Assert.Contains(guns, g => g.GetGunType() == Weapon.Type.MELEE);
        // Every melee gun comes out RARE even though COMMON was asked for. Every other gun keeps
        // COMMON.
        Assert.All(guns, g => Assert.Equal(g.GetGunType() == Weapon.Type.MELEE ? Rarity.RARE : Rarity.COMMON, g.gunDescriptor.rarity));
    }
}
