/*
 * Builds a random map at start by repeatedly spawning every prefab in myObjects at spaced random
 * positions with a 0 or 90 degree yaw. It places a collectible above some of them and reports
 * collectibleCount to the player as the total. Both lists track what was spawned so ResetMap can
 * destroy the map, rebuild it and reset the player.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomObjectSpawner : MonoBehaviour
{
    private List<GameObject> blockObjectList;
    private List<GameObject> collectibleObjectList;
    public GameObject[] myObjects;
    public GameObject collectiblePrefab;
    public EnemyBehavior enemyBehavior;
    public float collectibleCount;
    public float gameObjectCount;
    public float maxGameObjectCount;
    public float minSpacing;
    public float collectibleVerticalPlacement;
    public float objectXMinSpace;
    public float objectXMaxSpace;
    public float objectYMinSpace;
    public float objectYMaxSpace;
    public float objectZMinSpace;
    public float objectZMaxSpace;
    private const int maxSpawnAttempts = 100;

    // Start is called before the first frame update
    private void Start()
    {
        blockObjectList = new List<GameObject>();
        collectibleObjectList = new List<GameObject>();
        CreateMap();

        PlayerController.Instance.totalCollectiblesSpawned = collectibleCount;
    }

    public void ResetMap()
    {
        foreach (var objectInList in blockObjectList)
        {
            Destroy(objectInList);
        }

        foreach (var collectibleInList in collectibleObjectList)
        {
            Destroy(collectibleInList);
        }

        // Cleared so the new map's spacing is checked against its own objects only.
        blockObjectList.Clear();
        
        // CreateMap's loop runs only while gameObjectCount is under the maximum, so it is zeroed
        // before rebuilding.
        gameObjectCount = 0;
        CreateMap();
        PlayerController.Instance.ResetPlayer();
    }

    void CreateMap()
    {
        // The count is checked only after a full pass over myObjects, so it can overshoot: maximum
        // 10 with 3 prefabs ends at 12 objects.
        while (gameObjectCount < maxGameObjectCount)
        {
            for (int i = 0; i < myObjects.Length; i++)
            {
                Vector3 randomSpawnPosition = GetRandomSpawnPosition(0);
                Vector3 randomAngles = GetRandomizedAngles();

                gameObjectCount++;

                GameObject spawnedObject = Instantiate(myObjects[i], randomSpawnPosition, Quaternion.Euler(randomAngles));

                blockObjectList.Add(spawnedObject);

                // A collectible goes on each object whose running count is an exact multiple of
                // this ratio: maximum 100 with 10 collectibles gives 10, spawning at 10, 20 … 100;
                // a ratio of 2.5 spawns at 5, 10, 15 and so on.
                float spawnRate = maxGameObjectCount / collectibleCount;

                if (gameObjectCount % spawnRate == 0)
                {
                    CreateCollectibles(randomSpawnPosition);
                }

            }
        }
    }

    void CreateCollectibles(Vector3 randomSpawnPosition)
    {
        // Placed collectibleVerticalPlacement above its block; collectibles are not in
        // blockObjectList, so spacing checks ignore them.
        GameObject spawnedCollectible = Instantiate(collectiblePrefab, randomSpawnPosition + new Vector3(0, collectibleVerticalPlacement, 0), Quaternion.identity);
        // Tracked so ResetMap destroys them with the map.
        collectibleObjectList.Add(spawnedCollectible);
    }

    Vector3 GetRandomSpawnPosition(int attempt)
    {
        // Each axis is drawn between its own min and max bounds.
        Vector3 randomSpawnPosition = new Vector3(Random.Range(objectXMinSpace, objectXMaxSpace), Random.Range(objectYMinSpace, objectYMaxSpace), Random.Range(objectZMinSpace, objectZMaxSpace));

        // Spacing is checked against the objects already spawned.
        for (int i = 0; i < blockObjectList.Count; i++)
        {
            // Only the first too-close neighbour triggers a retry; the retried position gets its
            // own full check in the recursive call.
            if (Vector3.Distance(randomSpawnPosition, blockObjectList[i].transform.position) < minSpacing)
            {
                // Retries by recursion until a spot passes; in a box too full for any spot to pass,
                // the last try is kept.
                if (attempt < maxSpawnAttempts)
                {
                    randomSpawnPosition = GetRandomSpawnPosition(attempt + 1);
                }
                break;
            }
        }

        return randomSpawnPosition;
    }

    Vector3 GetRandomizedAngles()
    {
        // Picks 0 or 90 degrees of yaw with equal odds, so blocks line up with or across the world
        // axes.
        float randomRotationY = Random.Range(0f, 1f) < 0.5f ? 0f : 90f;
        return new Vector3(0f, randomRotationY, 0f);
    }
}
