/*
 * Finds the network adapter that carries the machine's outbound traffic. It asks the operating
 * system which local address it would use to reach a public host. It then scans the adapters for
 * one that is up, is not loopback, tunnel or unknown, and has a gateway, and returns the first
 * such adapter that owns that address.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Sockets;

namespace Galrotro
{
    class LANHelper
    {
        public static System.Net.NetworkInformation.NetworkInterface GetActiveNetworkInterface()
        {
            try
            {
                if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {
                    return null;
                }

                // Connecting a UDP client sends no datagram. It only makes the OS resolve the host
                // and pick the local address its routing table would use, which the next line
                // reads. A failed name lookup throws and ends in the catch, returning null.
                var socket = new UdpClient("google.com", 80);
                var ipClientAdd = ((IPEndPoint)socket.Client.LocalEndPoint).Address;
                socket.Close();

                var NetworkCard = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
                System.Net.NetworkInformation.NetworkInterface NetworkInterface = null;
                for (int i = 0; i < NetworkCard.Length; i++)
                {
                    if (NetworkCard[i].OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up)
                    {
                        continue;
                    }
                    if (NetworkCard[i].NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }
                    if (NetworkCard[i].NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Tunnel)
                    {
                        continue;
                    }
                    if (NetworkCard[i].NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Unknown)
                    {
                        continue;
                    }
                    var CurrentProperties = NetworkCard[i].GetIPProperties();
                    if (CurrentProperties.GatewayAddresses.Count == 0)
                    {
                        continue;
                    }
                    // The last adapter that passed every filter is kept. If none owns the routed
                    // address, the method still returns a gateway-bearing adapter instead of null.
                    NetworkInterface = NetworkCard[i];

                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation address in CurrentProperties.UnicastAddresses)
                    {
                        if (ipClientAdd.Equals(address.Address))
                        {
                            LogHelper.LogMessage("GetActiveNetworkInterface:" + JsonConvert.SerializeObject(NetworkCard[i]));
                            return NetworkInterface;
                        }
                    }
                }
                // Returns null if no adapter passed the filters.
                return NetworkInterface;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
            return null;
        }
    }
}
