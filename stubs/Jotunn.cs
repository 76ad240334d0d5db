// Stand-in for Jotunn, the Valheim modding library (not served by any registry here): the members that src/ calls,
// doing their work on the game's stand-in. GameWorld.Start runs Jotunn's part of the world's start.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }

    /// <summary>
    /// Writes to standard output; Jotunn's Logger goes through BepInEx's log.
    /// </summary>
    public static class Logger
    {
        public static void LogDebug(object data) => Console.WriteLine("[Debug] " + data);
        public static void LogInfo(object data) => Console.WriteLine("[Info] " + data);
        public static void LogWarning(object data) => Console.WriteLine("[Warning] " + data);
        public static void LogError(object data) => Console.WriteLine("[Error] " + data);
    }
}

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public string Item;
        public int Amount;
        public int AmountPerLevel;
    }

    public class ItemConfig
    {
        public string Name;
        public string Description;
        public int Amount = 1;
        public string CraftingStation;
        public readonly List<RequirementConfig> Requirements = new List<RequirementConfig>();

        public void AddRequirement(string item, int amount, int amountPerLevel = 0) =>
            Requirements.Add(new RequirementConfig { Item = item, Amount = amount, AmountPerLevel = amountPerLevel });
    }

    public class PieceConfig
    {
        public string Name;
        public string Description;
        public string PieceTable;
        public Sprite Icon;
    }

    public class ButtonConfig
    {
        public string Name;
        public KeyCode Key;
        public string HintToken;
    }
}

namespace Jotunn.Entities
{
    using Jotunn.Configs;

    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public ItemConfig Config { get; }

        /// <summary>
        /// fixReference is ignored here, as in CustomPiece and CustomStatusEffect; in Jotunn it
        /// asks for the prefab's mock references to be swapped for the game's real objects.
        /// </summary>
        public CustomItem(GameObject itemPrefab, bool fixReference, ItemConfig itemConfig)
        {
            ItemPrefab = itemPrefab;
            ItemDrop = itemPrefab.GetComponent<ItemDrop>();
            Config = itemConfig;
            if (itemConfig.Name != null) ItemDrop.m_itemData.m_shared.m_name = itemConfig.Name;
            if (itemConfig.Description != null) ItemDrop.m_itemData.m_shared.m_description = itemConfig.Description;
        }
    }

    public class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public string PieceTable { get; }

        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Piece = piecePrefab.GetComponent<Piece>();
            PieceTable = pieceConfig.PieceTable;
            if (pieceConfig.Name != null) Piece.m_name = pieceConfig.Name;
            if (pieceConfig.Description != null) Piece.m_description = pieceConfig.Description;
            if (pieceConfig.Icon != null) Piece.m_icon = pieceConfig.Icon;
        }
    }

    public class CustomStatusEffect
    {
        public StatusEffect StatusEffect { get; }
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference) { StatusEffect = statusEffect; }
    }

    public class CustomLocalization
    {
        public void AddTranslation(string language, Dictionary<string, string> translations)
        {
            foreach (var pair in translations) Localization.instance.AddWord(language, pair.Key, pair.Value);
        }
    }
}

namespace Jotunn.Managers
{
    using Jotunn.Configs;
    using Jotunn.Entities;

    public class PrefabManager
    {
        public static PrefabManager Instance { get; internal set; } = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;
        readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        GameObject _holder;

        internal static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        public GameObject GetPrefab(string name)
        {
            if (_prefabs.TryGetValue(name, out var prefab) && prefab != null) return prefab;
            return ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
        }

        public GameObject CreateClonedPrefab(string name, string baseName) => CreateClonedPrefab(name, GetPrefab(baseName));

        public GameObject CreateClonedPrefab(string name, GameObject prefab)
        {
            if (prefab == null)
            {
                Logger.LogError($"Failed to clone prefab {name}: source not found");
                return null;
            }
            if (_holder == null)
            {
                _holder = new GameObject("_JotunnPrefabs");
                _holder.SetActive(false);
            }
            var clone = UnityEngine.Object.Instantiate(prefab);
            clone.name = name;
            clone.transform.SetParent(_holder.transform, false);
            _prefabs[name] = clone;
            return clone;
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; internal set; } = new ItemManager();
        public static event Action OnItemsRegistered;
        readonly List<CustomItem> _items = new List<CustomItem>();
        readonly List<CustomStatusEffect> _statusEffects = new List<CustomStatusEffect>();

        public void AddItem(CustomItem item) => _items.Add(item);
        public CustomItem GetItem(string name) => _items.FirstOrDefault(i => i.ItemPrefab != null && i.ItemPrefab.name == name);
        public void AddStatusEffect(CustomStatusEffect effect) => _statusEffects.Add(effect);

        public void RegisterItemInObjectDB(GameObject prefab)
        {
            if (ObjectDB.instance != null && ObjectDB.instance.GetItemPrefab(prefab.name) == null) ObjectDB.instance.Register(prefab);
        }

        /// <summary>Puts the added items with their recipes, and the status effects, into ObjectDB.</summary>
        internal void RegisterAll(ObjectDB db)
        {
            foreach (var item in _items)
            {
                db.Register(item.ItemPrefab);
                var recipe = ScriptableObject.CreateInstance<Recipe>();
                recipe.name = "Recipe_" + item.ItemPrefab.name;
                recipe.m_item = item.ItemDrop;
                recipe.m_amount = item.Config.Amount;
                recipe.m_craftingStation = item.Config.CraftingStation;
                recipe.m_resources = item.Config.Requirements.Select(r => new Piece.Requirement
                {
                    m_resItem = PrefabManager.Instance.GetPrefab(r.Item)?.GetComponent<ItemDrop>(),
                    m_amount = r.Amount,
                    m_amountPerLevel = r.AmountPerLevel,
                }).ToArray();
                db.m_recipes.Add(recipe);
            }
            foreach (var effect in _statusEffects)
                if (!db.m_StatusEffects.Contains(effect.StatusEffect)) db.m_StatusEffects.Add(effect.StatusEffect);
            OnItemsRegistered?.Invoke();
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; internal set; } = new PieceManager();

        /// <summary>
        /// The piece goes into the table's list at once, so the table prefab must be findable when
        /// this runs; Jotunn keeps the piece and adds it when the game's pieces are loaded.
        /// </summary>
        public void AddPiece(CustomPiece piece) =>
            PrefabManager.Instance.GetPrefab(piece.PieceTable).GetComponent<PieceTable>().m_pieces.Add(piece.PiecePrefab);
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; internal set; } = new LocalizationManager();
        readonly CustomLocalization _localization = new CustomLocalization();

        public CustomLocalization GetLocalization() => _localization;
    }

    public class InputManager
    {
        public static InputManager Instance { get; internal set; } = new InputManager();

        /// <summary>
        /// modGuid and HintToken are ignored, and ZInput.instance must already exist; Jotunn stores
        /// the button and hands it to ZInput once that initialises.
        /// </summary>
        public void AddButton(string modGuid, ButtonConfig button) => ZInput.instance.AddButton(button.Name, button.Key);
    }
}
