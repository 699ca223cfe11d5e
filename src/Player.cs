using System.Linq;
using Mirror;
using UnityEngine;

public class Player : NetworkBehaviour
{
	public Game game;
	static readonly string[] konamiCode = { "up", "up", "down", "down", "left", "right", "left", "right", "b", "a" };
	int konamiIndex;

	#region runtime
	void Awake()
	{
		game = GameObject.Find("Game").GetComponent<Game>();
		if (hasAuthority)
			game.player = gameObject;
	}

	// A wrong key starts the code over.
	void Update()
	{
		if (!hasAuthority) return;
		foreach (string key in konamiCode.Distinct())
		{
			if (!Input.GetKeyDown(key)) continue;
			konamiIndex = key == konamiCode[konamiIndex] ? konamiIndex + 1 : key == konamiCode[0] ? 1 : 0;
			if (konamiIndex == konamiCode.Length)
			{
				konamiIndex = 0;
				GetComponent<CharacterControllerScript>().konamiCodeActivated = true;
			}
		}
	}
	#endregion
}
