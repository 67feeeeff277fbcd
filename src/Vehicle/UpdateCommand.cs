/*
 * Nine update command kinds, numbered from Notify at 0 to HeadLightOptim at 8.
 */
namespace JALVIVIK.Vehicle
{
    public enum UpdateCommand
    {
        Notify,
        Damage,
        Set,
        SFXVolume,
        CameraChanged,
        DashboardVisibilityChanged,
        InternalCommand,
        HeadLightShadow,
        HeadLightOptim
    }
}
