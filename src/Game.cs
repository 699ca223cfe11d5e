using UnityEngine;

public class Game : MonoBehaviour
{
	public World world;
	public GameObject player;
	public Camera mainCamera;
}
