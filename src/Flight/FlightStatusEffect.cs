/*
 * Registers a status effect through Jotunn's ItemManager and rewrites its displayed name to show
 * the current fuel count.
 */
using FlyingShips.Prefabs;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace FlyingShips.Flight;

public static class FlightStatusEffect
{
    public const string EffectName = "FlyingShipEsencja";

    public static CustomStatusEffect Effect { get; private set; }

    public static void Register()
    {
        var se = ScriptableObject.CreateInstance<StatusEffect>();
        se.name = EffectName;
        se.m_ttl = 0f;
        se.m_name = "Esencja Lotu";
        se.m_icon = FuelVisuals.CreateIcon();
        se.m_startMessageType = MessageHud.MessageType.TopLeft;
        se.m_stopMessageType = MessageHud.MessageType.TopLeft;

        Effect = new CustomStatusEffect(se, fixReference: false);
        ItemManager.Instance.AddStatusEffect(Effect);
    }

    static int _lastCount = -1;

    public static void UpdateName(int fuelCount)
    {
        if (Effect == null || Effect.StatusEffect == null) return;
        // _lastCount starts at -1, so the first call always writes the name; later calls skip the
        // write while the count is unchanged.
        if (_lastCount == fuelCount) return;
        _lastCount = fuelCount;
        Effect.StatusEffect.m_name = $"Esencja Lotu: {fuelCount}";
    }
}
