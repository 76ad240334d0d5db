using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace FlyingShips.Patches;

/// <summary>
/// Postfix na ObjectDB.GetItemPrefab(string) — gdy gra nie znajdzie prefabu,
/// zwraca prefab przedmiotu zarejestrowanego w Jotunn pod tą nazwą.
/// </summary>
[HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.GetItemPrefab), new[] { typeof(string) })]
public static class ObjectDBGetItemPrefabPatch
{
    // Only a null vanilla result is replaced, so game prefabs win over Jotunn items of the same
    // name.
    private static void Postfix(string name, ref GameObject __result)
    {
        if (__result != null) return;
        var item = ItemManager.Instance.GetItem(name);
        if (item != null && item.ItemPrefab != null)
        {
            __result = item.ItemPrefab;
        }
    }
}
