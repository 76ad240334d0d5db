/*
 * A second postfix on the same AddItem overload, which classifies the item with FlightFuel.GetTier
 * and maps the Weak, Normal and Pure tiers to their prefab names. Any other tier yields no name,
 * and the item is left as it is.
 */
using System;
using FlyingShips.Flight;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace FlyingShips.Patches;

/// <summary>
/// Postfix na Inventory.AddItem — naprawia m_dropPrefab dla przedmiotów z paliwa,
/// rozpoznając poziom paliwa przez FlightFuel.GetTier().
/// </summary>
[HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), new Type[] { typeof(ItemDrop.ItemData) })]
public static class FuelDropPrefabFixPatch
{
    private static void Postfix(Inventory __instance, ItemDrop.ItemData item, bool __result)
    {
        if (!__result) return;
        if (item == null) return;
        // If a sibling postfix on AddItem has already set the drop prefab, this check makes this
        // postfix do nothing.
        if (item.m_dropPrefab != null) return;

        var tier = FlightFuel.GetTier(item);
        if (tier == FuelTier.None) return;

        string prefabName = tier switch
        {
            FuelTier.Weak   => "FlyingShipFuel_Weak",
            FuelTier.Normal  => "FlyingShipFuel",
            FuelTier.Pure   => "FlyingShipFuel_Pure",
            _               => null
        };

        if (prefabName == null) return;

        var prefab = PrefabManager.Instance.GetPrefab(prefabName);
        if (prefab != null)
        {
            item.m_dropPrefab = prefab;
        }
    }
}
