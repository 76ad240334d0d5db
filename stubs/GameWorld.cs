// The host's set-up of the game's stand-in world, written once for example/ and the tests: the vanilla prefabs the
// plug-in and its recipes name (blank placeholders with no art), ObjectDB, the world's systems and the local player.
using System.Linq;
using Jotunn.Managers;
using UnityEngine;

public static class GameWorld
{
    static GameObject s_objectDB;

    /// <summary>Brings up a new world on flat ground at the given height; the old one is destroyed.</summary>
    public static void Create(float groundHeight = 0f)
    {
        Engine.Reset();
        Localization.Reset();
        ZInput.Initialize();
        PrefabManager.Instance = new PrefabManager();
        ItemManager.Instance = new ItemManager();
        PieceManager.Instance = new PieceManager();
        LocalizationManager.Instance = new LocalizationManager();
        InputManager.Instance = new InputManager();
        Player.m_localPlayer = null;

        var world = new GameObject("_World");
        var scene = world.AddComponent<ZNetScene>();
        world.AddComponent<ZoneSystem>().m_groundHeight = groundHeight;
        world.AddComponent<MessageHud>();
        world.AddComponent<InventoryGui>();

        var holder = new GameObject("_NetScenePrefabs");
        holder.SetActive(false);
        GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(holder.transform, false);
            scene.m_prefabs.Add(go);
            return go;
        }
        GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
        void Model(GameObject parent) => Child(parent, "model").AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));

        foreach (var (name, stack) in new[] { ("SurtlingCore", 20), ("GreydwarfEye", 50), ("Resin", 50), ("Bronze", 30), ("Iron", 30),
            ("Obsidian", 50), ("DragonTear", 50), ("BlackMetal", 30), ("Crystal", 30), ("Wood", 50), ("FineWood", 50),
            ("DeerHide", 50), ("ElderBark", 50), ("BronzeNails", 100), ("IronNails", 100) })
        {
            var shared = Prefab(name).AddComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = "$item_" + name.ToLowerInvariant();
            shared.m_maxStackSize = stack;
            shared.m_icons = new[] { BlankSprite() };
        }
        var core = scene.GetPrefab("SurtlingCore");
        Model(core);
        core.AddComponent<Light>();
        Child(core, "fx").AddComponent<ParticleSystem>().Play();

        foreach (var (name, cost) in new[] {
            ("Raft", new[] { ("Wood", 20) }),
            ("Karve", new[] { ("FineWood", 30), ("DeerHide", 10), ("Resin", 20), ("BronzeNails", 80) }),
            ("VikingShip", new[] { ("FineWood", 40), ("ElderBark", 40), ("IronNails", 100), ("DeerHide", 10) }) })
        {
            var boat = Prefab(name);
            boat.AddComponent<Rigidbody>();
            boat.AddComponent<ZNetView>();
            boat.AddComponent<WearNTear>();
            boat.AddComponent<Ship>();
            var piece = boat.AddComponent<Piece>();
            piece.m_name = "$ship_" + name.ToLowerInvariant();
            piece.m_description = piece.m_name + "_description";
            piece.m_icon = BlankSprite();
            piece.m_waterPiece = true;
            piece.m_resources = cost.Select(c => new Piece.Requirement { m_resItem = scene.GetPrefab(c.Item1).GetComponent<ItemDrop>(), m_amount = c.Item2 }).ToArray();
            Model(Child(boat, "ship"));
            Child(boat, "ControlGui");
            if (name == "Raft") (boat.AddComponent<AudioSource>().clip, boat.GetComponent<AudioSource>().playOnAwake) = (new AudioClip { name = "raft_sfx" }, false);
            else
            {
                var storage = Child(boat, "storage").AddComponent<Container>();
                (storage.m_name, storage.m_rootObjectOverride) = ("$msg_stored", boat.GetComponent<ZNetView>());
            }
        }

        var chest = Prefab("piece_chest_wood");
        chest.AddComponent<ZNetView>();
        chest.AddComponent<WearNTear>();
        chest.AddComponent<Piece>().m_name = "$piece_chest_wood";
        var container = chest.AddComponent<Container>();
        (container.m_name, container.m_width, container.m_height) = ("$piece_chest_wood", 5, 2);
        Prefab("_HammerPieceTable").AddComponent<PieceTable>();

        s_objectDB = new GameObject("_ObjectDB");
        s_objectDB.SetActive(false);
        s_objectDB.AddComponent<ObjectDB>().m_items = scene.m_prefabs.Where(p => p.GetComponent<ItemDrop>() != null).ToList();
    }

    static Sprite BlankSprite() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);

    /// <summary>Starts the world in Jotunn's order: vanilla prefabs available, ObjectDB awake, the mods' items registered.</summary>
    public static void Start()
    {
        PrefabManager.RaiseVanillaPrefabsAvailable();
        s_objectDB.SetActive(true);
        ItemManager.Instance.RegisterAll(ObjectDB.instance);
    }

    /// <summary>Spawns the local player, with the inventory loaded from a save if one is given.</summary>
    public static Player SpawnPlayer(ZPackage saved = null)
    {
        var player = new GameObject("Player").AddComponent<Player>();
        if (saved != null) player.GetInventory().Load(saved);
        Player.m_localPlayer = player;
        player.OnSpawned();
        return player;
    }

    /// <summary>Places an instance of a piece from the hammer's table on the ground and takes its controls.</summary>
    public static Ship Build(string pieceName, Vector3 position)
    {
        var prefab = PrefabManager.Instance.GetPrefab("_HammerPieceTable").GetComponent<PieceTable>().m_pieces.FirstOrDefault(p => p.name == pieceName);
        if (prefab == null) return null;
        var ship = Object.Instantiate(prefab).GetComponent<Ship>();
        position.y = ZoneSystem.instance.GetGroundHeight(position);
        ship.transform.position = position;
        Player.m_localPlayer?.StartShipControl(ship);
        return ship;
    }

    /// <summary>Saves the player's inventory, destroys the player and spawns a new one with that inventory.</summary>
    public static Player Relog()
    {
        var package = new ZPackage();
        Player.m_localPlayer.GetInventory().Save(package);
        Object.DestroyImmediate(Player.m_localPlayer.gameObject);
        return SpawnPlayer(package);
    }
}
