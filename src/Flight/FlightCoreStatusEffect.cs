/*
 * Registers one status effect that is shown while a cored ship flies, and renames and recolors it
 * for the active core tier. Register must run first, because UpdateForTier does nothing while
 * Effect is unset. Both methods build the icon through CoreVisuals.CreateCoreIcon, and Register
 * starts with the TierI green.
 */
using FlyingShips.Prefabs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace FlyingShips.Flight
{
    public static class FlightCoreStatusEffect
    {
        public const string EffectName = "FlyingShipCore";
        public static CustomStatusEffect Effect { get; private set; }

        /// <summary>
        /// Holds the tier last applied so the icon is rebuilt only when the tier changes. It starts
        /// at the enum's default value, so a first call with that value changes nothing.
        /// </summary>
        private static FlightCoreTier _lastTier;

        public static void Register()
        {
            StatusEffect se = ScriptableObject.CreateInstance<StatusEffect>();
            se.name = EffectName;
            se.m_ttl = 0;
            se.m_name = "Rdzeń Lotu";
            se.m_icon = CoreVisuals.CreateCoreIcon(new Color(0.3f, 0.9f, 0.4f));
            se.m_startMessageType = MessageHud.MessageType.TopLeft;
            se.m_stopMessageType = MessageHud.MessageType.TopLeft;

            Effect = new CustomStatusEffect(se, fixReference: false);
            ItemManager.Instance.AddStatusEffect(Effect);
        }

        public static void UpdateForTier(FlightCoreTier tier)
        {
            if (Effect?.StatusEffect == null) return;
            // The caller runs this every physics tick while a core is active. Returning on an
            // unchanged tier stops a new icon from being built on each tick.
            if (_lastTier == tier) return;
            _lastTier = tier;

            Color c = tier switch
            {
                FlightCoreTier.TierI => new Color(0.3f, 0.9f, 0.4f),
                FlightCoreTier.TierII => new Color(0.3f, 0.6f, 1.0f),
                FlightCoreTier.TierIII => new Color(1.0f, 0.8f, 0.2f),
                _ => Color.white
            };
            string name = tier switch
            {
                FlightCoreTier.TierI => "Rdzeń Lotu I",
                FlightCoreTier.TierII => "Rdzeń Lotu II",
                FlightCoreTier.TierIII => "Rdzeń Lotu III",
                _ => "Rdzeń Lotu"
            };
            Effect.StatusEffect.m_name = name;
            Effect.StatusEffect.m_icon = CoreVisuals.CreateCoreIcon(c);
        }
    }
}
