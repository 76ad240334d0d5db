/*
 * Restores missing drop prefabs on flight essence and flight core items right after an inventory
 * is deserialized, so items loaded from a save get their prefab back without any crafting or GUI
 * step. TargetMethod chooses the patch target by reflection. Postfix walks every item, and
 * GetPrefabNameFor supplies the same name-to-prefab map that the add and craft patches use.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace FlyingShips.Patches;

/// <summary>
/// Postfix na Inventory.Load() - naturalny punkt naprawy dostepny bez InventoryGui.
/// </summary>
[HarmonyPatch]
public static class InventoryFuelRepairPatch
{
    private static MethodBase TargetMethod()
    {
        // Matches the Load overload declared on Inventory that takes exactly one ZPackage
        // parameter; if none matches, FirstOrDefault yields null.
        return AccessTools.GetDeclaredMethods(typeof(Inventory))
            .FirstOrDefault(m => m.Name == "Load"
                && m.GetParameters().Length == 1
                && m.GetParameters()[0].ParameterType == typeof(ZPackage));
    }

    private static void Postfix(Inventory __instance)
    {
        if (__instance == null) return;
        var all = __instance.GetAllItems();
        foreach (var item in all)
        {
            if (item?.m_shared == null) continue;
            if (item.m_dropPrefab != null) continue;
            var prefabName = GetPrefabNameFor(item);
            if (prefabName == null) continue;
            var prefab = PrefabManager.Instance.GetPrefab(prefabName);
            if (prefab != null) item.m_dropPrefab = prefab;
        }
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
        return null;
    }
}
