// Stand-in for Crestron's driver SDK (provided by the Crestron host, not served by any registry):
// what the host hands to a driver's constructor. The project reads nothing from it.

namespace Crestron.DeviceDrivers.SDK
{
    public class DriverControllerCreationArgs
    {
    }

    public class DriverImplementationResources
    {
    }
}
