/*
 * Reduces the flight cores found in a ship's inventory to one tier and turns that tier into flight
 * multipliers. For no core, the three getters give neutral values of 1, 0 and 1. ShipFlightPatch
 * recomputes the tier every tick and copies the values onto the ship's FlightController when the
 * tier changes.
 */
using UnityEngine;

namespace FlyingShips.Flight
{
    public static class FlightCore
    {
        public const string CoreNameI = "$item_flight_core_1";
        public const string CoreNameII = "$item_flight_core_2";
        public const string CoreNameIII = "$item_flight_core_3";

        /// <summary>
        /// A TierIII core ends the scan at once. Otherwise the &lt; checks keep the higher tier
        /// seen, so an inventory holding TierI and TierII cores gives TierII in either order. A
        /// null inventory or one without cores gives None.
        /// </summary>
        public static FlightCoreTier GetTier(Inventory shipInv)
        {
            if (shipInv == null) return FlightCoreTier.None;
            FlightCoreTier best = FlightCoreTier.None;
            foreach (ItemDrop.ItemData item in shipInv.GetAllItems())
            {
                if (item?.m_shared == null) continue;
                string name = item.m_shared.m_name;
                if (name == CoreNameIII) return FlightCoreTier.TierIII;
                if (name == CoreNameII && best < FlightCoreTier.TierII) best = FlightCoreTier.TierII;
                if (name == CoreNameI && best < FlightCoreTier.TierI) best = FlightCoreTier.TierI;
            }
            return best;
        }

        public static float GetSpeedMultiplier(FlightCoreTier t) => t switch
        {
            FlightCoreTier.TierI => 1.15f,
            FlightCoreTier.TierII => 1.30f,
            FlightCoreTier.TierIII => 1.50f,
            _ => 1.00f
        };

        public static float GetHeightBonus(FlightCoreTier t) => t switch
        {
            FlightCoreTier.TierI => 25f,
            FlightCoreTier.TierII => 50f,
            FlightCoreTier.TierIII => 100f,
            _ => 0f
        };

        /// <summary>
        /// This divides the burn interval in ShipFlightPatch; 0.65 makes the ship use 65% of the
        /// fuel it would use without a core.
        /// </summary>
        public static float GetFuelMultiplier(FlightCoreTier t) => t switch
        {
            FlightCoreTier.TierI => 0.90f,
            FlightCoreTier.TierII => 0.80f,
            FlightCoreTier.TierIII => 0.65f,
            _ => 1.00f
        };
    }
}
