using HarmonyLib;

namespace FlyingShips.Patches;

/// <summary>
/// Postfix na ItemDrop.Awake() — ustawia m_dropPrefab na własny obiekt, jeśli go brakuje.
/// </summary>
[HarmonyPatch(typeof(ItemDrop), "Awake")]
public static class ItemDropAwakePatch
{
    /// <summary>
    /// Applies to every item drop, so an item without a drop prefab points back to its own object.
    /// </summary>
    private static void Postfix(ItemDrop __instance)
    {
        if (__instance.m_itemData != null && __instance.m_itemData.m_dropPrefab == null)
        {
            __instance.m_itemData.m_dropPrefab = __instance.gameObject;
        }
    }
}
