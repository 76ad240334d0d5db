/*
 * Finds and removes flight fuel items, checking the ship's container first and then the player's
 * inventory. An item counts as fuel when GetTier maps its shared name or drop prefab name to one
 * of the three tiers. ConsumeFuel takes the first fuel item in inventory order, whatever its tier.
 * ConsumeFuelTiered and GetNextConsumableTier both walk FuelTiers.ConsumptionPriority, so the tier
 * GetNextConsumableTier reports is the one the next tiered consumption removes.
 */
using System.Linq;
using UnityEngine;

namespace FlyingShips.Flight;

public static class FlightFuel
{
    /// <summary>
    /// Removes exactly one unit. A null ship or player just skips that inventory, and false means
    /// neither holds any fuel.
    /// </summary>
    public static bool ConsumeFuel(Ship ship, Player player)
    {
        var shipInventory = GetShipInventory(ship);
        if (TryConsumeOneFuelFromInventory(shipInventory)) return true;

        var playerInventory = player != null ? player.GetInventory() : null;
        if (TryConsumeOneFuelFromInventory(playerInventory)) return true;

        return false;
    }

    public static bool HasFuel(Ship ship, Player player)
    {
        var shipInventory = GetShipInventory(ship);
        if (InventoryHasFlightFuel(shipInventory)) return true;
        var playerInventory = player != null ? player.GetInventory() : null;
        return InventoryHasFlightFuel(playerInventory);
    }

    public static int CountFuel(Inventory inv)
    {
        if (inv == null) return 0;
        int count = 0;
        // Sums stack sizes, so stacks of 5 and 3 count as 8.
        foreach (var it in inv.GetAllItems())
            if (IsFlightFuel(it)) count += it.m_stack;
        return count;
    }

    public static int CountFuelByTier(Inventory inv, FuelTier tier)
    {
        if (inv == null) return 0;
        int count = 0;
        foreach (var it in inv.GetAllItems())
            if (GetTier(it) == tier) count += it.m_stack;
        return count;
    }

    public static (bool ok, FuelTier tierUsed) ConsumeFuelTiered(Ship ship, Player player)
    {
        var shipInventory = GetShipInventory(ship);
        // The player's inventory is searched only when the ship's container has no fuel of any
        // tier, so a Pure essence in the ship is used before a Weak one the player carries.
        var r = TryConsumeByPriority(shipInventory);
        if (r.ok) return r;

        var playerInventory = player != null ? player.GetInventory() : null;
        return TryConsumeByPriority(playerInventory);
    }

    static (bool ok, FuelTier tierUsed) TryConsumeByPriority(Inventory inv)
    {
        if (inv == null) return (false, FuelTier.None);

        foreach (var tier in FuelTiers.ConsumptionPriority)
        {
            // The whole inventory is scanned for each tier in priority order, so a Weak item
            // anywhere wins over a Normal item earlier in the grid.
            foreach (var item in inv.GetAllItems().ToList())
            {
                if (GetTier(item) != tier) continue;
                inv.RemoveItem(item, 1);
                return (true, tier);
            }
        }

        return (false, FuelTier.None);
    }

    public static bool InventoryHasFlightFuel(Inventory sourceInventory)
    {
        if (sourceInventory == null)
        {
            return false;
        }

        var allItems = sourceInventory.GetAllItems();
        return allItems.Any(IsFlightFuel);
    }

    private static bool TryConsumeOneFuelFromInventory(Inventory sourceInventory)
    {
        if (sourceInventory == null) return false;

        var allItems = sourceInventory.GetAllItems().ToList();
        foreach (var item in allItems)
        {
            if (!IsFlightFuel(item)) continue;

            sourceInventory.RemoveItem(item, 1);
            return true;
        }

        return false;
    }

    public static bool IsFlightFuel(ItemDrop.ItemData item)
    {
        return GetTier(item) != FuelTier.None;
    }

    public static Inventory GetShipInventory(Ship ship)
    {
        if (ship == null) return null;
        // The container may sit on the ship object or on any child. A ship without one gives a
        // null inventory, which every caller here treats as empty.
        var container = ship.GetComponent<Container>() ?? ship.GetComponentInChildren<Container>();
        return container?.GetInventory();
    }


    public static FuelTier GetTier(ItemDrop.ItemData item)
    {
        // The shared name is checked first; the drop prefab name is checked only if the shared
        // name matches no tier.
        if (item?.m_shared == null) return FuelTier.None;

        var sharedName = item.m_shared.m_name;
        if (sharedName == FuelTiers.WeakName) return FuelTier.Weak;
        if (sharedName == FuelTiers.NormalName) return FuelTier.Normal;
        if (sharedName == FuelTiers.PureName) return FuelTier.Pure;

        if (item.m_dropPrefab != null)
        {
            var pn = item.m_dropPrefab.name;
            if (pn == FuelTiers.WeakPrefab) return FuelTier.Weak;
            if (pn == FuelTiers.NormalPrefab) return FuelTier.Normal;
            if (pn == FuelTiers.PurePrefab) return FuelTier.Pure;
        }

        return FuelTier.None;
    }

    public static FuelTier GetNextConsumableTier(Ship ship, Player player)
    {
        var shipInv = GetShipInventory(ship);
        var tier = FindHighestPriorityTier(shipInv);
        if (tier != FuelTier.None) return tier;

        var playerInv = player != null ? player.GetInventory() : null;
        return FindHighestPriorityTier(playerInv);
    }

    static FuelTier FindHighestPriorityTier(Inventory inv)
    {
        if (inv == null) return FuelTier.None;
        foreach (var tier in FuelTiers.ConsumptionPriority)
        {
            foreach (var item in inv.GetAllItems())
            {
                if (GetTier(item) == tier) return tier;
            }
        }
        return FuelTier.None;
    }
}
