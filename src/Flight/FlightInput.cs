/*
 * Value struct grouping control axes with ground height readings.
 */
namespace FlyingShips.Flight
{
    public struct FlightInput
    {
        public float Vertical;
        public float Move;
        public float Turn;
        public float GroundHeight;
        public float HeightAboveGround;
    }
}
