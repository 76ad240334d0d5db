/*
 * Cancels structure damage to a ship with a FlightController while it is in forced descent. It
 * also cancels damage while the ship is flying, sinking and less than 5 units above the terrain.
 * Returning false skips WearNTear.Damage, and true lets it run.
 */
using FlyingShips.Components;
using HarmonyLib;
using UnityEngine;

namespace FlyingShips.Patches;

/// <summary>
/// Prefix na WearNTear.Damage() — blokuje uszkodzenia statku podczas wymuszonego opadania
/// oraz tuż nad ziemią, gdy latający statek opada przy lądowaniu.
/// </summary>
[HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Damage))]
public static class LandingDamagePatch
{
    private static bool Prefix(WearNTear __instance)
    {
        Ship ship = __instance.GetComponent<Ship>();
        if (ship == null) return true;

        FlightController fc = ship.GetComponent<FlightController>();
        if (fc == null) return true;

        if (fc.ForcedDescent) return false;

        if (!fc.IsFlying) return true;

        // Without a ZoneSystem the ground is placed 1000 below the ship, so heightAboveGround
        // becomes 1000 and only the forced-descent guard applies.
        float groundHeight = ship.transform.position.y - 1000f;
        if (ZoneSystem.instance != null)
        {
            groundHeight = ZoneSystem.instance.GetGroundHeight(ship.transform.position);
        }

        float heightAboveGround = ship.transform.position.y - groundHeight;

        if (heightAboveGround < 5f && fc.CurrentVerticalSpeed < 0)
        {
            return false;
        }

        return true;
    }
}
