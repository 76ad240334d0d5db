/*
 * Each time ObjectDB wakes, builds the fuel and flight core items if the SurtlingCore prefab is
 * available. It then makes sure the normal fuel and the three cores are in the ObjectDB item list
 * and use their own prefab as drop prefab.
 */
using FlyingShips.Prefabs;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace FlyingShips.Patches;

/// <summary>
/// Postfix na ObjectDB.Awake() — tworzy przedmioty paliwa i rdzeni lotu, rejestruje je
/// w ObjectDB i uzupełnia im brakujący m_dropPrefab.
/// </summary>
[HarmonyPatch(typeof(ObjectDB), "Awake")]
public static class ObjectDBAwakePatch
{
    private static void Postfix(ObjectDB __instance)
    {
        if (PrefabManager.Instance.GetPrefab("SurtlingCore") != null)
        {
            FlightFuelFactory.Create();
            FlightCoreFactory.Create();
        }

        ForceRegisterAndFix(__instance, "FlyingShipFuel");
        ForceRegisterAndFix(__instance, "FlightCore_I");
        ForceRegisterAndFix(__instance, "FlightCore_II");
        ForceRegisterAndFix(__instance, "FlightCore_III");
    }

    private static void ForceRegisterAndFix(ObjectDB db, string prefabName)
    {
        var prefab = PrefabManager.Instance.GetPrefab(prefabName);
        if (prefab == null) return;

        // The Contains check keeps repeated Awake calls from adding the same prefab twice.
        if (!db.m_items.Contains(prefab)) db.m_items.Add(prefab);

        var itemDrop = prefab.GetComponent<ItemDrop>();
        if (itemDrop != null && itemDrop.m_itemData.m_dropPrefab == null)
            itemDrop.m_itemData.m_dropPrefab = prefab;
    }
}
