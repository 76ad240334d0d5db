/*
 * Flight core tiers, from None (0) up to TierIII (3).
 */
namespace FlyingShips.Flight
{
    public enum FlightCoreTier
    {
        None   = 0,
        TierI  = 1,
        TierII = 2,
        TierIII = 3,
    }
}
