/*
 * After every crafting action, scans the player's whole inventory for flight essence and flight
 * core items whose drop prefab is unset, and fills it in from the Jotunn prefab registry.
 * IsAnyFuel picks the items and GetPrefabNameFor maps each item's shared name to a registered
 * prefab name. The prefab is assigned only when the lookup succeeds, so an item left unset is
 * tried again on the next craft.
 */
using System.Linq;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace FlyingShips.Patches;

/// <summary>
/// Postfix na DoCrafting — natychmiast po craftingu ustawia m_dropPrefab
/// na przedmiotach Esencji Lotu w ekwipunku gracza.
/// </summary>
[HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
public static class CraftFuelRepairPatch
{
    private static void Postfix(Player player)
    {
        if (player == null) return;

        var inv = player.GetInventory();
        var all = inv.GetAllItems();

        // Items with a null shared block are dropped here because both helpers read
        // m_shared.m_name without checking it.
        var fuelItems = all
            .Where(i => i?.m_shared != null && IsAnyFuel(i))
            .ToList();

        foreach (var item in fuelItems)
        {
            // Items that already carry a drop prefab keep it.
            if (item.m_dropPrefab == null)
            {
                var prefabName = GetPrefabNameFor(item);
                if (prefabName == null) {
                    continue;
                }

                var prefab = PrefabManager.Instance.GetPrefab(prefabName);
                if (prefab != null)
                {
                    item.m_dropPrefab = prefab;
                }
            }
        }
    }

    private static bool IsAnyFuel(ItemDrop.ItemData item)
    {
        var n = item.m_shared.m_name;

        return n == "$item_esencja_lotu_weak" ||
               n == "$item_esencja_lotu" ||
               n == "$item_esencja_lotu_pure" ||
               n == "$item_esencja_lotu_5x" ||
               n == "$item_flight_core_1" ||
               n == "$item_flight_core_2" ||
               n == "$item_flight_core_3";
    }

    private static string GetPrefabNameFor(ItemDrop.ItemData item)
    {
        var n = item.m_shared.m_name;
        if (n == "$item_esencja_lotu_weak") return "FlyingShipFuel_Weak";
        if (n == "$item_esencja_lotu")      return "FlyingShipFuel";
        if (n == "$item_esencja_lotu_pure") return "FlyingShipFuel_Pure";
        if (n == "$item_esencja_lotu_5x")   return "FlyingShipFuel_5x";
        if (n == "$item_flight_core_1")     return "FlightCore_I";
        if (n == "$item_flight_core_2")     return "FlightCore_II";
        if (n == "$item_flight_core_3")     return "FlightCore_III";
        // Matches the names accepted by IsAnyFuel one to one, so the loop only reaches the null
        // case if the two lists drift apart.
        return null;
    }
}
