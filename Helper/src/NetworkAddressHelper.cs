/*
 * Looks up this machine's IPv4 address and one network adapter's MAC address. GetLocalIp and
 * GetMac write those results as text into a caller-supplied StringBuilder marshaled as an ANSI
 * string buffer, and always return 0. Lookup errors are swallowed, giving an empty address string
 * or a null MAC.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace Helper
{
    public class NetworkAddressHelper
    {
        public static int GetLocalIp([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder str)
        {
            // Clearing first leaves the buffer holding only the new address, which is empty when
            // the lookup fails.
            str.Clear().Append(GetLocalIPAddress());
            return 0;
        }

        public static string GetLocalIPAddress()
        {
            string ipAddress = "";

            try
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(System.Environment.MachineName);

                // No break, so the last IPv4 entry in the list is the one returned.
                foreach (IPAddress ip in hostEntry.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipAddress = Convert.ToString(ip);
                    }
                }
            }
            catch (Exception)
            {
            }

            return ipAddress;
        }

        public static int GetMac([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder str)
        {
            // A null MAC appends nothing, so the buffer ends up empty.
            str.Clear().Append(GetMacAddress()?.ToString());
            return 0;
        }

        public static PhysicalAddress GetMacAddress()
        {
            try
            {
                // Retrieve the network interface card's MAC address.
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    //filter
                    if (adapter.OperationalStatus == OperationalStatus.Up)
                    {
                        // The first adapter in enumeration order whose status is Up is returned.
                        return adapter.GetPhysicalAddress();
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
