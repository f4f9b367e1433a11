/*
 * Tracks which kind of network link the device has and answers whether it may be used. Each
 * constructed Network sorts the interfaces that are up into Ethernet, Wi-Fi and cellular, stores
 * the best kind found in Reachability, and sorts them again whenever NetworkChange reports an
 * availability change. The static constructor builds one instance, and the instance constructor
 * also stores itself in the static field, so IsReachable reads the Reachability of the most
 * recently constructed instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace tordaVel
{
    public class Network
    {
        public Network()
        {
            instance = this;
            // Starting at Unknown makes the first classification always count as a change, so it
            // is always logged, because ProcessNetworkChange never assigns Unknown.
            Reachability = ReachabilityMethod.Unknown;
            ProcessNetworkChange();
            // Only availability changes raised after this subscription trigger a re-check; the
            // call above covers the state at construction time.
            NetworkChange.NetworkAvailabilityChanged += (sn, ea) =>
            {
                ProcessNetworkChange();
            };
        }

        static Network()
        {
            instance = new Network();
        }
        #region Singleton.
        static Network instance;
        #endregion

        /// <summary>
        /// Unknown is only the starting value; each classification picks one of the other four
        /// members.
        /// </summary>
        enum ReachabilityMethod
        {
            Unknown = -0x1,
            NotReachable = 0x0,
            ViaCellular = 0x1,
            ViaWiFi = 0x2,
            ViaEthernet = 0x64,
        }

        ReachabilityMethod Reachability { get; set; }

        void ProcessNetworkChange()
        {
            using (new Log.Group("Network.ProcessNetworkChange()", debugTime: 100))
            {
                var previousReachability = Reachability; // ReSharper disable RedundantNameQualifier
                // One bucket per link kind; interfaces of any other type fall to the switch
                // default and are dropped.
                var networkInterfaces = new Dictionary<ReachabilityMethod, List<NetworkInterface>>
                {
                    {ReachabilityMethod.ViaWiFi, new List<NetworkInterface>()},
                    {ReachabilityMethod.ViaCellular, new List<NetworkInterface>()},
                    {ReachabilityMethod.ViaEthernet, new List<NetworkInterface>()}
                };
                // ReSharper restore RedundantNameQualifier

                var activeNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces().Where(iface => iface.OperationalStatus == OperationalStatus.Up);
                // The Where query is lazy, so its filter runs again each time it is enumerated,
                // both here and in the logging loop below.
                foreach (var networkInterface in activeNetworkInterfaces)
                {
                    var networkInterfaceName = networkInterface.Name.ToUpper();
                    // Names are upper-cased first, so the skip ignores case: an interface named
                    // 'rmnet_data0' or 'Dummy0' never counts toward reachability.
                    if (networkInterfaceName.Contains("DUMMY") || networkInterfaceName.Contains("RMNET_"))
                    {
                        continue;
                    }

                    switch (networkInterface.NetworkInterfaceType)
                    {
                        case NetworkInterfaceType.Wireless80211:
                            networkInterfaces[ReachabilityMethod.ViaWiFi].Add(networkInterface);
                            break;
                        case NetworkInterfaceType.Wman:
                        case NetworkInterfaceType.Wwanpp:
                        case NetworkInterfaceType.Wwanpp2:
                            networkInterfaces[ReachabilityMethod.ViaCellular].Add(networkInterface);
                            break;
                        case NetworkInterfaceType.Ethernet:                       // ReSharper disable RedundantCaseLabel
                        case NetworkInterfaceType.Ethernet3Megabit:               // ReSharper restore RedundantCaseLabel
                        case NetworkInterfaceType.FastEthernetT:
                        case NetworkInterfaceType.FastEthernetFx:
                        case NetworkInterfaceType.GigabitEthernet:
                            networkInterfaces[ReachabilityMethod.ViaEthernet].Add(networkInterface);
                            break;
                        default:
                            // Nothing. Ignore everything unexpected. All non-exhaustive cases fall here.
                            break;
                    }
                }
                // Priority is Ethernet, then Wi-Fi, then cellular. For example, with one Ethernet
                // and one Wi-Fi interface up, Reachability becomes ViaEthernet.
                if (networkInterfaces[ReachabilityMethod.ViaEthernet].Count > 0)
                {
                    Reachability = ReachabilityMethod.ViaEthernet;
                }
                else if (networkInterfaces[ReachabilityMethod.ViaWiFi].Count > 0)
                {
                    Reachability = ReachabilityMethod.ViaWiFi;
                }
                else if (networkInterfaces[ReachabilityMethod.ViaCellular].Count > 0)
                {
                    Reachability = ReachabilityMethod.ViaCellular;
                }
                else
                {
                    Reachability = ReachabilityMethod.NotReachable;
                }
                // Logging happens only when the kind of link differs from the value before this
                // call.
                if (Reachability != previousReachability)
                {
                    Log.Info("Received a network change event.");
                    // This enumerates the unfiltered query again, so it lists every interface that
                    // is up, including skipped names and unclassified types.
                    foreach (var iface in activeNetworkInterfaces)
                    {
                        Log.Info($"  Interface '{iface.Name}', type {iface.NetworkInterfaceType}, status = {iface.OperationalStatus}.");
                    }
                    Log.Info($"Reachability is now {Reachability} (was {previousReachability}).");
                }
            }
        }

        /// <summary>
        /// Wi-Fi and Ethernet always count as reachable, and cellular counts only when
        /// allowCellular is true. NotReachable and Unknown never count. For example, ViaCellular
        /// returns false when allowCellular is false and true when it is true.
        /// </summary>
        public static bool IsReachable(bool allowCellular)
        {
            var status = instance.Reachability;
            var reachable = ((status == ReachabilityMethod.ViaWiFi) || (status == ReachabilityMethod.ViaEthernet));
            if (allowCellular && (status == ReachabilityMethod.ViaCellular))
            {
                reachable = true;
            }
            return reachable;
        }
    }
}
