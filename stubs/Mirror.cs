// Stand-in for Mirror networking, not Mirror itself: host mode only. This process is the server and the host's
// client, with no transport; with no code weaver, a [Command], [ClientRpc] or [TargetRpc] call runs here at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
	public class NetworkConnection { }

	public class NetworkConnectionToClient : NetworkConnection
	{
		public readonly int connectionId;
		public NetworkConnectionToClient(int connectionId) => this.connectionId = connectionId;
		public override string ToString() => "connection(" + connectionId + ")";
	}

	public static class NetworkServer
	{
		public static bool active;
		public static Dictionary<int, NetworkConnectionToClient> connections = new();

		// The host: the server, with the host's own client as connection 0.
		public static void StartHost()
		{
			connections = new() { [0] = new NetworkConnectionToClient(0) };
			active = true;
		}
	}

	public class NetworkIdentity : MonoBehaviour
	{
		public NetworkConnectionToClient connectionToClient { get; private set; }
		public void AssignClientAuthority(NetworkConnectionToClient connection) => connectionToClient = connection;
		public void RemoveClientAuthority() => connectionToClient = null;
	}

	public class NetworkBehaviour : MonoBehaviour
	{
		public bool isServer => NetworkServer.active;
		public bool hasAuthority => GetComponent<NetworkIdentity>().connectionToClient == NetworkServer.connections[0];
	}

	public class CommandAttribute : Attribute { public bool ignoreAuthority; }
	public class ClientRpcAttribute : Attribute { }
	public class TargetRpcAttribute : Attribute { }
	public class ServerAttribute : Attribute { }
}
