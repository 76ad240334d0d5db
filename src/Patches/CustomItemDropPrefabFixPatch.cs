/*
 * Fills in a missing drop prefab whenever an item is added to an inventory. It uses a fixed map
 * from the item's shared name to a registered prefab name for the four fuel grades and three
 * flight cores. Items that failed to add, already have a drop prefab or have an unknown name pass
 * through unchanged.
 */
using System;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace FlyingShips.Patches;

/// <summary>
/// Postfix na Inventory.AddItem — ustawia brakujący m_dropPrefab dla dodanych
/// przedmiotów paliwa i rdzeni lotu.
/// </summary>
[HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), new Type[] { typeof(ItemDrop.ItemData) })]
public static class CustomItemDropPrefabFixPatch
{
    private static void Postfix(Inventory __instance, ItemDrop.ItemData item, bool __result)
    {
        // __result is AddItem's return value, and false means the item did not enter this
        // inventory.
        if (!__result) return;
        if (item == null) return;
        if (item.m_dropPrefab != null) return;

        string prefabName = GetPrefabNameFor(item);
        if (prefabName == null) return;

        var prefab = PrefabManager.Instance.GetPrefab(prefabName);
        if (prefab != null)
        {
            item.m_dropPrefab = prefab;
        }
    }

    private static string GetPrefabNameFor(ItemDrop.ItemData item)
    {
        if (item.m_shared == null) return null;
        var n = item.m_shared.m_name;

        if (n == "$item_esencja_lotu_weak") return "FlyingShipFuel_Weak";
        if (n == "$item_esencja_lotu")      return "FlyingShipFuel";
        if (n == "$item_esencja_lotu_pure") return "FlyingShipFuel_Pure";
        if (n == "$item_esencja_lotu_5x")   return "FlyingShipFuel_5x";
        if (n == "$item_flight_core_1")     return "FlightCore_I";
        if (n == "$item_flight_core_2")     return "FlightCore_II";
        if (n == "$item_flight_core_3")     return "FlightCore_III";
        return null;
    }
}
