using Jotunn.Managers;
using UnityEngine;

namespace FlyingShips.Prefabs;

/// <summary>
/// Adds a storage chest to a flying ship prefab by instantiating the vanilla chest
/// as a child.
/// </summary>
public static class ShipStorageHelper
{
    /// <summary>
    /// Replaces every container in the ship with a wood chest of the given name token and size.
    /// </summary>
    public static void Ensure(GameObject clone, string storageNameToken, int storageWidth, int storageHeight)
    {
        // Destroy any container that was already in the source prefab
        var existing = clone.GetComponentsInChildren<Container>(true);
        // The whole GameObject of each container is destroyed, including any other components on
        // it.
        foreach (var c in existing)
            UnityEngine.Object.DestroyImmediate(c.gameObject);

        // Find vanilla wood chest
        var chestPrefab = PrefabManager.Instance.GetPrefab("piece_chest_wood");
        if (chestPrefab == null)
        {
            Jotunn.Logger.LogWarning("ShipStorageHelper: nie znaleziono piece_chest_wood!");
            return;
        }

        // Instantiate chest as child — we remove its ZNetView and Piece so it's pure storage
        var chestInstance = UnityEngine.Object.Instantiate(chestPrefab);
        chestInstance.name = "ShipStorage";
        chestInstance.transform.SetParent(clone.transform);
        // The chest sits at the ship's origin; move it here.
        chestInstance.transform.localPosition = new Vector3(0f, 0f, 0f);
        chestInstance.transform.localRotation = Quaternion.identity;
        chestInstance.transform.localScale    = Vector3.one;

        // Remove ZNetView
        var zNetView = chestInstance.GetComponent<ZNetView>();
        if (zNetView != null)
            UnityEngine.Object.DestroyImmediate(zNetView);

        // Update Container settings
        var container = chestInstance.GetComponent<Container>();
        if (container != null)
        {
            container.m_name = storageNameToken;
            container.m_width = storageWidth;
            container.m_height = storageHeight;
            // Keeps the chest from being removed when it is emptied.
            container.m_autoDestroyEmpty = false;
            // With its own ZNetView gone, the chest loads and saves its contents through the ship's.
            container.m_rootObjectOverride = clone.GetComponent<ZNetView>();
        }

        // Remove Piece so it's not separately placeable
        var piece = chestInstance.GetComponent<Piece>();
        if (piece != null)
            UnityEngine.Object.DestroyImmediate(piece);

        // Make the chest sturdy and free of support wear
        var wnt = chestInstance.GetComponent<WearNTear>();
        if (wnt != null)
        {
            // High health and no support wear keep the chest from wearing down without ground
            // support on a moving boat.
            wnt.m_health = 9999f;
            wnt.m_noSupportWear = true;
        }
    }
}
