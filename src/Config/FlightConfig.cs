/*
 * Registers the flight tuning values under the "Flight" config section and exposes them as static
 * entries. FlightPhysics reads them through .Value on every physics step, so config edits apply
 * during flight. Bind must run before any flight code reads an entry, because the fields stay null
 * until then.
 */
using BepInEx.Configuration;

namespace FlyingShips.Config;

public static class FlightConfig
{
    public static ConfigEntry<float> VerticalSpeed;
    public static ConfigEntry<float> ForwardSpeed;
    public static ConfigEntry<float> TurnSpeed;
    public static ConfigEntry<float> LevelStabilization;
    public static ConfigEntry<float> FuelPerMinute;
    public static ConfigEntry<float> AccelForward;
    public static ConfigEntry<float> DecelForward;
    public static ConfigEntry<float> AccelVertical;
    public static ConfigEntry<float> DecelVertical;
    public static ConfigEntry<float> MaxFlightHeight;
    public static ConfigEntry<float> MaxBank;
    public static ConfigEntry<float> PitchFromAccel;
    public static ConfigEntry<float> HoverDamping;
    public static ConfigEntry<float> EmergencyDescentSpeed;

    public static void Bind(ConfigFile config)
    {
        VerticalSpeed = config.Bind("Flight", "VerticalSpeed", 8f, "Vertical flight speed - how fast the ship ascends/descends (m/s).");
        // With the defaults, 12 m/s at AccelForward 8 m/s² is reached in 1.5 s from rest, and
        // DecelForward 6 m/s² stops it in 2 s. Vertical 8 m/s at AccelVertical 6 takes about 1.33
        // s.
        ForwardSpeed = config.Bind("Flight", "ForwardSpeed", 12f, "Forward flight speed - how fast the ship moves forward/backward (m/s).");
        TurnSpeed = config.Bind("Flight", "TurnSpeed", 1.5f, "Turning speed - how fast the ship rotates left/right while flying.");
        LevelStabilization = config.Bind("Flight", "LevelStabilization", 2f, "Auto-leveling strength - how strongly the ship returns to a level position.");
        FuelPerMinute = config.Bind("Flight", "FuelPerMinute", 1f, "How many Flight Essence the ship consumes per minute of flight. Set to 0 to disable fuel consumption.");
        AccelForward = config.Bind("Flight", "AccelForward", 8f, "Forward acceleration - how quickly the ship reaches max speed (m/s^2).");
        DecelForward = config.Bind("Flight", "DecelForward", 6f, "Forward deceleration - how quickly the ship slows down when you release W/S (m/s^2).");
        AccelVertical = config.Bind("Flight", "AccelVertical", 6f, "Vertical acceleration - how quickly the ship reaches max ascend/descend speed (m/s^2).");
        DecelVertical = config.Bind("Flight", "DecelVertical", 5f, "Vertical deceleration - how quickly the ship slows down vertically when you release PageUp/PageDown (m/s^2).");
        // FlightPhysics adds the controller's CoreHeightBonus to this value. Above the total, it
        // caps vertical speed at twice the overshoot, downward.
        MaxFlightHeight = config.Bind("Flight", "MaxFlightHeight", 250f, "Maximum flight altitude above ground (m). The ship will not fly higher than this.");
        MaxBank = config.Bind("Flight", "MaxBank", 12f, "Maximum bank angle when turning (degrees). Higher values make the ship lean more into turns.");
        PitchFromAccel = config.Bind("Flight", "PitchFromAccel", 0.6f, "Pitch angle from acceleration (degrees per m/s^2). The ship tilts up when accelerating, down when decelerating.");
        HoverDamping = config.Bind("Flight", "HoverDamping", 3f, "Hover damping - how strongly the ship stops vertical movement when you don't press PageUp/PageDown.");
        // Used as the vertical target while forced descent is active; AccelVertical sets how fast
        // the ship reaches it.
        EmergencyDescentSpeed = config.Bind("Flight", "EmergencyDescentSpeed", 5f, "Emergency descent speed when fuel runs out (m/s). The ship will descend at this speed until it lands.");
    }
}
