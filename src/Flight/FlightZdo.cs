/*
 * Keeps FlightController state and the ship's ZDO in step under four keys. Setters update the
 * local controller first, then write the ZDO if the view has one. SyncFlightFromZdo goes the other
 * way: it reads the fuel timer, engine flag and forced-descent flag, and leaves IsFlying as it is.
 */
using FlyingShips.Components;
using UnityEngine;

namespace FlyingShips.Flight;

public static class FlightZdo
{
    public const string ZdoFlyingKey = "fs_flying";
    public const string ZdoEngineOnKey = "fs_engineOn";
    public const string ZdoFuelTimerKey = "fs_fuel";
    public const string ZdoForcedDescentKey = "fs_forcedDescent";

    public static void SyncFlightFromZdo(ZNetView znv, FlightController flight)
    {
        if (flight == null) return;

        var zdo = znv != null ? znv.GetZDO() : null;
        // Without a ZDO, only the glow is refreshed, from the local IsFlying flag.
        if (zdo == null)
        {
            flight.SetGlow(flight.IsFlying);
            return;
        }

        var timer = zdo.GetFloat(ZdoFuelTimerKey, 0f);
        // Falls back to the local IsFlying when the engine key has never been written.
        var engine = zdo.GetBool(ZdoEngineOnKey, flight.IsFlying);
        var forcedDesc = zdo.GetBool(ZdoForcedDescentKey, false);

        flight.FuelTimer = timer;
        flight.ForcedDescent = forcedDesc;
        flight.SetGlow(engine);
    }

    public static void SetFlightState(ZNetView znv, FlightController flight, bool isFlying, float fuelTimer, bool engineOn)
    {
        if (flight != null)
        {
            flight.IsFlying = isFlying;
            flight.FuelTimer = fuelTimer;
            flight.SetGlow(engineOn);
        }

        var zdo = znv != null ? znv.GetZDO() : null;
        if (zdo == null) return;

        zdo.Set(ZdoFlyingKey, isFlying);
        zdo.Set(ZdoFuelTimerKey, fuelTimer);
        zdo.Set(ZdoEngineOnKey, engineOn);
        // ForcedDescent is taken from the controller, so callers must set it before this call;
        // with a null controller, false is written.
        zdo.Set(ZdoForcedDescentKey, flight != null && flight.ForcedDescent);
    }

    public static void SetFuelTimer(ZNetView znv, FlightController flight, float fuelTimer)
    {
        if (flight != null)
        {
            flight.FuelTimer = fuelTimer;
        }

        var zdo = znv != null ? znv.GetZDO() : null;
        if (zdo != null)
        {
            zdo.Set(ZdoFuelTimerKey, fuelTimer);
        }
    }

    public static void SetEngineOn(ZNetView znv, FlightController flight, bool engineOn)
    {
        if (flight != null)
        {
            flight.SetGlow(engineOn);
        }

        var zdo = znv != null ? znv.GetZDO() : null;
        if (zdo != null)
        {
            zdo.Set(ZdoEngineOnKey, engineOn);
        }
    }
}
