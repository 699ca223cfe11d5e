using System;
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

// Each test plays the start's scene as a user does: lines of frames with keys, the mouse, moves and activation.
public class PlayTests
{
	readonly StringWriter log = new();

	public PlayTests()
	{
		Console.SetError(log);
		Program.BuildScene();
		Run("1");
	}

	static void Run(params string[] lines)
	{
		foreach (string line in lines)
			Program.Run(line);
	}

	static void Type(params string[] keys)
	{
		foreach (string key in keys)
			Run("1 " + key, "1");
	}

	static Transform Player => Program.Find("Player").transform;
	static Vector3 Velocity => Program.Find("Player").GetComponent<Rigidbody>().velocity;
	static Animator Animator => Program.Find("Player").GetComponent<Animator>();

	static float WalkForward(string keys)
	{
		Program.BuildScene();
		Run("50 w" + keys);
		Assert.Equal(keys.Contains("shift"), Animator.GetBool("IsSprinting"));
		Assert.Equal(keys.Contains("ctrl"), Animator.GetBool("IsCrouching"));
		return Player.position.z - 8;
	}

	[Fact]
	public void WalkingMovesAndTurnsThePlayerSprintGoesFurtherAndCrouchLess()
	{
		Run("50 d");
		Assert.True(Player.position.x > 10 && Math.Abs(Player.position.z - 8) < 0.01f);
		Assert.InRange(Player.rotation.eulerAngles.y, 85, 95);
		Assert.Equal(0, Animator.GetInteger("MoveDirection"));
		Assert.InRange(Animator.GetFloat("MovementSpeed"), 4, 5);
		Run("100");
		Assert.Equal(-1, Animator.GetInteger("MoveDirection"));
		Assert.Equal(0, Animator.GetFloat("MovementSpeed"));
		float walked = WalkForward("");
		Assert.True(WalkForward("+left shift") > walked && walked > WalkForward("+left ctrl"));
	}

	[Fact]
	public void SpaceJumpsTheNextFrameOnlyOnTheGroundAndThePlayerLands()
	{
		Run("1 space");
		Assert.Equal(0, Velocity.y);
		Run("1");
		Assert.Equal(5, Velocity.y);
		Assert.True(Animator.GetBool("ShouldJump"));
		Run("10", "1 space", "1");
		Assert.True(Player.position.y > 0.5f && Velocity.y < 3);
		Assert.False(Animator.GetBool("IsGrounded"));
		Run("60");
		Assert.Equal(0, Player.position.y);
		Assert.True(Animator.GetBool("IsGrounded") && Animator.GetBool("AboutToTouchGround"));
	}

	[Fact]
	public void TheKonamiCodeRunsTheSpecialJumpToItsEndAndAWrongKeyStartsNothing()
	{
		var camera = Program.Find("Main Camera").transform;
		var audio = Program.Find("AudioManager").GetComponent<AudioSource>();
		string cameraPlace = camera.localPosition.ToString();
		Type("up", "up", "down", "down", "left", "right", "b", "right", "b", "a");
		Run("100");
		Assert.False(Animator.parameters.ContainsKey("SpecialJump"));
		Type("up", "up", "down", "down", "left", "right", "left", "right", "b", "a");
		Assert.True(Animator.GetBool("SpecialJump"));
		bool jumped = false, flared = false, spun = false, slowed = false;
		for (int frame = 0; frame < 3000 && Animator.GetBool("SpecialJump"); frame++)
		{
			Run("1");
			jumped |= Player.position.y > 0.5f;
			flared |= Animator.GetBool("StartFlare");
			spun |= Animator.GetBool("HeadSpin");
			slowed |= Time.timeScale == 0.5f;
		}
		Assert.True(jumped && flared && spun && slowed);
		Assert.True(audio.clip.name == "LostHorizon" && audio.isPlaying);
		Assert.False(Animator.GetBool("SpecialJump"));
		Assert.Equal(1, Time.timeScale);
		Assert.Equal(cameraPlace, camera.localPosition.ToString());
		Assert.Equal("Camera Rig", camera.parent.name);
	}

	[Fact]
	public void TheHostTakesAuthorityOnEnableGivesItUpOnDisableAndThePlayerKeepsItsOwner()
	{
		var host = NetworkServer.connections[0];
		var crate = Program.Find("Crate").GetComponent<AuthorityManager>();
		var identity = crate.GetComponent<NetworkIdentity>();
		var lid = new GameObject("Lid");
		lid.SetActive(false);
		crate.enableWithAuthority.Add(lid);
		Assert.Same(host, identity.connectionToClient);
		Run("active Crate 0");
		Assert.Null(identity.connectionToClient);
		Run("active Crate 1");
		Assert.Same(host, identity.connectionToClient);
		Assert.True(lid.activeInHierarchy);
		crate.hostPriority = false;
		Run("active Crate 0", "active Crate 1");
		Assert.Same(host, identity.connectionToClient);
		Assert.Contains("(AuthorityManager) Requesting auth from: connection(0)", log.ToString());
		Run("active Player 0", "active Player 1");
		Assert.Same(host, Program.Find("Player").GetComponent<NetworkIdentity>().connectionToClient);
		Assert.True(Program.Find("Camera Rig").activeInHierarchy);
	}

	[Fact]
	public void AMovedObjectWithAuthorityGoesUnderItsChunkAndStaysWhereNoChunkIsLoaded()
	{
		var crate = Program.Find("Crate").transform;
		Assert.Equal("Chunk 0, 0", crate.parent.name);
		Run("move Crate 20 0 40", "1");
		Assert.Equal("Chunk 1, 2", crate.parent.name);
		Run("move Crate -0.5 0 40", "1");
		Assert.Equal("Chunk 1, 2", crate.parent.name);
		Assert.Null(Player.parent);
	}

	[Fact]
	public void TheWorldFloorsPositionsToChunksAndHasNoChunkOutsideItself()
	{
		var world = Program.Find("World").GetComponent<World>();
		Assert.Equal(new ChunkCoord(-1, 2), world.GetChunkCoordFromVector3(new Vector3(-0.5f, 0, 47.9f)));
		Assert.Equal("Chunk 3, 0", world.GetChunkFromCoord(new ChunkCoord(3, 0)).name);
		Assert.Null(world.GetChunkFromCoord(new ChunkCoord(4, 0)));
	}

	[Fact]
	public void HoveringAPartOutlinesItsParentAndItsPartsAndItsClicksReachTheParent()
	{
		var table = Program.Find("Table").GetComponent<Outline>();
		var leg = Program.Find("Leg").GetComponent<Outline>();
		Run("hover Leg", "1");
		Assert.True(table.enabled && leg.enabled);
		Run("1 mouse 0", "1", "1 mouse 1");
		Assert.Contains("(Interactable) Left click on Table", log.ToString());
		Assert.Contains("(Interactable) Right click on Table", log.ToString());
		Run("hover", "1");
		Assert.False(table.enabled || leg.enabled);
		leg.GetComponent<ChildInteractable>().parent = null;
		Run("hover Leg", "1");
		Assert.Contains("(ChildInteractable) Error highlighting object. Parent object is null!", log.ToString());
	}
}
