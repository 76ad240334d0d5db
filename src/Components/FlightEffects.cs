/*
 * Builds three flight effects as child objects when the component wakes: a start burst, a fuel
 * spark and an engine trail. All three share one glow material, which is a copy of a particle
 * material taken from a game prefab, or is made from a built-in shader. Awake creates the material
 * first because each Create method assigns it to a renderer. After setup, callers replay the two
 * one-shot bursts with PlayStartBurst and PlayFuelSpark, and switch the trail each frame with
 * SetTrailActive, which also scales the trail to speed.
 */
using FlyingShips.Prefabs;
using UnityEngine;

namespace FlyingShips.Components
{
    public class FlightEffects : MonoBehaviour
    {
        private ParticleSystem _startBurst;
        private ParticleSystem _fuelSpark;
        private TrailRenderer  _trail;
        /// <summary>
        /// Owned by this component and shared by both particle renderers and the trail.
        /// </summary>
        private Material       _glowMaterial;

        private void Awake()
        {
            // Must run before the Create calls, or the renderers would be given a null material.
            _glowMaterial = FindValheimGlowMaterial();
            CreateStartBurst();
            CreateFuelSpark();
            CreateTrail();
        }

        /// <summary>
        /// Tries the candidate prefab names in order and takes the first prefab whose child
        /// ParticleSystem has a renderer with a shared material. Falls back to a built-in shader
        /// when ZNetScene does not exist yet or no candidate matches.
        /// </summary>
        private Material FindValheimGlowMaterial()
        {
            string[] candidates = new[]
            {
                "portal", "Portal", "surtling", "Surtling",
                "fx_surtling_glow", "vfx_portal", "MistArea", "fx_dragon_breath"
            };

            if (ZNetScene.instance != null)
            {
                foreach (var name in candidates)
                {
                    var go = ZNetScene.instance.GetPrefab(name);
                    if (go == null) continue;

                    var ps = go.GetComponentInChildren<ParticleSystem>();
                    if (ps == null) continue;

                    var renderer = ps.GetComponent<ParticleSystemRenderer>();
                    if (renderer == null || renderer.sharedMaterial == null) continue;

                    // Copies the material so that destroying it in OnDestroy leaves the prefab's
                    // own material untouched.
                    return new Material(renderer.sharedMaterial);
                }
            }

            var shader = Shader.Find("Legacy Shaders/Particles/Additive");
            // Used only when the additive particle shader cannot be found.
            if (shader == null) shader = Shader.Find("Sprites/Default");
            return new Material(shader);
        }

        private void CreateStartBurst()
        {
            var go = new GameObject("FS_StartBurst");
            go.transform.SetParent(transform, false);
            go.transform.localPosition = new Vector3(0f, 1f, 0f);

            _startBurst = go.AddComponent<ParticleSystem>();
            // Stops and clears the new system so its main module, including duration, can be
            // configured before the first Play.
            _startBurst.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = _startBurst.main;
            main.duration              = 0.8f;
            main.loop                  = false;
            // Lifetime is longer than the 0.8 s duration, so particles keep fading for about 0.8 s
            // after emission ends.
            main.startLifetime         = 1.6f;
            main.startSpeed            = 5f;
            main.startSize             = 0.5f;
            main.maxParticles          = 250;
            main.startColor            = new ParticleSystem.MinMaxGradient(
                FuelVisuals.FlightBlueGlow, FuelVisuals.FlightBlue);
            // The small negative gravity makes the particles drift slowly upward.
            main.gravityModifier       = -0.05f;
            // World space leaves the particles where they were emitted while the ship moves away
            // from them.
            main.simulationSpace       = ParticleSystemSimulationSpace.World;
            main.playOnAwake           = false;

            var emission = _startBurst.emission;
            // The rate is zero, so the single burst of 150 particles at time 0 is all this system
            // ever emits.
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] {
                new ParticleSystem.Burst(0f, 150)
            });

            var shape = _startBurst.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius    = 0.4f;
            shape.arc       = 360f;

            var col = _startBurst.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            // Alpha holds near full (1 to 0.8) for the first 40% of life, then fades to zero.
            grad.SetKeys(
                new[] {
                    new GradientColorKey(FuelVisuals.FlightBlueGlow, 0f),
                    new GradientColorKey(FuelVisuals.FlightBlue,     0.4f),
                    new GradientColorKey(FuelVisuals.FlightBlue,     1f),
                },
                new[] {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(0.8f, 0.4f),
                    new GradientAlphaKey(0f, 1f),
                });
            col.color = new ParticleSystem.MinMaxGradient(grad);

            var sol = _startBurst.sizeOverLifetime;
            sol.enabled = true;
            // The multiplier is 1 on a curve from 1 to 0.2, so a 0.5 particle shrinks to 0.1 by
            // the end of its life.
            sol.size = new ParticleSystem.MinMaxCurve(1f,
                AnimationCurve.EaseInOut(0f, 1f, 1f, 0.2f));

            var psr = _startBurst.GetComponent<ParticleSystemRenderer>();
            psr.material          = _glowMaterial;
            psr.renderMode        = ParticleSystemRenderMode.Billboard;
            psr.sortingOrder      = 100;
        }

        private void CreateFuelSpark()
        {
            var go = new GameObject("FS_FuelSpark");
            go.transform.SetParent(transform, false);
            // Sits 2 units above the parent, one unit higher than the start burst.
            go.transform.localPosition = new Vector3(0f, 2f, 0f);

            _fuelSpark = go.AddComponent<ParticleSystem>();
            _fuelSpark.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = _fuelSpark.main;
            main.duration         = 1.0f;
            main.loop             = false;
            main.startLifetime    = 1.8f;
            main.startSpeed       = 2.5f;
            main.startSize        = 0.35f;
            main.maxParticles     = 80;
            main.startColor       = new ParticleSystem.MinMaxGradient(
                FuelVisuals.FlightBlueGlow, FuelVisuals.FlightBlue);
            // Positive gravity lets the 50 burst particles fall back after spreading from the
            // 1-unit sphere.
            main.gravityModifier  = 0.15f;
            main.simulationSpace  = ParticleSystemSimulationSpace.World;
            main.playOnAwake      = false;

            var emission = _fuelSpark.emission;
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] {
                new ParticleSystem.Burst(0f, 50)
            });

            var shape = _fuelSpark.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius    = 1.0f;

            var col = _fuelSpark.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            grad.SetKeys(
                new[] {
                    new GradientColorKey(FuelVisuals.FlightBlueGlow, 0f),
                    new GradientColorKey(FuelVisuals.FlightBlue,     1f),
                },
                new[] {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(0f, 1f),
                });
            col.color = new ParticleSystem.MinMaxGradient(grad);

            var psr = _fuelSpark.GetComponent<ParticleSystemRenderer>();
            psr.material     = _glowMaterial;
            psr.renderMode   = ParticleSystemRenderMode.Billboard;
            psr.sortingOrder = 100;
        }

        private void CreateTrail()
        {
            var go = new GameObject("FS_Trail");
            go.transform.SetParent(transform, false);
            // Placed 0.8 down and 5 back in local space, behind and below the parent's origin.
            go.transform.localPosition = new Vector3(0f, -0.8f, -5f);

            _trail = go.AddComponent<TrailRenderer>();
            _trail.time               = 0.5f;
            _trail.minVertexDistance  = 0.15f;
            _trail.numCapVertices     = 8;
            _trail.numCornerVertices  = 8;
            _trail.textureMode        = LineTextureMode.Tile;
            _trail.alignment          = LineAlignment.View;
            _trail.shadowCastingMode  = UnityEngine.Rendering.ShadowCastingMode.Off;
            _trail.receiveShadows     = false;
            _trail.startWidth         = 1.0f;
            _trail.endWidth           = 0f;
            _trail.widthCurve         = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
            _trail.widthMultiplier    = 1f;

            var grad = new Gradient();
            grad.SetKeys(
                new[] {
                    new GradientColorKey(FuelVisuals.FlightBlueGlow, 0f),
                    new GradientColorKey(FuelVisuals.FlightBlue,     0.5f),
                    new GradientColorKey(FuelVisuals.FlightBlue,     1f),
                },
                new[] {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(0.7f, 0.15f),
                    new GradientAlphaKey(0.5f, 0.5f),
                    new GradientAlphaKey(0f, 1f),
                });
            _trail.colorGradient = grad;
            // Starts off, so nothing is drawn until SetTrailActive(true) is called.
            _trail.emitting      = false;
            // Keeps the trail object alive while it has no points, so it can be switched on again.
            _trail.autodestruct  = false;

            _trail.material = _glowMaterial;
        }

        // The glow material is this ship's own copy, so it goes with the ship.
        private void OnDestroy()
        {
            if (_glowMaterial != null) Destroy(_glowMaterial);
        }

        public void PlayStartBurst()
        {
            if (_startBurst == null) return;
            // Clearing first restarts the burst from nothing, so a repeated call does not add onto
            // particles still alive.
            _startBurst.Clear();
            _startBurst.Play();
        }

        public void PlayFuelSpark()
        {
            if (_fuelSpark == null) return;
            _fuelSpark.Clear();
            _fuelSpark.Play();
        }

        public void SetTrailActive(bool active, float speedRatio)
        {
            // Returns quietly if the trail has not been created.
            if (_trail == null) return;
            _trail.emitting = active;
            // When switched off, the width and time keep their last values.
            if (active)
            {
                // Mathf.Lerp clamps speedRatio to 0..1. For example, a ratio of 0.5 gives a width
                // of 0.95 and a time of 0.5 s.
                _trail.startWidth = Mathf.Lerp(0.3f, 1.6f, speedRatio);
                _trail.time       = Mathf.Lerp(0.2f, 0.8f, speedRatio);
            }
        }
    }
}
