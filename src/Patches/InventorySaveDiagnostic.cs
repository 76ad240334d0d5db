using HarmonyLib;

namespace FlyingShips.Patches;

/// <summary>
/// Prefix na Inventory.Save() — przegląda stan każdego przedmiotu w ekwipunku
/// lokalnego gracza tuż przed zapisem.
/// </summary>
[HarmonyPatch(typeof(Inventory), nameof(Inventory.Save))]
public static class InventorySaveDiagnostic
{
    /// <summary>
    /// Runs before saving, only for the local player's inventory; it returns at once before the
    /// player exists.
    /// </summary>
    private static void Prefix(Inventory __instance)
    {
        var p = Player.m_localPlayer;
        if (p == null) return;
        if (__instance != p.GetInventory()) return;

        var all = __instance.GetAllItems();
        foreach (var item in all)
        {
            if (item == null) continue;
            var name = item.m_shared != null ? item.m_shared.m_name : "?";
            var dropName = item.m_dropPrefab != null ? item.m_dropPrefab.name : "NULL";
        }
    }
}
