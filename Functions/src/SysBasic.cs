/*
 * Returns the MAC address of one network adapter as hex digits without separators. Sorting on
 * booleans puts false first, so non-loopback adapters come ahead of loopback ones, and adapters
 * that are up come ahead of those that are not. With no adapters, First throws.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace SysBasic
{
    public class NetworkAdapterDetail
    {
        public string MACAddress;
    }

    public static class SysBasic
    {
        public static NetworkAdapterDetail GetNetworkAdapterDetail()
        {
            NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces()
                .OrderBy(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                .ThenBy(n => n.OperationalStatus != OperationalStatus.Up)
                .First();
            NetworkAdapterDetail detail = new NetworkAdapterDetail();
            detail.MACAddress = adapter.GetPhysicalAddress().ToString();
            return detail;
        }
    }
}
