using UnityEngine;

public class World : MonoBehaviour
{
	public int chunkWidth = 16;
	public int worldSizeInChunks = 4;
	GameObject[,] chunks;

	void Awake()
	{
		chunks = new GameObject[worldSizeInChunks, worldSizeInChunks];
		for (int x = 0; x < worldSizeInChunks; x++)
		{
			for (int z = 0; z < worldSizeInChunks; z++)
			{
				chunks[x, z] = new GameObject("Chunk " + x + ", " + z);
				chunks[x, z].transform.SetParent(transform);
				chunks[x, z].transform.position = new Vector3(x * chunkWidth, 0, z * chunkWidth);
			}
		}
	}

	public ChunkCoord GetChunkCoordFromVector3(Vector3 pos)
	{
		return new ChunkCoord(Mathf.FloorToInt(pos.x / chunkWidth), Mathf.FloorToInt(pos.z / chunkWidth));
	}

	// The chunk's object, or null where no chunk is loaded.
	public GameObject GetChunkFromCoord(ChunkCoord coord)
	{
		bool inWorld = coord.x >= 0 && coord.z >= 0 && coord.x < worldSizeInChunks && coord.z < worldSizeInChunks;
		return inWorld ? chunks[coord.x, coord.z] : null;
	}
}
