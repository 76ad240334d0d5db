// Stand-in for the game's own classes (Valheim's assembly can't be had here): the members that src/ calls, plus
// what the host needs to act as the player. Harmony finds the patched methods and parameters by these names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public static class ZLog
{
    public static void Log(object o) => Console.WriteLine(o);
}

public class Character : MonoBehaviour
{
    protected SEMan m_seman;
    public Character() { m_seman = new SEMan(); }
    public SEMan GetSEMan() => m_seman;
}

public class Humanoid : Character
{
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    [NonSerialized] Inventory m_inventory = new Inventory("Inventory", 8, 4);
    [NonSerialized] Ship m_controlledShip;

    public Inventory GetInventory() => m_inventory;
    public Ship GetControlledShip() => m_controlledShip;

    /// <summary>The host takes a ship's controls; the player then stands on it.</summary>
    public void StartShipControl(Ship ship) => m_controlledShip = ship;
    public void StopShipControl() => m_controlledShip = null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned() { }

    void LateUpdate()
    {
        if (m_controlledShip != null) transform.position = m_controlledShip.transform.position + Vector3.up;
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public float m_ttl;
    public float m_time;
    public Sprite m_icon;
    public MessageHud.MessageType m_startMessageType;
    public MessageHud.MessageType m_stopMessageType;

    public int NameHash() => StableHash(name);

    public static int StableHash(string text)
    {
        unchecked
        {
            int hash = (int)2166136261;
            foreach (char c in text) hash = (hash ^ c) * 16777619;
            return hash;
        }
    }
}

/// <summary>
/// AddStatusEffect puts ObjectDB's own instance on the list, so every holder shares one m_time, and
/// nothing here ever advances m_time or drops an effect at m_ttl; the game clones the effect for
/// each character and removes it once its time is up.
/// </summary>
public class SEMan
{
    readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, int eventID = 0)
    {
        var active = m_statusEffects.FirstOrDefault(se => se.NameHash() == nameHash);
        if (active != null)
        {
            if (resetTime) active.m_time = 0f;
            return active;
        }
        var effect = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        if (effect == null) return null;
        effect.m_time = 0f;
        m_statusEffects.Add(effect);
        return effect;
    }

    public bool RemoveStatusEffect(int nameHash) => m_statusEffects.RemoveAll(se => se.NameHash() == nameHash) > 0;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;
    /// <summary>Every message shown, localised, for the host.</summary>
    public readonly List<(MessageType type, string text)> m_messages = new List<(MessageType, string)>();

    void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        text = Localization.instance.Localize(text);
        m_messages.Add((type, text));
        Console.WriteLine($"[{type}] {text}");
    }
}

public class Localization
{
    static Localization m_instance;
    public static Localization instance => m_instance ??= new Localization();
    readonly Dictionary<string, Dictionary<string, string>> m_words = new Dictionary<string, Dictionary<string, string>>();
    string m_language = "English";

    internal static void Reset() => m_instance = null;
    public void SetLanguage(string language) => m_language = language;

    public void AddWord(string language, string key, string text)
    {
        if (!m_words.TryGetValue(language, out var words)) m_words[language] = words = new Dictionary<string, string>();
        words[key] = text;
    }

    public string Localize(string text) => Regex.Replace(text ?? "", @"\$(\w+)", m =>
        m_words.TryGetValue(m_language, out var words) && words.TryGetValue(m.Groups[1].Value, out var word) ? word : m.Value);
}

/// <summary>
/// Only the sail setting moves here, by at most dt a step toward full while the local player steers
/// with Forward held; unlike the game's ship, it applies no buoyancy, drag or thrust.
/// </summary>
public class Ship : MonoBehaviour
{
    float m_sailPosition;

    void FixedUpdate() => CustomFixedUpdate(Time.fixedDeltaTime);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomFixedUpdate(float fixedDeltaTime) => UpdateSail(fixedDeltaTime);

    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateSail(float dt)
    {
        bool steered = Player.m_localPlayer != null && Player.m_localPlayer.GetControlledShip() == this;
        m_sailPosition = Mathf.MoveTowards(m_sailPosition, steered && ZInput.GetButton("Forward") ? 1f : 0f, dt);
    }
}

public class Container : MonoBehaviour
{
    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    public bool m_autoDestroyEmpty;
    public ZNetView m_rootObjectOverride;

    /// <summary>
    /// The contents are kept in the ZDO of m_rootObjectOverride, else of the container's own network view; a container
    /// with neither has nowhere to keep them.
    /// </summary>
    public Inventory GetInventory()
    {
        var nview = m_rootObjectOverride != null ? m_rootObjectOverride : GetComponent<ZNetView>();
        return nview != null && nview.IsValid() ? nview.GetZDO().GetInventory("items", () => new Inventory(m_name, m_width, m_height)) : null;
    }
}

public class Inventory
{
    readonly string m_name;
    readonly int m_width, m_height;
    readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, int w, int h) { m_name = name; m_width = w; m_height = h; }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public int CountItems(string name) => m_inventory.Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item)
    {
        int max = Math.Max(1, item.m_shared.m_maxStackSize);
        var stacks = m_inventory.Where(i => i.m_shared.m_name == item.m_shared.m_name && i.m_stack < max).ToList();
        int room = stacks.Sum(i => max - i.m_stack) + (m_width * m_height - m_inventory.Count) * max;
        if (room < item.m_stack) return false;
        int left = item.m_stack;
        foreach (var stack in stacks)
        {
            int moved = Math.Min(left, max - stack.m_stack);
            stack.m_stack += moved;
            left -= moved;
        }
        while (left > 0)
        {
            var part = left == item.m_stack && left <= max ? item : item.Clone();
            part.m_stack = Math.Min(left, max);
            left -= part.m_stack;
            m_inventory.Add(part);
        }
        return true;
    }

    /// <summary>Makes the items as the game does, from the prefab's item data, and adds them.</summary>
    public bool AddItem(string prefabName, int amount)
    {
        var prefab = ObjectDB.instance.GetItemPrefab(prefabName);
        return prefab != null && AddItem(prefab, amount);
    }

    internal bool AddItem(GameObject prefab, int amount)
    {
        var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        return AddItem(item);
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }

    public void RemoveItem(string name, int amount)
    {
        foreach (var item in m_inventory.Where(i => i.m_shared.m_name == name).ToList())
        {
            if (amount <= 0) return;
            int taken = Math.Min(amount, item.m_stack);
            RemoveItem(item, taken);
            amount -= taken;
        }
    }

    /// <summary>
    /// Writes just the count and each item's prefab name and stack; the game's inventory also
    /// writes a version, durability, grid position, quality and more, so the two formats can't read
    /// each other.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.Count);
        foreach (var item in m_inventory)
        {
            pkg.Write(item.m_dropPrefab != null ? item.m_dropPrefab.name : "");
            pkg.Write(item.m_stack);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(ZPackage pkg)
    {
        m_inventory.Clear();
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++)
        {
            string name = pkg.ReadString();
            int stack = pkg.ReadInt();
            var prefab = ObjectDB.instance.GetItemPrefab(name);
            if (prefab == null)
            {
                ZLog.Log("Unknown item " + name);
                continue;
            }
            AddItem(prefab, stack);
        }
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake() { }

    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item.m_dropPrefab == null) return null;
        var drop = Instantiate(item.m_dropPrefab).GetComponent<ItemDrop>();
        drop.transform.position = position;
        drop.transform.rotation = rotation;
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_stack = amount;
        return drop;
    }

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        [NonSerialized] public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
        }
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public string m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    [NonSerialized] Dictionary<string, GameObject> m_itemByPrefab = new Dictionary<string, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake()
    {
        instance = this;
        m_itemByPrefab.Clear();
        foreach (var item in m_items) m_itemByPrefab[item.name] = item;
    }

    internal void Register(GameObject prefab)
    {
        if (!m_items.Contains(prefab)) m_items.Add(prefab);
        m_itemByPrefab[prefab.name] = prefab;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject GetItemPrefab(string name) => m_itemByPrefab.TryGetValue(name, out var prefab) ? prefab : null;

    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.FirstOrDefault(se => se.NameHash() == nameHash);

    public Recipe GetRecipe(string itemPrefab) => m_recipes.FirstOrDefault(r => r.m_item != null && r.m_item.name == itemPrefab);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    void Awake() => instance = this;

    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p != null && p.name == name);
}

public class ZDO
{
    public const long LocalSession = 1;
    public long m_owner;
    /// <summary>
    /// One map holds every type, so a key set as a bool and read with GetFloat fails the cast; the
    /// game's ZDO keeps each value type apart.
    /// </summary>
    readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public float GetFloat(string key, float defaultValue = 0f) => m_values.TryGetValue(key, out var v) ? (float)v : defaultValue;
    public bool GetBool(string key, bool defaultValue = false) => m_values.TryGetValue(key, out var v) ? (bool)v : defaultValue;
    public void Set(string key, float value) => m_values[key] = value;
    public void Set(string key, bool value) => m_values[key] = value;
    internal Inventory GetInventory(string key, Func<Inventory> create) => (Inventory)(m_values.TryGetValue(key, out var v) ? v : m_values[key] = create());
}

public class ZNetView : MonoBehaviour
{
    [NonSerialized] ZDO m_zdo;

    void Awake() => m_zdo = new ZDO();

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    /// <summary>
    /// A new view here is owned by no one until ClaimOwnership is called; in the game, an object
    /// this peer creates starts out owned by it.
    /// </summary>
    public bool IsOwner() => m_zdo != null && m_zdo.m_owner == ZDO.LocalSession;
    public void ClaimOwnership() => m_zdo.m_owner = ZDO.LocalSession;
}

public class ZPackage
{
    readonly List<object> m_data = new List<object>();
    int m_read;

    public void Write(string s) => m_data.Add(s);
    public void Write(int i) => m_data.Add(i);
    public string ReadString() => (string)m_data[m_read++];
    public int ReadInt() => (int)m_data[m_read++];
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    /// <summary>The flat ground's height, set by the host.</summary>
    public float m_groundHeight;

    void Awake() => instance = this;

    /// <summary>
    /// The point is ignored, where the game samples the terrain under it.
    /// </summary>
    public float GetGroundHeight(Vector3 p) => m_groundHeight;
}

public class HitData
{
    public float m_damage;
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 1000f;
    public bool m_noSupportWear;

    /// <summary>
    /// Damage comes straight off health with no resistances or ownership check, and health may fall
    /// below zero without the piece breaking, unlike the game's WearNTear.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) => m_health -= hit.m_damage;
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public Requirement[] m_resources = new Requirement[0];
    public bool m_waterPiece;
    public bool m_groundOnly;
    public bool m_noInWater;

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel;
        public bool m_recover = true;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class ZInput
{
    public static ZInput instance { get; private set; }
    readonly Dictionary<string, KeyCode> m_buttons = new Dictionary<string, KeyCode>
    {
        { "Forward", KeyCode.W }, { "Backward", KeyCode.S }, { "Left", KeyCode.A }, { "Right", KeyCode.D },
    };

    public static void Initialize() => instance = new ZInput();
    public void AddButton(string name, KeyCode key) => m_buttons[name] = key;
    public static bool GetButton(string name) => instance != null && instance.m_buttons.TryGetValue(name, out var key) && Input.GetKey(key);
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    /// <summary>The recipe that the host selected.</summary>
    public Recipe m_craftRecipe;

    void Awake() => instance = this;

    /// <summary>
    /// Ignores the recipe's crafting station and per-level amounts, which the game's crafting
    /// checks and applies.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void DoCrafting(Player player)
    {
        var recipe = m_craftRecipe;
        if (recipe == null) return;
        var inventory = player.GetInventory();
        foreach (var req in recipe.m_resources)
            if (inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) < req.m_amount) return;
        foreach (var req in recipe.m_resources)
            inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.m_amount);
        inventory.AddItem(recipe.m_item.gameObject, recipe.m_amount);
    }

    /// <summary>The host's craft button: selects the item's recipe and crafts it.</summary>
    public void Craft(Player player, string itemPrefab)
    {
        m_craftRecipe = ObjectDB.instance.GetRecipe(itemPrefab);
        DoCrafting(player);
    }
}
