/*
 * Two paint modes: Normal is 0 and the default, Paintshop is 1.
 */
namespace JALVIVIK.Vehicle
{
    public enum PaintMode
    {
        Normal,
        Paintshop
    }
}
