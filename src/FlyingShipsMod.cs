/*
 * Boots the plugin. Awake binds the flight settings, registers Polish and English strings, adds
 * the ascend and descend keys, registers the flight status effects, hooks Jotunn's prefab and item
 * events, and applies each Harmony patch class in the assembly one at a time. Once vanilla prefabs
 * are available, CreateFlyingShips builds the fuel items, then the flight cores, then the ships.
 * After items are registered, FixDropPrefabs pushes two fuel prefabs into ObjectDB. Update polls
 * once a second and attaches a FuelHud to the local player when it has none, and OnDestroy removes
 * the event hooks and the Harmony patches.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using FlyingShips.Config;
using FlyingShips.Flight;
using FlyingShips.Prefabs;
using FlyingShips.UI;
using UnityEngine;

namespace FlyingShips
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public class FlyingShipsMod : BaseUnityPlugin
    {
        /// <summary>
        /// This one id serves as the BepInEx plugin id, the Harmony instance id and the owner of
        /// both input buttons, so changing it also changes which patches UnpatchSelf removes.
        /// </summary>
        public const string ModGUID = "pl.example.flyingships";
        public const string ModName = "Flying Ships";
        public const string ModVersion = "0.0.4";

        /// <summary>
        /// Core I's recipe takes FlightCoreAmount of this vanilla item, so with these values it
        /// costs 5 SurtlingCore on top of its bronze and resin.
        /// </summary>
        public const string FlightCoreItem = "SurtlingCore";
        public const int FlightCoreAmount = 5;

        /// <summary>
        /// These are the button names passed to InputManager, and input for the buttons is looked
        /// up by these exact strings.
        /// </summary>
        public const string AscendButton = "FlyingShips_Ascend";
        public const string DescendButton = "FlyingShips_Descend";

        /// <summary>
        /// Prefab name of the standard fuel, which FlightFuelFactory.Create checks before building
        /// any fuel; FlightFuelName is only the Polish text of the item_esencja_lotu key.
        /// </summary>
        public const string FlightFuelPrefab = "FlyingShipFuel";
        public const string FlightFuelName = "Esencja Lotu";

        private Harmony _harmony;
        private CustomLocalization _localization;
        /// <summary>
        /// Seconds accumulated since the last HUD check in Update, reset to zero whenever it
        /// reaches one second.
        /// </summary>
        private float _hudCheckTimer;

        private void Awake()
        {
            Jotunn.Logger.LogInfo($"{ModName} {ModVersion} loading...");

            FlightConfig.Bind(Config);

            _localization = LocalizationManager.Instance.GetLocalization();
            // Both languages share one key set, and other code refers to the keys with a leading
            // $; for example, the button HintToken $flyingships_ascend resolves to the key
            // flyingships_ascend.
            _localization.AddTranslation("Polish", new Dictionary<string, string>
            {
                { "item_esencja_lotu", FlightFuelName },
                { "item_esencja_lotu_desc", "Magiczne paliwo do latających statków." },

                { "flyingships_ascend", "Wznieś statek" },
                { "flyingships_descend", "Opuść statek" },

                { "fs_controls", "Tryb lotu: PageUp start/góra, PageDown dół/lądowanie, W/S przód/tył, A/D skręt" },
                { "fs_no_fuel", "Brak paliwa: Esencja Lotu" },
                { "fs_flight_on", "Tryb lotu włączony" },
                { "fs_flight_off", "Lądowanie zakończone" },
                { "fs_fuel_only_inventory", "Paliwo tylko w ekwipunku — w razie potrzeby wylądujesz awaryjnie" },
                { "fs_no_backup_fuel", "Brak zapasowego paliwa — w razie potrzeby wylądujesz awaryjnie" },
                { "fs_fuel_burned", "Spalono Esencję Lotu" },
                { "fs_last_fuel", "To była ostatnia Esencja Lotu!" },
                { "fs_fuel_out", "Paliwo się skończyło! Statek schodzi awaryjnie..." },
                { "fs_emergency_landed", "Wylądowano awaryjnie. Uzupełnij Esencję Lotu." },
                { "fs_ship_req", "Wymaga" },
                { "fs_ship_controls", "PageUp start/góra, PageDown dół/lądowanie. Wymaga paliwa: Esencja Lotu." },
                { "fs_ship_storage", "Ma własny schowek pokładowy." },
                { "fs_ship_storage_name", "schowek" },

                { "item_esencja_lotu_5x", "Esencja Lotu x5" },

                // Słaba i Czysta Esencja
                { "item_esencja_lotu_weak", "Słaba Esencja Lotu" },
                { "item_esencja_lotu_weak_desc", "Słabe paliwo do latających statków. Krótki czas lotu." },
                { "item_esencja_lotu_pure", "Czysta Esencja Lotu" },
                { "item_esencja_lotu_pure_desc", "Potężne paliwo do latających statków. Długi czas lotu." },
                { "fs_fuel_burned_weak", "Spalono Słabą Esencję Lotu" },
                { "fs_fuel_burned_pure", "Spalono Czystą Esencję Lotu" },
                { "fs_ship_fuel_slot", "Esencja – schowek" },

                // Rdzenie
                { "item_flight_core_1", "Rdzeń Lotu I" },
                { "item_flight_core_1_desc", "Podstawowy rdzeń. +15% prędkości, +25 m wysokości, -10% spalania paliwa." },
                { "item_flight_core_2", "Rdzeń Lotu II" },
                { "item_flight_core_2_desc", "Ulepszony rdzeń. +30% prędkości, +50 m wysokości, -20% spalania paliwa." },
                { "item_flight_core_3", "Rdzeń Lotu III" },
                { "item_flight_core_3_desc", "Mistrzowski rdzeń. +50% prędkości, +100 m wysokości, -35% spalania paliwa." },
            });

            // Keep the English key set matched to the Polish one when adding strings, so each
            // token has text in both languages.
            _localization.AddTranslation("English", new Dictionary<string, string>
            {
                { "item_esencja_lotu", "Flight Essence" },
                { "item_esencja_lotu_desc", "Magic fuel for flying ships." },
                { "flyingships_ascend", "Ascend ship" },
                { "flyingships_descend", "Descend ship" },
                { "fs_controls", "Flight mode: PageUp start/up, PageDown down/land, W/S forward/back, A/D turn" },
                { "fs_no_fuel", "No fuel: Flight Essence" },
                { "fs_flight_on", "Flight mode enabled" },
                { "fs_flight_off", "Landing complete" },
                { "fs_fuel_only_inventory", "Fuel only in inventory - you'll land in emergency if needed" },
                { "fs_no_backup_fuel", "No backup fuel - you'll land in emergency if needed" },
                { "fs_fuel_burned", "Burned Flight Essence" },
                { "fs_last_fuel", "That was the last Flight Essence!" },
                { "fs_fuel_out", "Fuel depleted! Ship descending in emergency..." },
                { "fs_emergency_landed", "Emergency landing. Refill Flight Essence." },
                { "fs_ship_req", "Requires" },
                { "fs_ship_controls", "PageUp start/up, PageDown down/land. Requires fuel: Flight Essence." },
                { "fs_ship_storage", "Has its own onboard storage." },
                { "fs_ship_storage_name", "storage" },

                { "item_esencja_lotu_5x", "Flight Essence x5" },

                { "item_esencja_lotu_weak", "Weak Flight Essence" },
                { "item_esencja_lotu_weak_desc", "Weak fuel for flying ships. Short flight time." },
                { "item_esencja_lotu_pure", "Pure Flight Essence" },
                { "item_esencja_lotu_pure_desc", "Powerful fuel for flying ships. Long flight time." },
                { "fs_fuel_burned_weak", "Burned Weak Flight Essence" },
                { "fs_fuel_burned_pure", "Burned Pure Flight Essence" },
                { "fs_ship_fuel_slot", "Essence Storage" },

                { "item_flight_core_1", "Flight Core I" },
                { "item_flight_core_1_desc", "Basic core. +15% speed, +25 m max height, -10% fuel consumption." },
                { "item_flight_core_2", "Flight Core II" },
                { "item_flight_core_2_desc", "Upgraded core. +30% speed, +50 m max height, -20% fuel consumption." },
                { "item_flight_core_3", "Flight Core III" },
                { "item_flight_core_3_desc", "Master core. +50% speed, +100 m max height, -35% fuel consumption." },
            });

            // PageUp is only the default binding, registered under ModGUID, and its hint text
            // comes from the localized $flyingships_ascend token.
            InputManager.Instance.AddButton(ModGUID, new ButtonConfig
            {
                Name = AscendButton,
                Key = KeyCode.PageUp,
                HintToken = "$flyingships_ascend"
            });

            InputManager.Instance.AddButton(ModGUID, new ButtonConfig
            {
                Name = DescendButton,
                Key = KeyCode.PageDown,
                HintToken = "$flyingships_descend"
            });

            // Registered during Awake so the effects exist before either prefab event hooked below
            // can fire.
            FlightStatusEffect.Register();
            FlightCoreStatusEffect.Register();

            // Prefab creation waits for vanilla prefabs because every fuel and core item is cloned
            // from the game's SurtlingCore.
            PrefabManager.OnVanillaPrefabsAvailable += CreateFlyingShips;
            // FixDropPrefabs stays subscribed until OnDestroy and runs each time Jotunn raises
            // OnItemsRegistered, unlike CreateFlyingShips, which unhooks itself.
            ItemManager.OnItemsRegistered += FixDropPrefabs;

            try
            {
                // Patches are applied class by class, so a class that throws is logged and skipped
                // while the rest still load; the outer catch covers failures in creating Harmony
                // or listing types, and ship creation still goes ahead through the prefab event.
                _harmony = new Harmony(ModGUID);
                foreach (var type in Assembly.GetExecutingAssembly().GetTypes())
                {
                    // A type is skipped only when HarmonyPatch is on neither the type itself nor,
                    // via the inherit flag of the second check, one of its base classes.
                    if (!type.IsDefined(typeof(HarmonyPatch), false) && type.GetCustomAttributes(typeof(HarmonyPatch), true).Length == 0)
                        continue;

                    try
                    {
                        _harmony.CreateClassProcessor(type).Patch();
                    }
                    catch (Exception ex)
                    {
                        Jotunn.Logger.LogError($"Nie udało się załadować patcha {type.Name}, pomijam go: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogError($"Harmony patch failed, ale lodki nadal sprobuja sie dodac: {ex}");
            }
        }

        private void CreateFlyingShips()
        {
            // Unsubscribing first means items and ships are built only once even if the event is
            // raised again; the existence checks in the fuel and core factories also guard against
            // rebuilding.
            PrefabManager.OnVanillaPrefabsAvailable -= CreateFlyingShips;
            // Fuel and cores are created before the ships.
            FlightFuelFactory.Create();
            FlightCoreFactory.Create();
            FlyingShipFactory.CreateAll();
        }

        private void FixDropPrefabs()
        {
            // Only the standard and 5x fuel prefabs are registered here; the weak, pure and core
            // items are not passed to ObjectDB by this method.
            RegisterItemInObjectDB(FlightFuelPrefab);
            RegisterItemInObjectDB("FlyingShipFuel_5x");
        }

        private void RegisterItemInObjectDB(string prefabName)
        {
            var prefab = PrefabManager.Instance.GetPrefab(prefabName);
            // A missing prefab, for example when its clone failed in FlightFuelFactory, is logged
            // as a warning and skipped rather than handed to ItemManager as null.
            if (prefab == null)
            {
                Jotunn.Logger.LogWarning($"RegisterItemInObjectDB: brak prefabu '{prefabName}'");
                return;
            }
            ItemManager.Instance.RegisterItemInObjectDB(prefab);
        }

        private void SetDropPrefab(string prefabName)
        {
            var prefab = PrefabManager.Instance.GetPrefab(prefabName);
            if (prefab == null) return;
            var itemDrop = prefab.GetComponent<ItemDrop>();
            if (itemDrop == null) return;
            itemDrop.m_itemData.m_dropPrefab = prefab;
        }

        private void RegisterInObjectDB(string prefabName)
        {
            if (ObjectDB.instance == null) return;
            if (ObjectDB.instance.GetItemPrefab(prefabName) != null) return;

            var prefab = PrefabManager.Instance.GetPrefab(prefabName);
            if (prefab == null) return;

            FieldInfo field = AccessTools.Field(typeof(ObjectDB), "m_itemByPrefab");
            if (field == null) return;
            var dictionary = field.GetValue(ObjectDB.instance) as Dictionary<string, GameObject>;
            if (dictionary == null) return;
            dictionary[prefabName] = prefab;
        }

        private void OnDestroy()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= CreateFlyingShips;
            ItemManager.OnItemsRegistered -= FixDropPrefabs;
            // _harmony is null if Harmony creation threw in Awake, hence the null check;
            // UnpatchSelf removes only the patches made under ModGUID.
            _harmony?.UnpatchSelf();
        }

        private void Update()
        {
            _hudCheckTimer += Time.deltaTime;
            // The check runs at most about once per second, and resetting to zero drops any
            // leftover fraction, so at 60 fps it fires roughly every 60 frames.
            if (_hudCheckTimer < 1f) return;
            _hudCheckTimer = 0f;

            var player = Player.m_localPlayer;
            if (player == null) return;

            // A new local player object lacks the component, so a HUD is attached to it within
            // about a second; an existing one is never duplicated.
            var existing = player.GetComponent<FuelHud>();
            if (existing == null)
                player.gameObject.AddComponent<FuelHud>();
        }
    }
}
