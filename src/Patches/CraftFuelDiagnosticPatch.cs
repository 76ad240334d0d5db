using System.Linq;
using HarmonyLib;

namespace FlyingShips.Patches;

/// <summary>
/// Postfix na DoCrafting — wyszukuje Esencję Lotu w ekwipunku po craftingu.
/// </summary>
[HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
public static class CraftFuelDiagnosticPatch
{
    /// <summary>
    /// Runs after every crafting action and does nothing when no player is passed.
    /// </summary>
    private static void Postfix(Player player)
    {
        if (player == null) return;
        var inv = player.GetInventory();
        var item = inv.GetAllItems().FirstOrDefault(i => i?.m_shared?.m_name == "$item_esencja_lotu");
    }
}
