/*
 * Fuel quality levels, from None (0) through Weak and Normal to Pure (3).
 */
namespace FlyingShips.Flight
{
    public enum FuelTier
    {
        None   = 0,
        Weak   = 1,
        Normal = 2,
        Pure   = 3
    }
}
