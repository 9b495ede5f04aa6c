using TalvoDor.SmartGlyc.Database.SQLiteUtlis;
using TalvoDor.SmartGlyc.Models.Mobile;

namespace TalvoDor.SmartGlyc.Services
{
    /// <summary>
    /// Loads one device; an unknown device is just its id.
    /// </summary>
    public class DeviceHandler
    {
        public Device Device { get; }

        public DeviceHandler(string deviceId)
        {
            Device = ConfigDBConnection.Query<Device>("SELECT * FROM devices WHERE id = ?", deviceId).FirstOrDefault() ?? new Device { Id = deviceId };
        }
    }
}
