/*
 * Contract that reports the device's battery status as a string.
 */
namespace ChatPointX.Services
{
    public interface IBatteryService
    {
        string GetBatteryStatus();
    }
}
