using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace FlyingShips.Prefabs
{
    public static class FlightCoreFactory
    {
        public const string CorePrefabI = "FlightCore_I";
        public const string CorePrefabII = "FlightCore_II";
        public const string CorePrefabIII = "FlightCore_III";

        public static void Create()
        {
            // Only Core I's presence is checked; if it exists, all three are taken as built, so a
            // repeat call adds nothing.
            if (PrefabManager.Instance.GetPrefab(CorePrefabI) != null)
                return;

            CreateCore(CorePrefabI,
                "$item_flight_core_1",
                "$item_flight_core_1_desc",
                new Color(0.3f, 0.9f, 0.4f));

            CreateCore(CorePrefabII,
                "$item_flight_core_2",
                "$item_flight_core_2_desc",
                new Color(0.3f, 0.6f, 1.0f));

            CreateCore(CorePrefabIII,
                "$item_flight_core_3",
                "$item_flight_core_3_desc",
                new Color(1.0f, 0.8f, 0.2f));
        }

        private static void CreateCore(string prefabName, string nameToken, string descToken, Color color)
        {
            // When a clone fails, that core is logged and skipped, and Create still goes on to the
            // next one.
            var prefab = PrefabManager.Instance.CreateClonedPrefab(prefabName, "SurtlingCore");
            if (prefab == null)
            {
                Jotunn.Logger.LogError($"FlightCoreFactory: nie udało się sklonować {prefabName}");
                return;
            }

            var itemConfig = new ItemConfig
            {
                Name = nameToken,
                Description = descToken,
                Amount = 1,
                CraftingStation = "forge"
            };

            // Requirements are picked by prefab name, so a name outside the three constants gets
            // an empty recipe.
            switch (prefabName)
            {
                case CorePrefabI:
                    itemConfig.AddRequirement(FlyingShipsMod.FlightCoreItem, FlyingShipsMod.FlightCoreAmount, 0);
                    itemConfig.AddRequirement("Bronze", 20, 0);
                    itemConfig.AddRequirement("Resin", 20, 0);
                    break;

                case CorePrefabII:
                    itemConfig.AddRequirement(CorePrefabI, 1, 0);
                    itemConfig.AddRequirement("Obsidian", 10, 0);
                    itemConfig.AddRequirement("DragonTear", 5, 0);
                    break;

                case CorePrefabIII:
                    itemConfig.AddRequirement(CorePrefabII, 1, 0);
                    itemConfig.AddRequirement("BlackMetal", 20, 0);
                    itemConfig.AddRequirement("Crystal", 10, 0);
                    break;
            }

            var customItem = new CustomItem(prefab, true, itemConfig);
            ItemManager.Instance.AddItem(customItem);

            // The shared item data is written directly after AddItem: the drop prefab points back
            // at this clone, each stack holds only one core, and each core weighs 2.
            var itemDrop = prefab.GetComponent<ItemDrop>();
            if (itemDrop != null)
            {
                itemDrop.m_itemData.m_dropPrefab = prefab;
                itemDrop.m_itemData.m_shared.m_name = nameToken;
                itemDrop.m_itemData.m_shared.m_description = descToken;
                itemDrop.m_itemData.m_shared.m_icons = new Sprite[] { CoreVisuals.CreateCoreIcon(color) };
                itemDrop.m_itemData.m_shared.m_maxStackSize = 1;
                itemDrop.m_itemData.m_shared.m_weight = 2f;
            }

            // The core's colour goes through the same tint helper the fuel items use.
            FuelVisuals.Tint(prefab, color);
        }
    }

    public static class CoreVisuals
    {
        /// <summary>
        /// Paints a 64x64 sprite pixel by pixel from the distance between each pixel centre and
        /// (32,32); later steps overwrite earlier ones, in this order: rings and glow, core
        /// gradient, white centre, four white diagonal dots, then four axis dots.
        /// </summary>
        public static Sprite CreateCoreIcon(Color coreColor)
        {
            var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            tex.name = $"FlightCoreIcon_{coreColor.r:F2}_{coreColor.g:F2}_{coreColor.b:F2}";

            var transparent = new Color(0, 0, 0, 0);
            var outerDark = new Color(0.05f, 0.05f, 0.08f, 1f);
            var innerGlow = new Color(coreColor.r * 0.25f, coreColor.g * 0.25f, coreColor.b * 0.25f, 1f);
            var coreBody = coreColor;
            var coreHighlight = Color.Lerp(coreColor, Color.white, 0.7f);
            var centerDot = Color.white;

            Vector2 center = new Vector2(32, 32);

            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    Vector2 pos = new Vector2(x + 0.5f, y + 0.5f);
                    float dist = Vector2.Distance(pos, center);
                    Color pixelColor = transparent;

                    // A dark ring spans radius 24 to 27; inside it, a glow at one quarter of the
                    // colour fades toward transparent, and just outside it, a full-colour halo
                    // fades out by radius 30.
                    if (dist <= 27f && dist >= 24f)
                    {
                        pixelColor = outerDark;
                    }
                    else if (dist < 24f)
                    {
                        // At distance 12, innerFade is 0.5, so the glow is blended 30% toward
                        // transparent; near the ring it reaches 60% and never becomes fully clear.
                        float innerFade = dist / 24f;
                        pixelColor = Color.Lerp(innerGlow, transparent, innerFade * 0.6f);
                    }
                    else if (dist > 27f && dist < 30f)
                    {
                        // At distance 28.5, outerFade is 0.5 and alpha is 0.35, falling from 0.7
                        // at radius 27 to 0 at radius 30.
                        float outerFade = (dist - 27f) / 3f;
                        pixelColor = new Color(coreColor.r, coreColor.g, coreColor.b, (1f - outerFade) * 0.7f);
                    }

                    // The core disc overwrites the glow, going from the highlight (70% toward
                    // white) at the centre to the pure colour at radius 13.
                    if (dist < 13f)
                    {
                        float corePhase = dist / 13f;
                        pixelColor = Color.Lerp(coreHighlight, coreBody, corePhase);
                    }

                    if (dist < 4f)
                        pixelColor = centerDot;

                    for (int i = 0; i < 4; i++)
                    {
                        // Adding π/4 places these four white dots of radius 2 on the diagonals at
                        // distance 20 from the centre; the next loop puts smaller highlight dots
                        // on the axes.
                        float angle = (i * 90f) * Mathf.Deg2Rad + Mathf.PI / 4f;
                        Vector2 dotPos = center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * 20f;
                        if (Vector2.Distance(pos, dotPos) < 2f)
                            pixelColor = centerDot;
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        float angle = (i * 90f) * Mathf.Deg2Rad;
                        Vector2 dotPos = center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * 20f;
                        if (Vector2.Distance(pos, dotPos) < 1.5f)
                            pixelColor = coreHighlight;
                    }

                    tex.SetPixel(x, y, pixelColor);
                }
            }

            // Apply uploads the SetPixel writes; the sprite's pivot is its centre, at 100 pixels
            // per unit.
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
