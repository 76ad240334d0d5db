/*
 * Tests the flight rules through a simulated World: where fuel is taken from, how fuel and core
 * tiers are read, the burn interval, the height ceiling, the guard against landing damage, the
 * fuel bar colour, and that the other patches still apply when one patch class fails. Each test
 * builds its own World with using, so the config text and setup it is given stay within that test.
 * Time passes through w.Hold, w.Until and Engine.Run.
 */
using System;
using System.Linq;
using FlyingShips.Config;
using FlyingShips.Flight;
using FlyingShips.Patches;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace FlyingShips.Tests;

/// <summary>The rules and branches that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void Fuel_comes_from_the_player_only_when_the_ship_has_none()
    {
        using var w = new World();
        w.Build();
        // Pure is added before Normal, yet Normal is consumed first. The ship holds no fuel here,
        // so both items come from the bag, and a third call finds nothing left.
        w.Bag.AddItem(FuelTiers.PurePrefab, 1);
        w.Bag.AddItem(FuelTiers.NormalPrefab, 1);
        Assert.Equal(FuelTier.Normal, FlightFuel.GetNextConsumableTier(w.Ship, w.Player));
        Assert.Equal((true, FuelTier.Normal), FlightFuel.ConsumeFuelTiered(w.Ship, w.Player));
        Assert.Equal((true, FuelTier.Pure), FlightFuel.ConsumeFuelTiered(w.Ship, w.Player));
        Assert.Equal((false, FuelTier.None), FlightFuel.ConsumeFuelTiered(w.Ship, w.Player));
        Assert.False(FlightFuel.HasFuel(w.Ship, w.Player));
    }

    [Fact]
    public void A_tier_is_read_from_the_name_first_then_from_the_drop_prefab()
    {
        using var w = new World();
        var item = PrefabManager.Instance.GetPrefab(FuelTiers.WeakPrefab).GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = PrefabManager.Instance.GetPrefab(FuelTiers.PurePrefab);
        // The Weak name takes priority over the Pure drop prefab.
        Assert.Equal(FuelTier.Weak, FlightFuel.GetTier(item));
        item.m_shared = new ItemDrop.ItemData.SharedData { m_name = "$item_renamed" };
        // After the rename, the name no longer matches any tier, so the tier comes from the drop
        // prefab instead.
        Assert.Equal(FuelTier.Pure, FlightFuel.GetTier(item));
        item.m_dropPrefab = ZNetScene.instance.GetPrefab("Resin");
        Assert.Equal(FuelTier.None, FlightFuel.GetTier(item));
        // Null shared data with a non-fuel drop prefab must still give None.
        item.m_shared = null;
        Assert.Equal(FuelTier.None, FlightFuel.GetTier(item));
    }

    [Fact]
    public void The_highest_core_wins_whatever_the_order()
    {
        using var w = new World();
        w.Build("FlyingKarve");
        w.Storage.AddItem("FlightCore_II", 1);
        w.Storage.AddItem("FlightCore_I", 1);
        // TierII was added before TierI and still wins. A null storage gives None.
        Assert.Equal(FlightCoreTier.TierII, FlightCore.GetTier(w.Storage));
        w.Storage.AddItem("FlightCore_III", 1);
        Assert.Equal(FlightCoreTier.TierIII, FlightCore.GetTier(w.Storage));
        Assert.Equal(FlightCoreTier.None, FlightCore.GetTier(null));
    }

    [Fact]
    public void The_burn_interval_scales_with_efficiency_core_and_fuel_per_minute()
    {
        using var w = new World("[Flight]\nFuelPerMinute = 2\n");
        w.Build("FlyingKarve");
        w.Storage.AddItem("FlightCore_III", 1);
        w.Storage.AddItem(FuelTiers.NormalPrefab, 2);
        w.Hold(0.02f, KeyCode.PageUp);
        float seconds = w.Until(() => w.Messages.Contains("Burned Flight Essence"), 40f);
        // The first burn is expected at 60·0.7/0.65/2 ≈ 32.3 s, checked to one decimal place.
        Assert.Equal(60f * 0.7f / 0.65f / 2f, seconds, 1);
        // With FuelPerMinute at zero, 700 more seconds burn nothing, so one of the two items
        // remains and the ship keeps flying.
        FlightConfig.FuelPerMinute.Value = 0f;
        Engine.Run(700f);
        Assert.Equal(1, FlightFuel.CountFuel(w.Storage));
        Assert.True(w.Flight.IsFlying);
    }

    [Fact]
    public void Above_the_ceiling_the_ship_is_pulled_down()
    {
        using var w = new World("[Flight]\nMaxFlightHeight = 10\n");
        w.TakeOff(climb: 6f);
        // A 6 m climb past the 10 m ceiling ends between 10 and 11 m with the ship already moving
        // down.
        Assert.InRange(w.Height, 10f, 11f);
        Assert.True(w.Body.linearVelocity.y < 0f);
    }

    [Fact]
    public void Landing_damage_is_blocked_only_when_descending_below_five_metres()
    {
        using var w = new World();
        w.TakeOff(climb: 0.5f);
        var hull = w.Ship.GetComponent<WearNTear>();
        // Returns the health lost to one 10-point hit, so 0 means the damage was blocked.
        float Hit() { float before = hull.m_health; hull.Damage(new HitData { m_damage = 10f }); return before - hull.m_health; }
        Assert.Equal(10f, Hit());
        w.Hold(2f, KeyCode.PageUp);
        w.Flight.CurrentVerticalSpeed = -1f;
        // Descending while still above five metres does not block the damage.
        Assert.Equal(10f, Hit());
        Input.HeldKeys.Add(KeyCode.PageDown);
        // PageDown is held until the ship drops below 5 m and is released before the hit.
        w.Until(() => w.Height < 5f, 10f);
        Input.HeldKeys.Clear();
        Assert.Equal(0f, Hit());
        // Once flying stops, the guard no longer applies.
        w.Flight.IsFlying = false;
        Assert.Equal(10f, Hit());
    }

    [Fact]
    public void The_fuel_bar_colour_follows_the_count()
    {
        using var w = new World();
        w.TakeOff(amount: 1);
        w.Hold(1.5f);
        // Draws[1] is read as the fuel bar. With one item, green and blue must each be a fifth of
        // red.
        var red = GUI.Draws[1].color;
        Assert.Equal(0.2f, red.g / red.r, 3);
        Assert.Equal(0.2f, red.b / red.r, 3);
        Assert.InRange(red.r, 0.6f, 1f);
        // Additions accumulate, so each colour is checked at a higher count than the one before.
        foreach (var (add, colour) in new[] { (2, new Color(1f, 0.55f, 0.1f)), (3, new Color(1f, 0.9f, 0.2f)), (1, new Color(0.9f, 0.95f, 1f)) })
        {
            w.Storage.AddItem(FuelTiers.NormalPrefab, add);
            w.Hold(0.3f);
            Assert.Equal(colour, GUI.Draws[1].color);
        }
    }

    [Fact]
    public void A_failing_patch_class_is_skipped_and_the_others_apply()
    {
        var harmony = new Harmony("tests.failing-patch");
        // The prefix wraps Harmony's per-class patching, so only SailBlockPatch fails while the
        // World applies the rest.
        harmony.Patch(AccessTools.Method(typeof(PatchClassProcessor), nameof(PatchClassProcessor.Patch)),
            prefix: new HarmonyMethod(typeof(RuleTests), nameof(FailSailBlock)));
        try
        {
            using var w = new World();
            Assert.Equal(12, JobTests.OwnedPatches());
            // UpdateSail must carry no patch owned by the mod.
            Assert.DoesNotContain(FlyingShipsMod.ModGUID, Harmony.GetPatchInfo(AccessTools.Method(typeof(Ship), "UpdateSail"))?.Owners.ToArray() ?? new string[0]);
        }
        finally { harmony.UnpatchAll(harmony.Id); }
    }

    static void FailSailBlock(PatchClassProcessor __instance)
    {
        // The private containerType field names the class being processed, which picks out the one
        // to refuse.
        if (Traverse.Create(__instance).Field<Type>("containerType").Value == typeof(SailBlockPatch))
            throw new InvalidOperationException("patch refused");
    }
}
