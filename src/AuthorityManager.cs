using Mirror;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves network authority over this object between clients and keeps it parented to the chunk that
/// contains it. Objects listed in enableWithAuthority are active only on the client that holds
/// authority.
/// </summary>
public class AuthorityManager : NetworkBehaviour
{
	bool canChangeAuth = true;
	public bool hostPriority = true;
	public bool canBeAssignedToChunk = true;
	public List<GameObject> enableWithAuthority = new List<GameObject>();

	bool positionIsStatic = true;
	Game game;
	NetworkIdentity networkId;
	ChunkCoord coord;

    // //##########################################// REGION: RUNTIME // ################################################ //
	#region runtime
	
	void Awake()
	{
		game = GameObject.Find("Game").GetComponent<Game>();
		networkId = GetComponent<NetworkIdentity>();
		// Objects without a Rigidbody count as static and are never re-parented to chunks in
		// Update.
		positionIsStatic = GetComponent<Rigidbody>() == null;
	}

    private void Start()
    {
        // Player-tagged objects never hand over or request authority; Update, OnEnable and
        // OnDisable all check this flag.
        canChangeAuth = gameObject.tag != "Player";

        EnableDisableObject();
    }

    private void Update()
    {
        if (!positionIsStatic && hasAuthority && canChangeAuth && canBeAssignedToChunk)
        {
            ChunkCoord newCoord = game.world.GetChunkCoordFromVector3(transform.position);
			// A null parent also triggers the command, so it is re-sent every frame until
			// RpcMoveChunks has parented the object.
			if (!newCoord.Equals(coord) || transform.parent == null) {
				CmdMoveChunks(newCoord);
			}
		}
    }
    
    void OnEnable()
	{
		EnableDisableObject();

		// On the first enable this runs before Start, so canChangeAuth still holds its initial
		// true here.
		if (game == null || !canChangeAuth) return;
		if (isServer && hostPriority)
			CmdSetAuth(NetworkServer.connections[0]);
		else
			CmdRequestAuth(game.player.GetComponent<NetworkIdentity>().connectionToClient);
	}

	void OnDisable()
	{
		if (!canChangeAuth) return;
		if (hasAuthority)
		{
			CmdAssignNewAuthority();
		}
	}
	#endregion
    // //##########################################\\ END REGION: RUNTIME \\############################################ //

	
    // //##########################################// REGION: COMMANDS // ################################################ //
	#region commands
	// client calls this and tells the server to set authority
	[Command(ignoreAuthority = true)]
	void CmdRequestAuth(NetworkConnectionToClient connection)
	{
		Debug.Log("(AuthorityManager) Requesting auth from: " + connection);
		// && binds tighter than ||. The request passes if it comes from connection 0 while the
		// server copy is active, or if the server copy is inactive and nobody owns the object.
		if (connection == NetworkServer.connections[0] && isActiveAndEnabled || 
			(!isActiveAndEnabled && networkId.connectionToClient == null))
		{
			Debug.Log("(AuthorityManager) Pre-setting auth to: " + connection);
			SetAuth(connection);
		}
	}

	// When the host is the one setting authority, the request auth function can't be used
	// because the host AuthorityManager is always active and enabled, using this as a simple way around it.
	[Command(ignoreAuthority = true)]
	void CmdSetAuth(NetworkConnectionToClient connection)
	{
		SetAuth(connection);
	}

	// Server calls this to remove other targets authority, and add authority to the target who requested it.
	[Server]
	void SetAuth(NetworkConnectionToClient connection)
	{
		// Read before RemoveClientAuthority clears it, so the previous owner can still be told to
		// disable its objects.
		var prev = networkId.connectionToClient;
		networkId.RemoveClientAuthority();
		networkId.AssignClientAuthority(connection);
		TargetOnChangeAuthority(connection, true);
		if (prev != null)
		{
			TargetOnChangeAuthority(prev, false);
		}
	}

	// Enable and disable the object based on if we have authority.
	[TargetRpc]
	void TargetOnChangeAuthority(NetworkConnection connection, bool hasAuth)
	{
		// Runs only on the client behind the connection argument.
		foreach (var item in enableWithAuthority)
			item.SetActive(hasAuth);
	}

	// this enables and disables the object
	void EnableDisableObject()
	{
		foreach (var item in enableWithAuthority)
			item.SetActive(hasAuthority);
	}

	// Called by the object with authority when it is disabled, so that the authority is handed to another client.
	[Command]
	void CmdAssignNewAuthority()
	{
		// Clearing the owner first lets a request pass the connectionToClient == null branch of
		// CmdRequestAuth.
		networkId.RemoveClientAuthority();
		RpcForceRequestAuth();
	}
	
	// Sent to all clients; every client with an active and enabled copy of this object calls CmdRequestAuth.
	[ClientRpc]
	void RpcForceRequestAuth()
	{
		if (isActiveAndEnabled)
			CmdRequestAuth(game.player.GetComponent<NetworkIdentity>().connectionToClient);
	}

	// Serverside function. This is called with a new coordinate to move the object into regardless if the object is on the server or not.
	// Implying that if the function is called by a client, the server also runs the method.
	[Command]
	void CmdMoveChunks(ChunkCoord newCoord)
	{
		GameObject obj = game.world.GetChunkFromCoord (newCoord);
		// If the server has no chunk object for the coordinate, nothing is re-parented and Update
		// keeps re-sending.
		if (obj != null)
		{
			RpcMoveChunks(newCoord, obj);
		}
	}

	// Executes on all clients and parents the object to the chunk object of the new coordinate.
	[ClientRpc]
	void RpcMoveChunks(ChunkCoord coord, GameObject chunkObject)
	{
		transform.SetParent(chunkObject.transform);
		// Stored on every client, including the owner, whose Update compares against it.
		this.coord = coord;
	}
	#endregion
    // //##########################################\\ END REGION: COMMANDS \\############################################ //
}
