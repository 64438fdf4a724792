// Stand-in for the phone SDK's device information (Microsoft.Phone.Info.DeviceStatus): the values
// come from settings (environment variables) with a second-generation phone as the default:
// VNES_DEVICE_MANUFACTURER ("NOKIA"), VNES_DEVICE_NAME ("Lumia 800"), VNES_KEYBOARD ("false").
using System;

namespace Microsoft.Phone.Info
{
    public static partial class DeviceStatus
    {
        public static string DeviceManufacturer
        {
            get { return Setting("VNES_DEVICE_MANUFACTURER", "NOKIA"); }
        }

        public static string DeviceName
        {
            get { return Setting("VNES_DEVICE_NAME", "Lumia 800"); }
        }

        public static bool IsKeyboardPresent
        {
            get
            {
                string value = Setting("VNES_KEYBOARD", "false").Trim();
                return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("yes", StringComparison.OrdinalIgnoreCase);
            }
        }

        private static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
