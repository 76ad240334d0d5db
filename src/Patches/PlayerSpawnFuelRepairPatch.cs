/*
 * Once a player has spawned, waits two seconds and then relinks this mod's fuel and core items
 * that lack a drop prefab. Postfix only starts the coroutine. GetPrefabNameFor maps each item's
 * shared name to a prefab name, and items with no match or no registered prefab are left as they
 * are.
 */
using System.Collections;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace FlyingShips.Patches
{
    [HarmonyPatch(typeof(Player), "OnSpawned")]
    public static class PlayerSpawnFuelRepairPatch
    {
        private static void Postfix(Player __instance)
        {
            __instance.StartCoroutine(RepairAfterDelay(__instance));
        }

        private static string GetPrefabNameFor(ItemDrop.ItemData item)
        {
            string itemName = item.m_shared.m_name;
            if (itemName == "$item_esencja_lotu_weak") return "FlyingShipFuel_Weak";
            if (itemName == "$item_esencja_lotu") return "FlyingShipFuel";
            if (itemName == "$item_esencja_lotu_pure") return "FlyingShipFuel_Pure";
            if (itemName == "$item_esencja_lotu_5x") return "FlyingShipFuel_5x";
            if (itemName == "$item_flight_core_1") return "FlightCore_I";
            if (itemName == "$item_flight_core_2") return "FlightCore_II";
            if (itemName == "$item_flight_core_3") return "FlightCore_III";
            // Any name outside these seven gives null, and the loop skips that item.
            return null;
        }

        private static IEnumerator RepairAfterDelay(Player player)
        {
            yield return new WaitForSeconds(2f);
            Inventory inv = player.GetInventory();
            if (inv == null) yield break;
            foreach (ItemDrop.ItemData item in inv.GetAllItems())
            {
                if (item?.m_shared == null) continue;
                // An item that already has a drop prefab is never overwritten.
                if (item.m_dropPrefab != null) continue;
                string prefabName = GetPrefabNameFor(item);
                if (prefabName == null) continue;
                GameObject prefabGo = PrefabManager.Instance.GetPrefab(prefabName);
                if (prefabGo != null) item.m_dropPrefab = prefabGo;
            }
        }
    }
}
