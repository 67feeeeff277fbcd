/*
 * Six update values: None, Custom, then four motor values numbered 2 to 5.
 */
namespace JALVIVIK.Vehicle
{
    public enum UpdateValue
    {
        None,
        Custom,
        MotorStart,
        MotorStarted,
        MotorNotStart,
        MotorStop
    }
}
