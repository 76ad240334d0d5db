/*
 * Creates the flight fuel items by cloning the vanilla SurtlingCore: weak, standard and pure
 * essences crafted one per craft at the forge, plus a batch whose recipe yields five per craft.
 * Each builder adds a Jotunn CustomItem with its recipe, then writes the name, description, a
 * generated icon and the drop prefab straight into the ItemDrop data and tints the prefab. Create
 * does nothing if the standard fuel prefab already exists. FlightFuelPrefabSetup separately points
 * the standard fuel's drop prefab back at itself.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace FlyingShips.Prefabs
{
    public static class FlightFuelFactory
    {
        public static void Create()
        {
            // The standard fuel serves as the marker for all four items, so a second call returns
            // without cloning anything.
            if (PrefabManager.Instance.GetPrefab(FlyingShipsMod.FlightFuelPrefab) != null)
                return;

            // Each builder clones on its own, so one that fails returns and the others still run.
            CreateWeakFuel();
            CreateNormalFuel();
            CreatePureFuel();
            CreateBatchFuel();
        }

        private static void CreateWeakFuel()
        {
            // Weak fuel has the cheapest recipe (1 GreydwarfEye, 5 Resin); if the clone fails, it
            // returns without logging.
            var prefab = PrefabManager.Instance.CreateClonedPrefab("FlyingShipFuel_Weak", "SurtlingCore");
            if (prefab == null)
                return;

            var itemConfig = new ItemConfig
            {
                Name = "$item_esencja_lotu_weak",
                Description = "$item_esencja_lotu_weak_desc",
                Amount = 1,
                CraftingStation = "forge"
            };
            itemConfig.AddRequirement("GreydwarfEye", 1, 0);
            itemConfig.AddRequirement("Resin", 5, 0);

            var customItem = new CustomItem(prefab, true, itemConfig);
            ItemManager.Instance.AddItem(customItem);

            // The ItemDrop fields are written after AddItem, so the clone carries the localization
            // tokens, the icon and a drop prefab that points back at itself.
            var itemDrop = prefab.GetComponent<ItemDrop>();
            if (itemDrop != null)
            {
                itemDrop.m_itemData.m_dropPrefab = prefab;
                itemDrop.m_itemData.m_shared.m_name = "$item_esencja_lotu_weak";
                itemDrop.m_itemData.m_shared.m_description = "$item_esencja_lotu_weak_desc";
                itemDrop.m_itemData.m_shared.m_icons = new Sprite[] { FuelVisuals.CreateIcon(new Color(0.4f, 0.8f, 0.5f)) };
            }

            // The same colour drives both the icon and the tint, so the item and its icon match.
            FuelVisuals.Tint(prefab, new Color(0.4f, 0.8f, 0.5f));
        }

        private static void CreateNormalFuel()
        {
            // This name is the one that Create's guard, FixDropPrefabs and FlightFuelPrefabSetup
            // all look up.
            var prefab = PrefabManager.Instance.CreateClonedPrefab(FlyingShipsMod.FlightFuelPrefab, "SurtlingCore");
            if (prefab == null)
                return;

            var itemConfig = new ItemConfig
            {
                Name = "$item_esencja_lotu",
                Description = "$item_esencja_lotu_desc",
                Amount = 1,
                CraftingStation = "forge"
            };
            itemConfig.AddRequirement("GreydwarfEye", 1, 0);
            itemConfig.AddRequirement("Bronze", 2, 0);
            itemConfig.AddRequirement("Resin", 10, 0);

            var customItem = new CustomItem(prefab, true, itemConfig);
            ItemManager.Instance.AddItem(customItem);

            var itemDrop = prefab.GetComponent<ItemDrop>();
            if (itemDrop != null)
            {
                itemDrop.m_itemData.m_dropPrefab = prefab;
                itemDrop.m_itemData.m_shared.m_name = "$item_esencja_lotu";
                itemDrop.m_itemData.m_shared.m_description = "$item_esencja_lotu_desc";
                // FuelVisuals.FlightBlue is the shared colour of the standard fuel, used for both
                // its icon and its tint.
                itemDrop.m_itemData.m_shared.m_icons = new Sprite[] { FuelVisuals.CreateIcon(FuelVisuals.FlightBlue) };
            }

            FuelVisuals.Tint(prefab, FuelVisuals.FlightBlue);
        }

        private static void CreatePureFuel()
        {
            var prefab = PrefabManager.Instance.CreateClonedPrefab("FlyingShipFuel_Pure", "SurtlingCore");
            if (prefab == null)
                return;

            var itemConfig = new ItemConfig
            {
                Name = "$item_esencja_lotu_pure",
                Description = "$item_esencja_lotu_pure_desc",
                Amount = 1,
                CraftingStation = "forge"
            };
            // Pure fuel is the only one that needs Iron: 5 GreydwarfEye, 5 Bronze, 20 Resin and 2
            // Iron.
            itemConfig.AddRequirement("GreydwarfEye", 5, 0);
            itemConfig.AddRequirement("Bronze", 5, 0);
            itemConfig.AddRequirement("Resin", 20, 0);
            itemConfig.AddRequirement("Iron", 2, 0);

            var customItem = new CustomItem(prefab, true, itemConfig);
            ItemManager.Instance.AddItem(customItem);

            var itemDrop = prefab.GetComponent<ItemDrop>();
            if (itemDrop != null)
            {
                itemDrop.m_itemData.m_dropPrefab = prefab;
                itemDrop.m_itemData.m_shared.m_name = "$item_esencja_lotu_pure";
                itemDrop.m_itemData.m_shared.m_description = "$item_esencja_lotu_pure_desc";
                itemDrop.m_itemData.m_shared.m_icons = new Sprite[] { FuelVisuals.CreateIcon(new Color(0.7f, 0.4f, 1f)) };
            }

            FuelVisuals.Tint(prefab, new Color(0.7f, 0.4f, 1f));
        }

        private static void CreateSingleFuel()
        {
            var prefab = PrefabManager.Instance.CreateClonedPrefab("FlyingShipFuel", "SurtlingCore");
            if (prefab == null)
            {
                Jotunn.Logger.LogError("Nie udało się sklonować prefabu SurtlingCore dla FlyingShipFuel.");
                return;
            }

            var itemConfig = new ItemConfig
            {
                Name = "$item_esencja_lotu",
                Description = "$item_esencja_lotu_desc",
                Amount = 1,
                CraftingStation = "forge"
            };
            itemConfig.AddRequirement("GreydwarfEye", 1, 0);
            itemConfig.AddRequirement("Bronze", 2, 0);
            itemConfig.AddRequirement("Resin", 10, 0);

            var customItem = new CustomItem(prefab, true, itemConfig);
            ItemManager.Instance.AddItem(customItem);

            var itemDrop = prefab.GetComponent<ItemDrop>();
            if (itemDrop != null)
            {
                itemDrop.m_itemData.m_dropPrefab = prefab;
                itemDrop.m_itemData.m_shared.m_name = "$item_esencja_lotu";
                itemDrop.m_itemData.m_shared.m_description = "$item_esencja_lotu_desc";
                itemDrop.m_itemData.m_shared.m_icons = new Sprite[] { FuelVisuals.CreateIcon() };
            }

            FuelVisuals.Tint(prefab);
        }

        private static void CreateBatchFuel()
        {
            // A failed clone is logged here, unlike in the weak, standard and pure builders.
            var prefab = PrefabManager.Instance.CreateClonedPrefab("FlyingShipFuel_5x", "SurtlingCore");
            if (prefab == null)
            {
                Jotunn.Logger.LogError("Nie udało się sklonować prefabu SurtlingCore dla FlyingShipFuel_5x.");
                return;
            }

            // Amount 5 makes one craft yield five items of this prefab, from 5 GreydwarfEye, 20
            // Bronze and 50 Resin.
            var itemConfig = new ItemConfig
            {
                Name = "$item_esencja_lotu_5x",
                Description = "$item_esencja_lotu_desc",
                Amount = 5,
                CraftingStation = "forge"
            };
            itemConfig.AddRequirement("GreydwarfEye", 5, 0);
            itemConfig.AddRequirement("Bronze", 20, 0);
            itemConfig.AddRequirement("Resin", 50, 0);

            var customItem = new CustomItem(prefab, true, itemConfig);
            ItemManager.Instance.AddItem(customItem);

            var itemDrop = prefab.GetComponent<ItemDrop>();
            if (itemDrop != null)
            {
                itemDrop.m_itemData.m_dropPrefab = prefab;
                itemDrop.m_itemData.m_shared.m_name = "$item_esencja_lotu";
                itemDrop.m_itemData.m_shared.m_description = "$item_esencja_lotu_desc";
                // CreateIcon and Tint are called without a colour here, so this item uses
                // FuelVisuals' defaults.
                itemDrop.m_itemData.m_shared.m_icons = new Sprite[] { FuelVisuals.CreateIcon() };
            }

            FuelVisuals.Tint(prefab);
        }
    }

    public static class FlightFuelPrefabSetup
    {
        /// <summary>
        /// Points the standard fuel's ItemData drop prefab at its own prefab; if the prefab or its
        /// ItemDrop is missing, it logs a warning and changes nothing.
        /// </summary>
        public static void Setup()
        {
            var prefab = PrefabManager.Instance.GetPrefab(FlyingShipsMod.FlightFuelPrefab);
            if (prefab == null)
            {
                Jotunn.Logger.LogWarning("FlightFuelPrefabSetup: brak prefabu FlyingShipFuel!");
                return;
            }

            var itemDrop = prefab.GetComponent<ItemDrop>();
            if (itemDrop == null)
            {
                Jotunn.Logger.LogWarning("FlightFuelPrefabSetup: brak ItemDrop na FlyingShipFuel!");
                return;
            }

            itemDrop.m_itemData.m_dropPrefab = prefab;
        }
    }
}
