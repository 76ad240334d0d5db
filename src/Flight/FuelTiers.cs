/*
 * Item names, prefab names and durations of the three fuel tiers, plus the order in which
 * FlightFuel consumes them.
 */
namespace FlyingShips.Flight;

public static class FuelTiers
{
    public const string WeakPrefab = "FlyingShipFuel_Weak";
    public const string NormalPrefab = "FlyingShipFuel";
    public const string PurePrefab = "FlyingShipFuel_Pure";

    public const string WeakName = "$item_esencja_lotu_weak";
    public const string NormalName = "$item_esencja_lotu";
    public const string PureName = "$item_esencja_lotu_pure";

    public const float WeakDuration = 30f;
    public const float NormalDuration = 60f;
    public const float PureDuration = 180f;

    /// <summary>
    /// Any other tier, including None, falls back to the normal duration of 60.
    /// </summary>
    public static float GetDuration(FuelTier tier) => tier switch
    {
        FuelTier.Weak => WeakDuration,
        FuelTier.Normal => NormalDuration,
        FuelTier.Pure => PureDuration,
        _ => NormalDuration
    };

    /// <summary>
    /// Weakest first: 30, then 60, then 180.
    /// </summary>
    public static readonly FuelTier[] ConsumptionPriority = { FuelTier.Weak, FuelTier.Normal, FuelTier.Pure };
}
