/*
 * Holds per-ship flight state on a Unity component and drives two client-side effects from it.
 * FlightPhysics reads and writes the speed, bank and pitch fields on each physics step. FlightZdo
 * copies IsFlying, FuelTimer and the engine glow to and from the network object. Each frame,
 * Update looks up a looping wind clip once, then plays it only while the ship is flying and the
 * local player is steering it.
 */
using FlyingShips.Config;
using FlyingShips.Flight;
using FlyingShips.Prefabs;
using UnityEngine;

namespace FlyingShips.Components;

public class FlightController : MonoBehaviour
{
    public bool HasShownControls;
    public bool IsFlying;
    public bool AscendWasDown;
    public float FuelTimer;
    public float FuelDuration = FuelTiers.NormalDuration;
    public float FuelEfficiency = 1f;
    public Light Glow;

    public FlightCoreTier CoreTier = FlightCoreTier.None;
    /// <summary>
    /// Multiplies the configured forward speed when FlightPhysics computes its target, so 1.5 with
    /// the default 12 m/s gives 18 m/s.
    /// </summary>
    public float CoreSpeedMultiplier = 1f;
    public float CoreHeightBonus = 0f;
    public float CoreFuelMultiplier = 1f;

    public float CurrentForwardSpeed;
    public float CurrentVerticalSpeed;
    /// <summary>
    /// Forward speed from the previous physics step; its difference from CurrentForwardSpeed is the
    /// acceleration that sets pitch.
    /// </summary>
    public float LastForwardSpeed;
    public float CurrentBank;
    public float CurrentPitch;
    public bool ForcedDescent;
    public bool HasWarnedLowFuel;

    // Dźwięki napędu
    private AudioSource _flightAudio;
    private bool _audioInitialized = false;
    private Ship _ship;

    public void SetGlow(bool enabled)
    {
        // The light is created on first use as a child point light 2.5 m below the ship's origin.
        // Later calls only set its intensity, 5 when on and 0 when off, so it stays in place.
        if (Glow == null)
        {
            var go = new GameObject("FlyingShipBlueGlow");
            go.transform.SetParent(this.transform);
            go.transform.localPosition = new Vector3(0f, -2.5f, 0f);
            this.Glow = go.AddComponent<Light>();
            this.Glow.type = LightType.Point;
            this.Glow.color = FuelVisuals.FlightBlueGlow;
            this.Glow.range = 16f;
            this.Glow.intensity = 0f;
        }

        this.Glow.intensity = enabled ? 5f : 0f;
    }

    private void UpdateFlightSound()
    {
        // Setup runs once. The flag is set before the clip search, so if no clip is found this
        // returns, later frames go straight to the null check below, and the ship stays silent.
        if (!_audioInitialized)
    {
        _audioInitialized = true;
        _ship = GetComponent<Ship>();

        // Wyciągamy standardowy, wbudowany dźwięk oceanu/wiatru z Valheima
        AudioClip clip = GetValheimClip("Raft", "wobble") ?? 
                         GetValheimClip("Raft", "move") ?? 
                         GetValheimClip("Hatchling", "fly");

        if (clip != null)
        {
            _flightAudio = gameObject.AddComponent<AudioSource>();
            _flightAudio.clip = clip;
            _flightAudio.spatialBlend = 1.0f; // 3D dźwięk (słychać z daleka i mapuje się względem statku)
            _flightAudio.volume = 0.2f;       // Cichutki, delikatny szum wiatru
            _flightAudio.loop = true;
            _flightAudio.playOnAwake = false;
            _flightAudio.minDistance = 3f;
            _flightAudio.maxDistance = 40f;

            ZLog.Log("[FlyingShips] Sukces! Pomyślnie załadowano klip: " + clip.name);
        }
        else
        {
            return;
        }
    }

    if (_flightAudio == null) return;

    // Sprawdzamy, czy odpalam ten statek
    bool isLocalDriver = false;
    Player localPlayer = Player.m_localPlayer;
    if (localPlayer != null && _ship != null)
    {
        // Only the player whose controlled ship is this one hears the sound; passengers and other
        // clients do not.
        isLocalDriver = (localPlayer.GetControlledShip() == _ship);
    }

    // Włącz / Wyłącz
    bool shouldPlay = IsFlying && isLocalDriver;
    if (shouldPlay && !_flightAudio.isPlaying)
    {
        _flightAudio.Play();
    }
    else if (!shouldPlay && _flightAudio.isPlaying)
    {
        _flightAudio.Stop();
    }
    }

    private AudioClip GetValheimClip(string prefabName, string clipContains = "ambient")
    {
        if (ZNetScene.instance == null) return null;
        GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
        if (prefab == null) return null;

        AudioSource[] sources = prefab.GetComponentsInChildren<AudioSource>(true);
        foreach (var s in sources)
        {
            if (s.clip != null)
            {
                if (s.clip.name.ToLower().Contains(clipContains.ToLower()))
                    {
                        return s.clip;
                    }
            }
        }

        // If no name matches, the first clip found is returned. A prefab with any clip therefore
        // never yields null, and the later fallbacks in the ?? chain are reached only when the
        // prefab is missing or has no clips.
        foreach (var s in sources)
        {
            if (s.clip != null) return s.clip; 
        }

        return null;
    }

    private void Update()
    {
        UpdateFlightSound();
    }
}
