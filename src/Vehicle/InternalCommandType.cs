/*
 * Fourteen internal command kinds numbered by declaration order from None at 0, so inserting an
 * entry renumbers all that follow.
 */
namespace JALVIVIK.Vehicle
{
    public enum InternalCommandType
    {
        None,
        Custom,
        MotorStop,
        MotorStarted,
        IgnitionBackfire,
        StartIgnition,
        StopIgnition,
        Clean,
        Paint,
        MotorNotStart,
        AiModeChanged,
        RepositionCar,
        UpdateMaterials,
        MechanicModeChanged
    }
}
