/*
 * While the ship's FlightController reports flight, sets the ship's private m_sailPosition to 0
 * after every UpdateSail call, so sail input has no lasting effect in the air.
 */
using HarmonyLib;
using FlyingShips.Components;

namespace FlyingShips.Patches
{
    [HarmonyPatch(typeof(Ship), "UpdateSail")]
    public static class SailBlockPatch
    {
        private static readonly AccessTools.FieldRef<Ship, float> SailPositionRef =
            AccessTools.FieldRefAccess<Ship, float>("m_sailPosition");

        private static void Postfix(Ship __instance, float dt)
        {
            FlightController flight = __instance.GetComponent<FlightController>();
            if (flight == null || !flight.IsFlying) return;
            SailPositionRef.Invoke(__instance) = 0f;
        }
    }
}
