/*
 * Gives fuel items a procedural blue look. Tint rebuilds the visual inside a fuel prefab, and
 * CreateIcon paints a matching inventory sprite; both start from one base colour and one glow
 * colour. With no tint passed they use the two FlightBlue constants, and otherwise the glow is the
 * tint scaled to 70 percent with full alpha. SetMaterialColor lets Tint colour the cube whatever
 * shader its material uses.
 */
using UnityEngine;

namespace FlyingShips.Prefabs;

/// <summary>
/// Replaces the look of a fuel pickup prefab with the blue Flight Essence visual:
/// the original renderers, lights and particles are switched off and a new child visual is added.
/// </summary>
public static class FuelVisuals
{
    public static readonly Color FlightBlue = new Color(0.15f, 0.75f, 1f, 1f);
    public static readonly Color FlightBlueGlow = new Color(0.05f, 0.65f, 1f, 1f);

    public static void Tint(GameObject fuelPrefab, Color? tintColor = null)
    {
        var color = tintColor ?? FlightBlue;
        // Example: a tint of (1, 0.5, 0) gives a glow of (0.7, 0.35, 0, 1).
        var glow = tintColor.HasValue
            ? new Color(tintColor.Value.r * 0.7f, tintColor.Value.g * 0.7f, tintColor.Value.b * 0.7f, 1f)
            : FlightBlueGlow;

        // usun poprzedni cube/swiatlo/particles jesli odpalone po reload-cie
        var previousVisual = fuelPrefab.transform.Find("FlyingShipFuelBlueVisual");
        if (previousVisual != null) UnityEngine.Object.DestroyImmediate(previousVisual.gameObject);

        // wylacz vanillowe renderery i cala vanillowa dekoracje
        foreach (var renderer in fuelPrefab.GetComponentsInChildren<Renderer>(true)) renderer.enabled = false;
        foreach (var light in fuelPrefab.GetComponentsInChildren<Light>(true)) light.enabled = false;
        // Particle systems are cleared and their objects turned off. All of this runs before the
        // new visual is attached, so the cube, light and particles added below stay on.
        foreach (var ps in fuelPrefab.GetComponentsInChildren<ParticleSystem>(true))
        {
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            ps.gameObject.SetActive(false);
        }
        foreach (var trail in fuelPrefab.GetComponentsInChildren<TrailRenderer>(true)) trail.enabled = false;

        // nowy visual wewnatrz prefabu: szescian + poswiata + iskry
        var visual = new GameObject("FlyingShipFuelBlueVisual");
        visual.transform.SetParent(fuelPrefab.transform);
        visual.transform.localPosition = Vector3.zero;
        visual.transform.localRotation = Quaternion.identity;
        visual.transform.localScale = Vector3.one;

        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        cube.name = "BlueEssenceCube";
        cube.transform.SetParent(visual.transform);
        cube.transform.localPosition = Vector3.zero;
        cube.transform.localRotation = Quaternion.Euler(18f, 35f, 12f);
        cube.transform.localScale = new Vector3(0.42f, 0.42f, 0.42f);

        var collider = cube.GetComponent<Collider>();
        // The cube primitive comes with a collider, and removing it keeps the decoration from
        // adding its own collision to the pickup.
        if (collider != null) UnityEngine.Object.DestroyImmediate(collider);

        var cubeRenderer = cube.GetComponent<Renderer>();
        if (cubeRenderer != null)
        {
            // Renderer.material returns an instance for this renderer, so these colours leave the
            // shared primitive material alone. Both _Color and _BaseColor are set so either kind
            // of shader shows the tint, and emission is four times the glow.
            var material = cubeRenderer.material;
            SetMaterialColor(material, "_Color", color);
            SetMaterialColor(material, "_BaseColor", color);
            SetMaterialColor(material, "_EmissionColor", glow * 4f);
            material.color = color;
            cubeRenderer.material = material;
        }

        var pointLight = visual.AddComponent<Light>();
        pointLight.type = LightType.Point;
        pointLight.color = glow;
        pointLight.range = 7f;
        pointLight.intensity = 3.5f;

        var particles = visual.AddComponent<ParticleSystem>();
        var main = particles.main;
        main.startColor = new ParticleSystem.MinMaxGradient(glow);
        main.startLifetime = 0.8f;
        main.startSpeed = 0.25f;
        main.startSize = 0.18f;
        main.maxParticles = 40;
        main.loop = true;
        main.playOnAwake = true;
        var emission = particles.emission;
        emission.rateOverTime = 18f;
        var shape = particles.shape;
        shape.shapeType = ParticleSystemShapeType.Sphere;
        shape.radius = 0.28f;

        var colorOverLifetime = particles.colorOverLifetime;
        colorOverLifetime.enabled = true;
        var fade = new Gradient();
        // Particles start in the glow colour at 0.9 alpha and fade to the base colour and full
        // transparency by the end of their life.
        fade.SetKeys(
            new[] { new GradientColorKey(glow, 0f), new GradientColorKey(color, 1f) },
            new[] { new GradientAlphaKey(0.9f, 0f), new GradientAlphaKey(0f, 1f) });
        colorOverLifetime.color = new ParticleSystem.MinMaxGradient(fade);
    }

    // Ustawia wlasciwosc materialu tylko jesli ten ja posiada - bezpieczne dla shaderow bez _EmissionColor.
    private static void SetMaterialColor(Material material, string propertyName, Color color)
    {
        if (!material.HasProperty(propertyName)) return;
        // Emission only shows once the _EMISSION keyword is on, so the keyword is enabled before
        // the colour is set.
        if (propertyName == "_EmissionColor") material.EnableKeyword("_EMISSION");
        material.SetColor(propertyName, color);
    }

    /// <summary>
    /// Generuje prostą ikonę w ekwipunku: romb niebieskiej esencji z poświatą, przezroczyste tło.
    /// Nie używa żadnych zewnętrznych zasobów — Sprite.Create z czystego Texture2D.
    /// </summary>
    public static Sprite CreateIcon(Color? tintColor = null)
    {
        var color = tintColor ?? FlightBlue;
        var glow = tintColor.HasValue
            ? new Color(tintColor.Value.r * 0.7f, tintColor.Value.g * 0.7f, tintColor.Value.b * 0.7f, 1f)
            : FlightBlueGlow;

        int size = 64;
        var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        tex.name = "FlyingShipFuelIcon";

        var clear = new Color(0, 0, 0, 0);
        var coreDark = new Color(color.r * 0.2f, color.g * 0.35f, color.b * 0.6f, 1f);
        var coreBright = color;
        var highlight = Color.Lerp(color, Color.white, 0.75f);

        var center = new Vector2(size / 2f - 0.5f, size / 2f - 0.5f);

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                var p = new Vector2(x, y);
                // dist is the Manhattan distance, whose contour lines are diamonds, and distRadial
                // is the ordinary distance used for the round halo.
                float dist = Mathf.Abs(p.x - center.x) + Mathf.Abs(p.y - center.y);
                float distRadial = Vector2.Distance(p, center);

                // Example: pixel (31, 31) has dist 1 and t of about 0.05, so it is almost the
                // bright core colour. Pixel (50, 31) has dist 19 and t of about 0.86, so it is
                // close to the dark edge.
                if (dist < 22f)
                {
                    float t = Mathf.Clamp01(dist / 22f);
                    var c = Color.Lerp(coreBright, coreDark, t);

                    // Wysokie mini-odbicie od gory-lewej
                    if (x < 30 && y > 35 && dist < 13f)
                    {
                        // Texture rows count up from the bottom, so y above 35 with x below 30 is
                        // the upper-left part of the diamond.
                        c = Color.Lerp(c, highlight, 0.65f);
                    }

                    tex.SetPixel(x, y, c);
                }
                else if (distRadial < 30f)
                {
                    // The halo fades linearly and never goes above 0.35 alpha: at radius 25 it is
                    // 5/30 × 0.35, about 0.06.
                    float glowAlpha = Mathf.Clamp01((30f - distRadial) / 30f) * 0.35f;
                    tex.SetPixel(x, y, new Color(glow.r, glow.g, glow.b, glowAlpha));
                }
                else
                {
                    // Pixel (31, 0) has a Manhattan distance of 32 and a radial distance of 31.5,
                    // both past their limits, so corners and edges like it stay transparent.
                    tex.SetPixel(x, y, clear);
                }
            }
        }

        // Apply uploads the SetPixel changes to the GPU; without it the painted pixels would not
        // show on the sprite.
        tex.Apply();

        return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
    }
}
