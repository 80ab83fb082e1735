/*
 * Checks the item layer: the prefab factory's catalogue and random descriptors, JSON round trips
 * of weapon and clothing descriptors, how heads, bodies, weapons and clothing are rigged together,
 * unlocks kept in PlayerPrefs, the object pool with its pooled effects, and one-shot sounds. Most
 * tests begin with LoadFactory, and later factory calls build items from its instance. Pooled
 * objects are returned by being deactivated, and several tests check that CreatePooled hands the
 * same object back.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class ItemsTests
{
    /// <summary>
    /// Loads a world holding only a PrefabFactory and returns the static Instance, read once
    /// World.Load has returned.
    /// </summary>
    static PrefabFactory LoadFactory()
    {
        World.Load(() => World.Add<PrefabFactory>("PrefabFactory"));
        return PrefabFactory.Instance;
    }

    [Fact]
    public void SoldierStandShowsTheSelectedHeadWithTheDefaultGunAndAgainAfterAChange()
    {
        SoldierStand stand = null;
        World.Load(() =>
        {
            World.Add<PrefabFactory>("PrefabFactory");
            // This is set before the stand is added, so the stand reads the head choice as it is
            // created.
            PlayerPrefs.SetString("selectedHead", "female_head_01");
            stand = World.Add<SoldierStand>("SoldierStand");
        });
        Transform bodyParent = stand.transform.Find("bodyParent");
        Body body = bodyParent.GetComponentInChildren<Body>();
        Assert.Equal("female_head_01", body.GetComponentInChildren<Head>().id);
        // The stand uses the default descriptor by reference, the very object
        // Weapon.defaultDescriptor holds.
        Assert.Same(Weapon.defaultDescriptor, body.GetComponentInChildren<Weapon>().descriptor);
        Assert.True(body.GetComponentInChildren<Animator>().GetBool("Menu"));
        // The layer is checked only after a frame, and the check covers inactive children too.
        Engine.Frame();
        Assert.All(body.GetComponentsInChildren<Transform>(true), t => Assert.Equal(LayerMask.NameToLayer("UI_World"), t.gameObject.layer));

        PlayerPrefs.SetString("selectedHead", "vincent_head");
        SoldierStand.Instance().Repopulate();
        // After Repopulate and a frame, exactly one body remains under bodyParent, so the old body
        // must be removed and not merely joined by the new one.
        Engine.Frame();
        Assert.Single(bodyParent.GetComponentsInChildren<Body>());
        Assert.Equal("vincent_head", bodyParent.GetComponentInChildren<Head>().id);
        Assert.NotNull(bodyParent.GetComponentInChildren<Weapon>());
    }

    [Fact]
    public void SkinPartsOfABodyShareOneMaterialOfTheHeadsSkinColour()
    {
        LoadFactory();
        Head head = Head.Create("male_head_02");
        Body body = head.CreateBody();
        body.RigHead(head);
        Engine.Frame();
        // All skin meshes, inactive ones included, are reduced to their distinct shared materials;
        // a single result means every skin part uses one material, coloured with the head's
        // skinColor.
        Material[] skins = body.GetComponentsInChildren<SkinPart>(true)
            .SelectMany(p => p.GetComponentsInChildren<MeshRenderer>(true)).Select(r => r.sharedMaterial).Distinct().ToArray();
        Assert.Single(skins);
        Assert.True(skins[0] != null);
        Assert.Equal(head.skinColor, skins[0].color);
        Assert.True(body.GetComponentsInChildren<SkinPart>(true).Length >= 4);
    }

    [Fact]
    public void DroneLaserShowsItsBeamAndFlashThenGoesBackToItsPool()
    {
        World.Load(() => { });
        // The prefab gets a beam at width multiplier 2, a glow and a muzzle flash holding a spark
        // system; lineRenderers and timeToLive are set through Engine.Set.
        GameObject prefab = Engine.RegisterPrefab("DroneLaser", go =>
        {
            var beams = new[] { World.Add<LineRenderer>("beam", go.transform), World.Add<LineRenderer>("glow", go.transform) };
            beams[0].widthMultiplier = 2f;
            World.Add<ParticleSystem>("spark", World.Add<Transform>("muzzleFlash", go.transform));
            Engine.Set(go.AddComponent<DroneLaser>(), "lineRenderers", beams);
            Engine.Set(go.GetComponent<DroneLaser>(), "timeToLive", 1f);
        });
        GameObject laser = ObjectPoolManager.CreatePooled(prefab, Vector3.zero, Quaternion.identity);
        laser.GetComponent<DroneLaser>().Show(new Vector3(0f, 1f, 0f), new Vector3(0f, 1f, 10f));
        LineRenderer beam = laser.transform.Find("beam").GetComponent<LineRenderer>();
        Transform flash = laser.transform.Find("muzzleFlash");
        Assert.Equal(2, beam.positionCount);
        // Index 1 is the end point; the flash sits at the start point and faces from start to end,
        // here along +z.
        Assert.Equal(new Vector3(0f, 1f, 10f), beam.GetPosition(1));
        Assert.Equal(new Vector3(0f, 1f, 0f), flash.position);
        Assert.True(flash.forward == Vector3.forward);
        Assert.True(flash.GetComponentInChildren<ParticleSystem>().isPlaying);

        // With timeToLive 1, the width is expected near 1.5 at the halfway point, down from 2;
        // after 1.1 seconds the laser is inactive and back in the pool.
        Engine.RunFor(0.5f);
        Assert.InRange(beam.widthMultiplier, 1.45f, 1.55f);
        Engine.RunFor(0.6f);
        Assert.False(laser.activeSelf);
        Assert.Same(laser, ObjectPoolManager.CreatePooled(prefab, Vector3.one, Quaternion.identity));
        // The pool hands back the same laser, and Show restores its width multiplier to 2.
        laser.GetComponent<DroneLaser>().Show(Vector3.zero, Vector3.right);
        Assert.Equal(2f, beam.widthMultiplier);
    }

    [Fact]
    public void APickupIndicatorShowsItsIconAndAmountThenGoesBackToThePool()
    {
        GameObject prefab = null;
        World.Load(() =>
        {
            prefab = Engine.RegisterPrefab("AmmoPickupUI", go =>
            {
                go.AddComponent<Animator>();
                // There is one child per indicator type, each holding an amount Text.
                foreach (string icon in new[] { "health", "grenade", "smg", "shotgun", "rifle" })
                    World.Add<UnityEngine.UI.Text>("amount", World.Add<Transform>(icon, go.transform));
                go.AddComponent<AmmoPickupUI>();
            });
            // Wiring pickupUIPrefab to this prefab makes CreatePickupUI spawn it.
            Engine.Set(World.Add<PrefabFactory>("PrefabFactory"), "pickupUIPrefab", prefab.GetComponent<AmmoPickupUI>());
        });
        PrefabFactory.Instance.CreatePickupUI(AmmoPickupUI.IndicatorType.SMG, 30, new Vector3(1f, 2f, 3f));
        AmmoPickupUI indicator = Object.FindObjectOfType<AmmoPickupUI>();
        Assert.Equal(new Vector3(1f, 2f, 3f), indicator.transform.position);
        // GetComponentsInChildren skips inactive objects, so finding only the smg text proves the
        // other four icons are hidden.
        Assert.Equal(new[] { "smg" }, indicator.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.transform.parent.name));
        Assert.Equal("+30", indicator.transform.Find("smg/amount").GetComponent<UnityEngine.UI.Text>().text);
        Assert.True(indicator.GetComponent<Animator>().GetBool("Grab"));
        // After 3.1 seconds the indicator is inactive and its smg icon is switched off again, and
        // the next CreatePickupUI reuses this same indicator.
        Engine.RunFor(3.1f);
        Assert.False(indicator.gameObject.activeSelf);
        Assert.False(indicator.transform.Find("smg").gameObject.activeSelf);
        PrefabFactory.Instance.CreatePickupUI(AmmoPickupUI.IndicatorType.HEALTH, 1, Vector3.zero);
        Assert.True(indicator.gameObject.activeSelf);
    }

    [Fact]
    public void ThePoolDestroysWhatItDidNotMakeAndTakesBackItsOwnLater()
    {
        World.Load(() => { });
        GameObject prefab = Engine.RegisterPrefab("Tracer", null);
        var stray = new GameObject("stray");
        // stray was never made by the pool, so it is destroyed after 0.5 seconds, while tracer
        // came from CreatePooled and is only deactivated.
        ObjectPoolManager.DestroyPooled(stray, 0.5f);
        GameObject tracer = ObjectPoolManager.CreatePooled(prefab, Vector3.zero, Quaternion.identity);
        ObjectPoolManager.DestroyPooled(tracer, 0.5f);
        // 0.3 seconds falls before the 0.5 second delay and 0.6 after it, so the first check sees
        // both objects untouched and the second sees the outcome.
        Engine.RunFor(0.3f);
        Assert.True(stray != null && tracer.activeSelf);
        Engine.RunFor(0.3f);
        Assert.True(stray == null);
        Assert.True(tracer != null && !tracer.activeSelf);
        Assert.Same(tracer, ObjectPoolManager.CreatePooled(prefab, Vector3.one, Quaternion.identity));
        Assert.Equal(Vector3.one, tracer.transform.position);
        // tracer is in use again, so a second request must build a fresh object.
        Assert.NotSame(tracer, ObjectPoolManager.CreatePooled(prefab, Vector3.zero, Quaternion.identity));
    }

    [Fact]
    public void DescriptorsRoundTripThroughJsonAndMakeTheirModels()
    {
        PrefabFactory factory = LoadFactory();
        string json = factory.GetWeaponDescriptor(Rarity.RARE, Weapon.Type.HEAVY);
        Weapon.WeaponDescriptor gun = JsonUtility.FromJson<Weapon.WeaponDescriptor>(json);
        // The descriptor passes through FromJson and ToJson unchanged.
        Assert.Equal(json, JsonUtility.ToJson(gun));
        Weapon weapon = Weapon.CreateFromDescriptor(gun);
        Assert.Same(gun, weapon.descriptor);
        Assert.Equal(Weapon.Type.HEAVY, weapon.type);
        // Unity appends "(Clone)" to the names of instantiated objects, so it is stripped before
        // the comparison with baseId.
        Assert.Equal(gun.baseId, weapon.name.Replace("(Clone)", ""));
        Assert.NotNull(weapon.thumbnailImg);
        weapon.ShowConsumableObject(false);
        Assert.False(weapon.transform.Find("consumable").gameObject.activeSelf);

        json = factory.GetClothingDescriptor(factory.RandomArmorPrefabId(Rarity.UNCOMMON, Clothing.Type.BODY_ARMOR, true, false));
        Clothing.ClothingComboDescriptor combo = JsonUtility.FromJson<Clothing.ClothingComboDescriptor>(json);
        Assert.Equal(json, JsonUtility.ToJson(combo));
        Assert.Equal(Clothing.Type.BODY_ARMOR, combo.type);
        Assert.True(combo.armorStat > 0f && combo.worldCounterpartId == -1);
        GameObject model = Clothing.CreateWorldModelFromDescriptor(combo);
        Assert.Single(model.GetComponentsInChildren<MeshRenderer>());
        // An unknown baseId makes CreateFromDescriptor return null.
        Assert.Null(Weapon.CreateFromDescriptor(new Weapon.WeaponDescriptor { baseId = "trebuchet" }));
    }

    [Fact]
    public void RandomDescriptorsHonourTheAskedRarityAndType()
    {
        PrefabFactory factory = LoadFactory();
        // Because the descriptors are random, 20 rounds run, and in every round each asked rarity
        // and type must come back as asked.
        for (int i = 0; i < 20; i++)
            foreach (Rarity rarity in new[] { Rarity.COMMON, Rarity.UNCOMMON, Rarity.RARE })
            {
                var any = JsonUtility.FromJson<Weapon.WeaponDescriptor>(factory.GetWeaponDescriptor(rarity));
                Assert.Equal(rarity, any.rarity);
                Assert.NotEqual(Weapon.defaultDescriptor.baseId, any.baseId);
                foreach (Weapon.Type type in new[] { Weapon.Type.LIGHT, Weapon.Type.MEDIUM, Weapon.Type.HEAVY })
                {
                    var gun = JsonUtility.FromJson<Weapon.WeaponDescriptor>(factory.GetWeaponDescriptor(rarity, type));
                    Assert.True(gun.rarity == rarity && gun.type == type);
                }
                // Walks the clothing types from HEAD_ARMOR to BACKPACK in enum order; each item
                // must have unlockType NONE and is recycled after the check.
                for (Clothing.Type type = Clothing.Type.HEAD_ARMOR; type <= Clothing.Type.BACKPACK; type++)
                {
                    Clothing item = factory.CreateClothingPrefab(factory.RandomArmorPrefabId(rarity, type, true, false)).GetComponent<Clothing>();
                    Assert.True(item.rarity == rarity && item.type == type && item.unlockType == Clothing.UnlockType.NONE);
                    item.Recycle();
                }
            }
        // Melee exists at RARE, while COMMON melee gives an empty string; Rarity.COUNT still
        // yields a weapon of the asked type.
        Assert.Equal(Weapon.Type.MELEE, JsonUtility.FromJson<Weapon.WeaponDescriptor>(factory.GetWeaponDescriptor(Rarity.RARE, Weapon.Type.MELEE)).type);
        Assert.Equal("", factory.GetWeaponDescriptor(Rarity.COMMON, Weapon.Type.MELEE));
        Assert.Equal(Weapon.Type.LIGHT, JsonUtility.FromJson<Weapon.WeaponDescriptor>(factory.GetWeaponDescriptor(Rarity.COUNT, Weapon.Type.LIGHT)).type);
        // Shirts are only unlocked, never found; the only one is common.
        Assert.Null(factory.RandomArmorPrefabId(Rarity.COMMON, Clothing.Type.SHIRT, true, true));
        Assert.Null(factory.RandomArmorPrefabId(Rarity.RARE, Clothing.Type.SHIRT, false, false));
        // With the last argument true, even a RARE request returns the common shirt.
        Assert.Equal("clothing_shirt_castaway", factory.RandomArmorPrefabId(Rarity.RARE, Clothing.Type.SHIRT, false, true));
    }

    [Fact]
    public void EveryIdTheGameNamesIsInTheCatalogue()
    {
        PrefabFactory factory = LoadFactory();
        string[] heads = { "male_head_00", "male_head_01", "male_head_02", "male_head_03", "female_head_00", "female_head_01",
            "female_head_02", "female_head_03", "gary_head", "barbarian_head", "vincent_head", "churchill_head" };
        // Both lists are sorted before the comparison, so only the set of twelve ids matters.
        Assert.Equal(heads.OrderBy(h => h), factory.headEntries.Select(e => e.id).OrderBy(h => h));
        foreach (string id in heads)
            Assert.Equal(!id.StartsWith("female"), Head.Create(id).male);
        foreach (string id in new[] { "clothing_shirt_castaway", "clothing_pants_00" })
            Assert.NotNull(factory.CreateClothingPrefab(id).GetComponent<Clothing>().worldModel);
        foreach (string id in new[] { "ak74", "uzi", "laserCannon", "fists" })
            Assert.Equal(id, factory.CreateWeaponPrefab(id).GetComponent<Weapon>().descriptor.baseId);
        Assert.Equal(Weapon.Type.MELEE, Weapon.defaultDescriptor.type);
        Assert.Equal(-1, Weapon.defaultDescriptor.worldCounterpartId);
        // Unknown ids give null from both Head.Create and CreateClothingPrefab.
        Assert.Null(Head.Create("nobody_head"));
        Assert.Null(factory.CreateClothingPrefab("nothing"));
    }

    [Fact]
    public void SelectedHeadFallsBackToTheDefaultAndUnlocksAreKeptByItemId()
    {
        LoadFactory();
        // With nothing stored, the choice falls back to gary_head; once defaultHeadId is set, a
        // selectedHead naming no catalogue head falls back to that id instead.
        Assert.Equal("gary_head", Head.SelectedHeadId());
        PlayerPrefs.SetString("defaultHeadId", "barbarian_head");
        PlayerPrefs.SetString("selectedHead", "someone_removed");
        Assert.Equal("barbarian_head", Head.SelectedHeadId());

        Assert.True(Head.Create("male_head_03").IsUnlocked());
        Head vincent = Head.Create("vincent_head");
        Assert.False(vincent.IsUnlocked());
        // A head's unlock is a PlayerPrefs int keyed by its id, and the Head created earlier sees
        // the change.
        PlayerPrefs.SetInt("vincent_head", 1);
        Assert.True(vincent.IsUnlocked());

        Clothing shirt = PrefabFactory.Instance.CreateClothingPrefab("clothing_shirt_castaway").GetComponent<Clothing>();
        Assert.False(shirt.IsUnlocked());
        // Unlocking by id also changes an already created Clothing.
        Clothing.UnlockId("clothing_shirt_castaway");
        Assert.True(shirt.IsUnlocked());
    }

    [Fact]
    public void ABodyHoldsOneWeaponAndWearsOneItemOfATypeInItsGendersParts()
    {
        PrefabFactory factory = LoadFactory();
        Head head = Head.Create("female_head_00");
        Body body = head.CreateBody();
        body.RigHead(head);
        Weapon uzi = factory.CreateWeaponPrefab("uzi").GetComponent<Weapon>();
        body.RigWeapon(uzi);
        // The second RigWeapon replaces the first: the fists are held and the uzi is deactivated.
        body.RigWeapon(Weapon.CreateFromDescriptor(Weapon.defaultDescriptor));
        Assert.Equal("fists", body.GetComponentInChildren<Weapon>().descriptor.baseId);
        Assert.False(uzi.gameObject.activeSelf);

        foreach (string id in new[] { "helmet_common", "helmet_rare" })
            body.RigClothing(factory.CreateClothingPrefab(id).GetComponent<Clothing>(), true, true);
        body.RigClothing(factory.CreateClothingPrefab("clothing_shirt_castaway").GetComponent<Clothing>(), true, true);
        Clothing[] worn = body.GetComponentsInChildren<Clothing>();
        // The worn items are listed helmet first, then shirt, an order that worn[0] and worn[1]
        // below rely on.
        Assert.Equal(new[] { "helmet_rare", "clothing_shirt_castaway" }, worn.Select(c => c.id));
        Assert.All(body.GetComponentsInChildren<ClothingPart>(), p => Assert.False(p.male));
        // The shirt's skin part shares the head's material, and the helmet hangs from headPivot.
        Assert.Same(body.GetComponentInChildren<Head>().GetComponentInChildren<MeshRenderer>(true).sharedMaterial,
            worn[1].GetComponentInChildren<SkinPart>().GetComponentInChildren<MeshRenderer>().sharedMaterial);
        Assert.Same(body.headPivot, worn[0].transform.parent);
    }

    /// <summary>
    /// "One shot audio" is the name Unity gives the temporary object made by
    /// AudioSource.PlayClipAtPoint.
    /// </summary>
    static AudioSource OneShot() { return GameObject.Find("One shot audio").GetComponent<AudioSource>(); }

    [Fact]
    public void AnEmoteEffectPlaysItsParticlesAndItsSound()
    {
        MenuWorld.StartReturning();
        EmoteEffect emote = World.Add<EmoteEffect>("emote");
        ParticleSystem particles = emote.gameObject.AddComponent<ParticleSystem>();
        emote.sound = GameSound.Menu_Coin_ChaChing;
        // Play must start the attached particles and the sound, which is checked through the
        // one-shot object's clip name.
        emote.Play();
        Assert.True(particles.isPlaying);
        Assert.Equal("Menu_Coin_ChaChing", OneShot().clip.name);
    }

    [Fact]
    public void DinoSoundsPlayEachActionsSoundWhereTheDinoIs()
    {
        MenuWorld.StartReturning();
        DinoSounds sounds = World.Add<DinoSounds>("dino");
        sounds.transform.position = new Vector3(4f, 0f, 2f);
        sounds.deathSound = GameSound.Gameplay_Bite;
        sounds.deathVolume = 0.5f;
        // The one-shot source must carry the death clip, a volume of 0.5 and the dino's position.
        sounds.PlayDeathSound();
        AudioSource played = OneShot();
        Assert.Equal("Gameplay_Bite", played.clip.name);
        Assert.Equal(0.5f, played.volume);
        Assert.True(played.transform.position == sounds.transform.position);
    }
}
