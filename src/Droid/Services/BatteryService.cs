using ChatPointX.Services;

namespace ChatPointX.Droid.Services
{
    /// <summary>The stand-in phone's battery: full and on its charger.</summary>
    public class BatteryService : IBatteryService
    {
        public string GetBatteryStatus() => "100%, charging (AC)";
    }
}
