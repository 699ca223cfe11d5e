using System;
using System.Linq;
using System.Reflection;
using Mirror;
using UnityEngine;

// The start: does the Unity host's part. It builds the scene, then plays it from typed lines.
public static class Program
{
	public static void Main()
	{
		BuildScene();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			try
			{
				Run(line);
			}
			catch (Exception e) when (e is not TargetInvocationException)
			{
				Console.Error.WriteLine("(Program) Can't run \"" + line + "\": " + e.Message);
			}
			Console.WriteLine(Status());
		}
	}

	public static void BuildScene()
	{
		Engine.Reset();
		NetworkServer.StartHost();
		var game = new GameObject("Game").AddComponent<Game>();
		game.world = new GameObject("World").AddComponent<World>();
		new GameObject("AudioManager").AddComponent<AudioSource>();
		var ground = new GameObject("Ground").AddComponent<BoxCollider>();
		ground.center = new Vector3(32, -0.5f, 32);
		ground.size = new Vector3(64, 1, 64);

		var player = new GameObject("Player") { tag = "Player" };
		player.AddComponent<NetworkIdentity>().AssignClientAuthority(NetworkServer.connections[0]);
		player.AddComponent<Rigidbody>();
		var animator = player.AddComponent<Animator>();
		player.AddComponent<Player>();
		var controller = player.AddComponent<CharacterControllerScript>();
		typeof(CharacterControllerScript).GetField("animator", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, animator);
		var rig = new GameObject("Camera Rig");
		rig.transform.SetParent(player.transform);
		player.AddComponent<AuthorityManager>().enableWithAuthority.Add(rig);
		var camera = new GameObject("Main Camera");
		camera.transform.SetParent(rig.transform);
		camera.transform.localPosition = new Vector3(0, 2, -4);
		game.mainCamera = camera.AddComponent<Camera>();
		player.transform.position = new Vector3(8, 0, 8);

		var crate = new GameObject("Crate");
		crate.AddComponent<NetworkIdentity>();
		crate.AddComponent<Rigidbody>();
		crate.AddComponent<AuthorityManager>();
		crate.transform.position = new Vector3(4, 0, 4);

		var table = new GameObject("Table");
		var tableInteractable = table.AddComponent<Interactable>();
		table.AddComponent<Outline>();
		var leg = new GameObject("Leg");
		leg.transform.SetParent(table.transform);
		leg.AddComponent<ChildInteractable>().parent = tableInteractable;
		leg.AddComponent<Outline>();
	}

	// "N [key+key...]", "hover [NAME]", "move NAME x y z" or "active NAME 0|1".
	public static void Run(string line)
	{
		string[] words = line.Split(' ');
		switch (words[0])
		{
			case "hover":
				Input.mouseOver = Find(string.Join(" ", words[1..]));
				break;
			case "move":
				Find(string.Join(" ", words[1..^3])).transform.position = new Vector3(float.Parse(words[^3]), float.Parse(words[^2]), float.Parse(words[^1]));
				break;
			case "active":
				Find(string.Join(" ", words[1..^1])).SetActive(words[^1] == "1");
				break;
			default:
				Input.keys = new(string.Join(" ", words[1..]).Split('+', StringSplitOptions.RemoveEmptyEntries));
				for (int frames = int.Parse(words[0]); frames > 0; frames--)
					Engine.Step();
				break;
		}
	}

	// Also finds an inactive object, which GameObject.Find does not.
	public static GameObject Find(string name)
	{
		return Engine.objects.FirstOrDefault(o => o.name == name);
	}

	static string Status()
	{
		var player = Find("Player");
		var audio = Find("AudioManager").GetComponent<AudioSource>();
		var crate = Find("Crate");
		var parameters = player.GetComponent<Animator>().parameters.Select(p => p.Key + "=" + (p.Value is float f ? f.ToString("F2") : p.Value));
		return $"t={Time.time:F2} player {player.transform.position} v={player.GetComponent<Rigidbody>().velocity}"
			+ $" facing={player.transform.rotation.eulerAngles.y:F0} {string.Join(" ", parameters)}"
			+ $" | camera {Find("Main Camera").transform.localPosition}"
			+ $" | audio {audio.clip?.name ?? "none"} playing={audio.isPlaying} timeScale={Time.timeScale}"
			+ $" | Crate in {crate.transform.parent?.name ?? "none"} owner={crate.GetComponent<NetworkIdentity>().connectionToClient?.ToString() ?? "none"}"
			+ $" | outline Table={Find("Table").GetComponent<Outline>().enabled} Leg={Find("Leg").GetComponent<Outline>().enabled}";
	}
}
