// Stand-in for the Plugin.DeviceInfo package, which no registry here serves: the device's id,
// here a stable id of this machine.
using System;
using System.IO;

namespace Plugin.DeviceInfo
{
    public class CrossDeviceInfo
    {
        public static CrossDeviceInfo Current { get; } = new CrossDeviceInfo();

        public string Id => File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
    }
}
