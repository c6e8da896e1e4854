// Stand-in for three DeviceId 5 builder members that DeviceId 6.11 lacks: each reads one of this machine's files.
using DeviceId.Components;

namespace DeviceId
{
    static class DeviceIdBuilderStubs
    {
        public static DeviceIdBuilder AddSystemDriveSerialNumber(this DeviceIdBuilder builder)
        {
            // Reads /etc/machine-id, where DeviceId 5 uses the system drive's serial number.
            return builder.AddComponent("SystemDriveSerialNumber", new FileContentsDeviceIdComponent("/etc/machine-id", false));
        }

        public static DeviceIdBuilder AddProcessorId(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("ProcessorId", new FileContentsDeviceIdComponent("/sys/devices/system/cpu/modalias", false));
        }

        public static DeviceIdBuilder AddMotherboardSerialNumber(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("MotherboardSerialNumber", new FileContentsDeviceIdComponent("/sys/class/dmi/id/board_serial", false));
        }
    }
}
