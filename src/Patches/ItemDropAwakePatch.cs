using HarmonyLib;
using Jotunn.Managers;

namespace FlyingShips.Patches;

/// <summary>
/// Postfix na ItemDrop.Awake() — ustawia m_dropPrefab na prefab o tej samej nazwie, jeśli go brakuje.
/// </summary>
[HarmonyPatch(typeof(ItemDrop), "Awake")]
public static class ItemDropAwakePatch
{
    /// <summary>
    /// Applies to every item drop, so an item without a drop prefab points to the registered prefab
    /// named as its object, without the (Clone) suffix; the world object itself is no prefab.
    /// </summary>
    private static void Postfix(ItemDrop __instance)
    {
        if (__instance.m_itemData != null && __instance.m_itemData.m_dropPrefab == null)
        {
            __instance.m_itemData.m_dropPrefab = PrefabManager.Instance.GetPrefab(__instance.gameObject.name.Replace("(Clone)", ""));
        }
    }
}
