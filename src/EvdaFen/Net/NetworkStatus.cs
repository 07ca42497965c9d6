/*
 * Holds a process-wide reachability value that other code sets. HaveNetwork is true for either
 * reachable state, and the default, NotReachable, reports no network until a value is set.
 */
using UnityEngine;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace EvdaFen.Net
{
	public class NetworkStatus
	{
		public enum AdapterConnectivity {
			NotReachable,
			ReachableViaCarrierDataNetwork,
			ReachableViaLocalAreaNetwork
		}
		
		static AdapterConnectivity _NetworkReachability;
		
		public static AdapterConnectivity NetworkReachability {
			get { return _NetworkReachability; }
			set { _NetworkReachability = value; }
		}

		public static bool HaveNetwork {
			get { return NetworkReachability != AdapterConnectivity.NotReachable; }
		}
	}
}
