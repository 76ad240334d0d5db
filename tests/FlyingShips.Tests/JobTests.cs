/*
 * Each fact builds a fresh World in a using block, so whatever it sets up is disposed when that
 * fact ends. It drives the mod by crafting through InventoryGui, holding keys through the static
 * Input.HeldKeys, and stepping time with Hold, Until and Engine. It then asserts on messages,
 * status effects, rigidbody motion, inventories and the GUI draws the stub records. Tests that add
 * keys to HeldKeys directly clear them again, because that set is shared by every test.
 * OwnedPatches gives the load and unload tests one number for everything Harmony holds under the
 * mod's GUID.
 */
using System.IO;
using System.Linq;
using FlyingShips.Components;
using FlyingShips.Config;
using FlyingShips.Flight;
using FlyingShips.UI;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace FlyingShips.Tests;

/// <summary>One test a job of shared/jobs.md, each run from its start.</summary>
public class JobTests
{
    /// <summary>
    /// Counts prefixes and postfixes rather than patched methods, so a method with both a prefix
    /// and a postfix from this mod adds 2. Transpilers and finalizers are not counted at all.
    /// </summary>
    internal static int OwnedPatches() => Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
        .Sum(p => p.Prefixes.Concat(p.Postfixes).Count(x => x.owner == FlyingShipsMod.ModGUID));

    [Fact]
    public void Load_binds_settings_texts_buttons_effects_and_every_patch()
    {
        using var w = new World();
        // Each "key = value" line in the written config file is one bound setting, so 14 settings
        // must have been written.
        Assert.Equal(14, File.ReadAllLines(World.ConfigPath).Count(l => l.Contains(" = ")));
        Assert.Equal("Flight mode enabled", Localization.instance.Localize("$fs_flight_on"));
        // PageDown alone must read as the descend button and not the ascend one. The key is
        // cleared straight after, since HeldKeys is static.
        Input.HeldKeys.Add(KeyCode.PageDown);
        Assert.True(ZInput.GetButton(FlyingShipsMod.DescendButton));
        Assert.False(ZInput.GetButton(FlyingShipsMod.AscendButton));
        Input.HeldKeys.Clear();
        Assert.NotNull(ObjectDB.instance.GetStatusEffect(FlightStatusEffect.Effect.StatusEffect.NameHash()));
        Assert.NotNull(ObjectDB.instance.GetStatusEffect(FlightCoreStatusEffect.Effect.StatusEffect.NameHash()));
        Assert.Equal(13, OwnedPatches());
    }

    [Fact]
    public void Unload_detaches_the_handlers_and_removes_the_patches()
    {
        // No World here: the mod is added and destroyed before GameWorld.Start. What follows
        // checks that destroying it leaves no patches, no fuel prefab and no OnItemsRegistered
        // handler behind.
        GameWorld.Create();
        var mod = new GameObject("BepInEx_Manager").AddComponent<FlyingShipsMod>();
        Object.DestroyImmediate(mod.gameObject);
        GameWorld.Start();
        Assert.Equal(0, OwnedPatches());
        Assert.Null(PrefabManager.Instance.GetPrefab(FlyingShipsMod.FlightFuelPrefab));
        // Reads the static event's backing field by reflection; null means every handler was
        // removed.
        Assert.Null(AccessTools.Field(typeof(ItemManager), nameof(ItemManager.OnItemsRegistered)).GetValue(null));
    }

    [Fact]
    public void Fuel_items_are_tinted_surtling_core_clones_crafted_at_the_forge()
    {
        using var w = new World();
        w.Bag.AddItem("GreydwarfEye", 6);
        w.Bag.AddItem("Resin", 50);
        w.Bag.AddItem("Bronze", 20);
        InventoryGui.instance.Craft(w.Player, "FlyingShipFuel_5x");
        // The 5x recipe yields five Normal-tier items. The zero resin left after the Weak craft
        // shows the two recipes together used all 55 resin given.
        Assert.Equal(5, FlightFuel.CountFuelByTier(w.Bag, FuelTier.Normal));
        w.Bag.AddItem("Resin", 5);
        InventoryGui.instance.Craft(w.Player, "FlyingShipFuel_Weak");
        Assert.Equal(1, FlightFuel.CountFuelByTier(w.Bag, FuelTier.Weak));
        Assert.Equal(0, w.Bag.CountItems("$item_resin"));

        var pure = PrefabManager.Instance.GetPrefab(FuelTiers.PurePrefab);
        Assert.Equal("forge", ObjectDB.instance.GetRecipe(FuelTiers.PurePrefab).m_craftingStation);
        Assert.Equal("$item_esencja_lotu_pure_desc", pure.GetComponent<ItemDrop>().m_itemData.m_shared.m_description);
        Assert.NotNull(pure.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0]);
        Assert.NotNull(pure.transform.Find("FlyingShipFuelBlueVisual"));
        Assert.False(pure.transform.Find("model").GetComponent<Renderer>().enabled);
        Assert.Equal("$item_surtlingcore", ZNetScene.instance.GetPrefab("SurtlingCore").GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
    }

    [Fact]
    public void Flight_cores_upgrade_from_the_core_below()
    {
        using var w = new World();
        foreach (var (item, n) in new[] { ("SurtlingCore", 5), ("Bronze", 20), ("Resin", 20), ("Obsidian", 10), ("DragonTear", 5) })
            w.Bag.AddItem(item, n);
        InventoryGui.instance.Craft(w.Player, "FlightCore_I");
        InventoryGui.instance.Craft(w.Player, "FlightCore_II");
        var core = Assert.Single(w.Bag.GetAllItems());
        Assert.Equal((FlightCore.CoreNameII, 1, 2f), (core.m_shared.m_name, core.m_shared.m_maxStackSize, core.m_shared.m_weight));
        // The icon pixel at (60, 32) is compared with its alpha forced to 1, so only its colour is
        // checked.
        Assert.Equal(new Color(0.3f, 0.6f, 1f), core.m_shared.m_icons[0].texture.GetPixel(60, 32) with { a = 1f });
        // Crafting core III from what remains changes nothing: the single item is still the tier
        // II core.
        InventoryGui.instance.Craft(w.Player, "FlightCore_III");
        Assert.Equal(FlightCore.CoreNameII, Assert.Single(w.Bag.GetAllItems()).m_shared.m_name);
    }

    [Fact]
    public void Flying_ships_are_in_the_hammer_table_with_cost_storage_and_efficiency()
    {
        using var w = new World();
        // Each row is the piece name, the vanilla boat it copies, its fuel tier, the fuel cost,
        // the storage width and height, and the fuel efficiency.
        foreach (var (name, boat, fuel, cost, width, height, efficiency) in new[] {
            ("FlyingRaft", "Raft", FuelTiers.WeakPrefab, 5, 3, 2, 1f),
            ("FlyingKarve", "Karve", FuelTiers.NormalPrefab, 10, 4, 3, 0.7f),
            ("FlyingVikingShip", "VikingShip", FuelTiers.PurePrefab, 15, 6, 4, 0.5f) })
        {
            var piece = w.Build(name).GetComponent<Piece>();
            // None of the water, ground-only or no-in-water flags is set, so placement is not
            // limited by terrain.
            Assert.False(piece.m_waterPiece || piece.m_groundOnly || piece.m_noInWater);
            var vanilla = ZNetScene.instance.GetPrefab(boat).GetComponent<Piece>().m_resources;
            // The recipe must be the vanilla boat's resources in their own order, with the fuel
            // appended last.
            Assert.Equal(vanilla.Select(r => (r.m_resItem.name, r.m_amount)).Append((fuel, cost)),
                piece.m_resources.Select(r => (r.m_resItem.name, r.m_amount)));
            Assert.Contains("$fs_ship_storage", piece.m_description);
            var storage = Assert.Single(w.Ship.GetComponentsInChildren<Container>());
            Assert.Equal(("$fs_ship_storage_name", width, height), (storage.m_name, storage.m_width, storage.m_height));
            Assert.True(storage.GetInventory().AddItem("Wood", 1));
            Assert.Equal(efficiency, w.Flight.FuelEfficiency);
        }
    }

    [Fact]
    public void Take_off_needs_fuel_and_a_fresh_page_up()
    {
        using var w = new World();
        // A take-off attempt with no fuel must fail with the named fuel message.
        w.TakeOff(amount: 0);
        Assert.False(w.Flight.IsFlying);
        Assert.Contains("No fuel: Flight Essence", w.Messages);
        w.Bag.AddItem(FuelTiers.NormalPrefab, 1);
        // PageUp held straight after the failed attempt is not taken as a new press. Only a
        // release of 0.1 s followed by a new press takes off.
        w.Hold(0.5f, KeyCode.PageUp);
        Assert.False(w.Flight.IsFlying);
        w.Hold(0.1f);
        w.Hold(0.1f, KeyCode.PageUp);
        Assert.True(w.Flight.IsFlying);
        Assert.False(w.Body.useGravity);
        Assert.Equal(5f, w.Flight.Glow.intensity);
        Assert.True(w.Ship.GetComponentsInChildren<ParticleSystem>().Single(p => p.name == "FS_StartBurst").isPlaying);
        // The last two messages are the enable text and the warning that fuel is only in the
        // inventory. The PageUp control hint appears exactly once.
        Assert.Equal(new[] { "Flight mode enabled", "Fuel only in inventory - you'll land in emergency if needed" }, w.Messages.Skip(w.Messages.Count - 2));
        Assert.Single(w.Messages, m => m.StartsWith("Flight mode: PageUp"));
    }

    [Fact]
    public void Flying_drives_climbs_turns_banks_and_furls_the_sail()
    {
        using var w = new World();
        // After a 2 s climb the vertical speed is 8. Holding W and D for 2 s then gives a forward
        // speed of 12, a yaw rate of 1.5 and a bank past -10 degrees.
        w.TakeOff(climb: 2f);
        Assert.Equal(8f, w.Body.linearVelocity.y, 2);
        w.Hold(2f, KeyCode.W, KeyCode.D);
        Assert.Equal(12f, w.Speed, 2);
        Assert.Equal(1.5f, w.Body.angularVelocity.y, 2);
        Assert.True(w.Flight.CurrentBank < -10f);
        Assert.Equal(0f, Traverse.Create(w.Ship).Field<float>("m_sailPosition").Value);
        Assert.False(w.Ship.transform.Find("ControlGui").gameObject.activeSelf);
        Assert.True(w.Ship.GetComponentInChildren<TrailRenderer>().emitting);
        // Keys are released here; after 0.5 s of settling, the heading must not drift over the
        // next 2.5 s and the bank returns to 0.
        w.Hold(0.5f);
        float heading = w.Ship.transform.eulerAngles.y;
        w.Hold(2.5f);
        Assert.Equal(heading, w.Ship.transform.eulerAngles.y, 0);
        Assert.True(w.Ship.GetComponent<ShipBob>().shouldBob);
        Assert.Equal(0f, w.Flight.CurrentBank, 0);
    }

    [Fact]
    public void Fuel_burns_weakest_first_from_the_ship_before_the_player()
    {
        using var w = new World();
        w.Bag.AddItem(FuelTiers.WeakPrefab, 1);
        // The ship starts with one Normal essence and the bag holds one Weak. The Weak added to
        // storage is burned first, after 60 s, while the bag's Weak stays put.
        w.TakeOff(fuel: FuelTiers.NormalPrefab, amount: 1);
        w.Storage.AddItem(FuelTiers.WeakPrefab, 1);
        float first = w.Until(() => w.Messages.Contains("Burned Weak Flight Essence"), 65f);
        Assert.Equal(60f, first, 0);
        Assert.Equal((1, 1), (FlightFuel.CountFuel(w.Storage), FlightFuel.CountFuel(w.Bag)));
        Assert.Equal(FuelTier.Normal, FlightFuel.GetTier(w.Storage.GetAllItems()[0]));
        Assert.True(w.Ship.GetComponentsInChildren<ParticleSystem>().Single(p => p.name == "FS_FuelSpark").isPlaying);
        // The storage's Normal essence burns 30 s later, leaving the storage empty while the bag
        // still holds its Weak.
        Assert.Equal(30f, w.Until(() => w.Messages.Contains("Burned Flight Essence"), 35f), 0);
        Assert.Equal(0, FlightFuel.CountFuel(w.Storage));
    }

    [Fact]
    public void Out_of_fuel_the_ship_descends_then_lands_in_emergency()
    {
        // The config text sets FuelPerMinute to 6, so the single essence runs out within the 10 s
        // limit.
        using var w = new World("[Flight]\nFuelPerMinute = 6\n");
        w.TakeOff(fuel: FuelTiers.NormalPrefab, amount: 1, climb: 3f);
        w.Until(() => w.Flight.ForcedDescent, 10f);
        Assert.Equal(new[] { "That was the last Flight Essence!", "Fuel depleted! Ship descending in emergency..." }, w.Messages.Skip(w.Messages.Count - 2));
        Assert.Equal(0f, w.Flight.Glow.intensity);
        // During forced descent the input is overridden: PageUp cannot stop the sink of 5, W gives
        // no forward speed, and the turn rate drops to 0.6 of the normal 1.5.
        w.Hold(1.5f, KeyCode.PageUp, KeyCode.W, KeyCode.D);
        Assert.Equal(-5f, w.Body.linearVelocity.y, 2);
        Assert.Equal(0f, w.Speed, 2);
        Assert.Equal(1.5f * 0.6f, w.Body.angularVelocity.y, 2);
        w.Until(() => w.Body.useGravity, 10f);
        // The ship is set down at a height between 2.8 and 3 once gravity is back on.
        Assert.InRange(w.Height, 2.8f, 3f);
        Assert.Equal("Emergency landing. Refill Flight Essence.", w.Messages.Last());
        Assert.False(w.Flight.IsFlying || w.Flight.ForcedDescent);
    }

    [Fact]
    public void Page_down_eases_the_sink_and_lands()
    {
        using var w = new World();
        w.TakeOff(climb: 2.5f);
        w.Hold(4f);
        Input.HeldKeys.Add(KeyCode.PageDown);
        float sink = 0f;
        // The sink speed is sampled on every step while still flying, so the last sample is the
        // speed just before landing. It must stay between -1 and -3.5.
        w.Until(() => { if (w.Flight.IsFlying) sink = w.Body.linearVelocity.y; return !w.Flight.IsFlying; }, 10f);
        Input.HeldKeys.Clear();
        Assert.InRange(sink, -3.5f, -1f);
        Assert.True(w.Body.useGravity);
        Assert.Equal("Landing complete", w.Messages.Last());
        // One more step is needed before the control GUI is shown again and the trail stops
        // emitting.
        Engine.Step();
        Assert.True(w.Ship.transform.Find("ControlGui").gameObject.activeSelf);
        Assert.False(w.Ship.GetComponentInChildren<TrailRenderer>().emitting);
        Assert.DoesNotContain(w.Effects, e => e.StartsWith("Esencja Lotu"));
    }

    [Fact]
    public void The_highest_core_in_storage_boosts_the_ship_and_shows_its_effect()
    {
        using var w = new World();
        w.TakeOff("FlyingKarve");
        w.Storage.AddItem("FlightCore_I", 1);
        w.Hold(1f);
        // Holding for a second must not repeat the activation message for core I.
        Assert.Single(w.Messages, "Rdzeń Lotu I aktywny");
        w.Storage.AddItem("FlightCore_III", 1);
        w.Hold(3f, KeyCode.W);
        // With core III in storage the forward speed rises to 18, and the effect icon turns to its
        // yellow tint.
        Assert.Equal(18f, w.Speed, 2);
        Assert.Contains("Rdzeń Lotu III", w.Effects);
        Assert.Equal(new Color(1f, 0.8f, 0.2f), FlightCoreStatusEffect.Effect.StatusEffect.m_icon.texture.GetPixel(60, 32) with { a = 1f });
        // The height cap is the core bonus plus the configured maximum, 350 in all for tier III.
        Assert.Equal((FlightCoreTier.TierIII, 350f), (w.Flight.CoreTier, w.Flight.CoreHeightBonus + FlightConfig.MaxFlightHeight.Value));
    }

    [Fact]
    public void The_flight_effect_shows_the_fuel_count_while_flying()
    {
        using var w = new World();
        w.Bag.AddItem(FuelTiers.NormalPrefab, 2);
        w.TakeOff(amount: 3);
        w.Storage.AddItem(FuelTiers.NormalPrefab, 1);
        w.Hold(0.1f);
        // The count adds the bag's 2, the 3 given at take-off and the 1 put in storage.
        Assert.Contains("Esencja Lotu: 6", w.Effects);
        // Clearing IsFlying directly is enough for the effect to be removed on the next step.
        w.Flight.IsFlying = false;
        w.Hold(0.1f);
        Assert.Empty(w.Effects);
    }

    [Fact]
    public void The_fuel_hud_draws_ship_and_player_fuel_out_of_twenty()
    {
        using var w = new World();
        w.Bag.AddItem(FuelTiers.NormalPrefab, 2);
        w.TakeOff(amount: 3);
        w.Hold(1.5f);
        // Six textures are drawn, and the second is a 50-wide yellow bar. Once the player stops
        // steering, no textures are drawn at all.
        Assert.Equal(6, GUI.Draws.Count);
        Assert.Equal((50f, new Color(1f, 0.9f, 0.2f)), (GUI.Draws[1].rect.width, GUI.Draws[1].color));
        w.Player.StopShipControl();
        w.Hold(0.5f);
        Assert.Empty(GUI.Draws);
    }

    [Fact]
    public void A_ship_steered_by_another_client_copies_its_state_from_the_zdo()
    {
        using var w = new World();
        w.Build();
        w.Player.StopShipControl();
        var zdo = w.Ship.GetComponent<ZNetView>().GetZDO();
        // Values are written straight into the ZDO after the local player stops steering. One step
        // later the ship mirrors them, and IsOwner being false confirms it read them rather than
        // wrote them.
        zdo.Set(FlightZdo.ZdoFuelTimerKey, 12f);
        zdo.Set(FlightZdo.ZdoForcedDescentKey, true);
        zdo.Set(FlightZdo.ZdoEngineOnKey, true);
        Engine.Step();
        Assert.Equal((12f, true, 5f), (w.Flight.FuelTimer, w.Flight.ForcedDescent, w.Flight.Glow.intensity));
        Assert.False(w.Ship.GetComponent<ZNetView>().IsOwner());
    }

    [Fact]
    public void A_ship_in_forced_descent_takes_no_damage()
    {
        using var w = new World();
        w.TakeOff(climb: 2f);
        var hull = w.Ship.GetComponent<WearNTear>();
        w.Flight.ForcedDescent = true;
        hull.Damage(new HitData { m_damage = 50f });
        // During forced descent the 50 damage is ignored; once forced descent is cleared, the same
        // hit takes health from 1000 to 950.
        Assert.Equal(1000f, hull.m_health);
        w.Flight.ForcedDescent = false;
        hull.Damage(new HitData { m_damage = 50f });
        Assert.Equal(950f, hull.m_health);
    }

    [Fact]
    public void The_plugins_items_get_their_drop_prefab_back()
    {
        using var w = new World();
        var fuel = PrefabManager.Instance.GetPrefab(FuelTiers.WeakPrefab).GetComponent<ItemDrop>().m_itemData.Clone();
        fuel.m_dropPrefab = null;
        // The clone is added to the item list directly, bypassing AddItem. The 2.1 s run gives the
        // mod time to restore the missing drop prefab.
        w.Bag.GetAllItems().Add(fuel);
        Engine.Run(2.1f);
        Assert.Equal(FuelTiers.WeakPrefab, fuel.m_dropPrefab.name);
        var prefab = PrefabManager.Instance.GetPrefab(FuelTiers.PurePrefab);
        Assert.Same(prefab, UnityEngine.Object.Instantiate(prefab).GetComponent<ItemDrop>().m_itemData.m_dropPrefab);
        Assert.NotNull(ObjectDB.instance.GetItemPrefab("FlyingShipFuel_5x"));
        Assert.Contains(PrefabManager.Instance.GetPrefab("FlightCore_III"), ObjectDB.instance.m_items);
        w.Bag.AddItem(FuelTiers.WeakPrefab, 1);
        // After a relog the fuel item still resolves to its own drop prefab.
        Assert.Equal(new[] { FuelTiers.WeakPrefab }, GameWorld.Relog().GetInventory().GetAllItems().Select(i => i.m_dropPrefab.name));
    }

    [Fact]
    public void The_flight_sound_plays_only_while_the_local_driver_flies()
    {
        using var w = new World();
        w.TakeOff();
        Engine.Step();
        // The flight sound is taken to be the ship's last AudioSource. It must loop and be fully
        // 3D while the driver flies, and stop after control ends and one step passes.
        var sound = w.Ship.gameObject.GetComponents<AudioSource>().Last();
        Assert.True(sound.isPlaying && sound.loop && sound.spatialBlend == 1f);
        Assert.Equal("raft_sfx", sound.clip.name);
        w.Player.StopShipControl();
        Engine.Step();
        Assert.False(sound.isPlaying);
    }

    [Fact]
    public void A_fuel_only_container_hands_anything_else_to_the_player_or_drops_it()
    {
        using var w = new World();
        var chest = Object.Instantiate(ZNetScene.instance.GetPrefab("piece_chest_wood"));
        var container = chest.GetComponent<Container>();
        // The filter's Container is set by hand, since the chest is placed without a World ship.
        chest.AddComponent<FuelSlotFilter>().Container = container;
        container.GetInventory().AddItem(FuelTiers.PurePrefab, 2);
        container.GetInventory().AddItem("Resin", 3);
        Engine.Step();
        // The Pure essence stays in the chest while the resin moves to the nearby player's bag.
        Assert.Equal(FuelTier.Pure, FlightFuel.GetTier(Assert.Single(container.GetInventory().GetAllItems())));
        Assert.Equal(3, w.Bag.CountItems("$item_resin"));
        // With the player moved 8 units away, the iron is not handed over but dropped as an active
        // ItemDrop at (0, 1.5, 0).
        w.Player.transform.position = new Vector3(8f, 0f, 0f);
        container.GetInventory().AddItem("Iron", 1);
        Engine.Step();
        var drop = Engine.Objects.Select(o => o.GetComponent<ItemDrop>()).Single(d => d != null && d.m_itemData.m_shared.m_name == "$item_iron" && d.gameObject.activeInHierarchy);
        Assert.Equal(new Vector3(0f, 1.5f, 0f), drop.transform.position);
    }

    [Fact]
    public void Settings_in_the_file_change_the_flight()
    {
        // The first World only writes the default config file. The edited text is then fed to a
        // second World, which must keep the edit in the file.
        using (new World()) { }
        File.WriteAllText(World.ConfigPath, File.ReadAllText(World.ConfigPath).Replace("ForwardSpeed = 12", "ForwardSpeed = 20"));
        using var w = new World(File.ReadAllText(World.ConfigPath));
        w.TakeOff(climb: 1f);
        w.Hold(4f, KeyCode.W);
        Assert.Equal(20f, w.Speed, 2);
        Assert.Contains("ForwardSpeed = 20", File.ReadAllText(World.ConfigPath));
    }

    [Fact]
    public void Texts_show_in_the_games_language()
    {
        using var w = new World();
        Localization.instance.SetLanguage("Polish");
        w.TakeOff();
        Assert.Contains("Tryb lotu włączony", w.Messages);
        // The language is switched back to English so that later text checks see English.
        Localization.instance.SetLanguage("English");
        Assert.Equal("Weak Flight Essence", Localization.instance.Localize(FuelTiers.WeakName));
    }
}
