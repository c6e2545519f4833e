/*
 * Checks that NetworkAddressHelper's two lookups return 0 and overwrite a buffer already holding
 * text with what the framework itself reports: the last IPv4 address in the machine's host entry,
 * and the physical address of the first adapter whose status is Up.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Helper;
using Xunit;

public class NetworkAddressHelperTests
{
    [Fact]
    public void GetLocalIpReplacesBufferWithLastIPv4OfHostEntry()
    {
        string expected = Dns.GetHostEntry(Environment.MachineName).AddressList
            .Last(a => a.AddressFamily == AddressFamily.InterNetwork).ToString();
        // Starting with text shows the result replaces the buffer rather than being appended to
        // it.
        StringBuilder buffer = new StringBuilder("old text");

        Assert.Equal(0, NetworkAddressHelper.GetLocalIp(buffer));
        Assert.Equal(expected, buffer.ToString());
    }

    [Fact]
    public void GetMacWritesFirstAdapterThatIsUp()
    {
        string expected = NetworkInterface.GetAllNetworkInterfaces()
            .First(a => a.OperationalStatus == OperationalStatus.Up).GetPhysicalAddress().ToString();
        StringBuilder buffer = new StringBuilder("old text");

        Assert.Equal(0, NetworkAddressHelper.GetMac(buffer));
        Assert.Equal(expected, buffer.ToString());
    }
}
