/*
 * Fills a dungeon room that hasn't been visited yet with cages and loose items when the scene
 * starts. Start sizes a spawn rectangle from the current room's floor and reserves a spot at the
 * secret rope. It places the cages through Spawn, which keeps trying random corners from
 * RandomArea until the cage's rectangle overlaps none already recorded in spawnedAreas. Items are
 * then placed around randomly chosen cages.
 */
using EvsaLin;
using UnityEngine;
using System.Collections.Generic;

public class AbandonedItemsGenerator : MonoBehaviour
{
    /// <summary>
    /// Occupied rectangles in this object's local space; each accepted cage rectangle is added so
    /// later cages avoid it.
    /// </summary>
    private List<Rect> spawnedAreas = new List<Rect>();
    public GameObject cagePrefab;

    private Rect spawnArea = new Rect(-242f, -134f, 484f, 268f);
    private DungeonRoom room;


    [Header("Configuration")]
    public int minCages = 2;
    /// <summary>
    /// Upper bounds are inclusive because Start passes max + 1 to the integer Random.Range, so 2
    /// and 3 yield two or three cages.
    /// </summary>
    public int maxCages = 3;

    public int minItems = 3;
    public int maxItems = 6;
    

    // Start is called before the first frame update
    void Start()
    {
        if (room == null)
        {
            room = DungeonManager.Instance.currentDungeonRoom;

            if (!room.hasBeenVisited)
            {
                // Keeps 80% of the floor width and 60% of its height, centred on the origin; a
                // 1000 by 500 floor gives x from -400 to 400 and y from -150 to 150.
                spawnArea = new Rect(room.roomFloorWidth * -0.5f, room.roomFloorHeight * -0.5f, room.roomFloorWidth * 0.8f, room.roomFloorHeight * 0.6f);
                spawnArea.center = Vector2.zero;
                Rect cageArea = new Rect(0, 0, 50, 50);
                // Reserves a 50 by 50 rectangle at the secret rope so no cage is placed over it.
                spawnedAreas.Add(new Rect(room.GetComponentInChildren<DungeonRoomSecretRope>().transform.position, Vector2.one * 50));

                int cagesCount = Random.Range(minCages, maxCages + 1);

                List<GameObject> cages = new List<GameObject>();
                for (int i = 0; i < cagesCount; i++)
                {
                    GameObject cage = Instantiate(cagePrefab);
                    Spawn(cage, cageArea);
                    cages.Add(cage);
                    cage.transform.localScale = new Vector3((Random.Range(0f, 1f) > 0.5f) ? 1 : -1, 1, 1);
                }

                // Item names are drawn from this culture row with replacement, so one item can
                // appear several times.
                List<string> possibleItemsToAppear = new List<string>(Constants.GetString2DArray("abandonedItemsRoomItems")[(int)DungeonManager.Instance.culture]);
                int itemsCount = Random.Range(minItems, maxItems + 1);
                int currentPlusLevel = GameManager.Instance.GetCurrentGamePlusLevel();
                for (int i = 0; i < itemsCount; i++)
                {
                    string itemToAppear = possibleItemsToAppear.GetRandom();
                    ItemStack stack = ItemStack.Create(ItemDatabase.GetItemByName(itemToAppear, currentPlusLevel), 1);
                    stack.Show();
                    stack.pickOnWalk.CanPick = true;
                    stack.transform.parent = transform;
                    // Puts each item 50 units below a random cage, moved by up to 16 units in a
                    // random direction.
                    stack.transform.position = cages.GetRandom().transform.position + Vector3.down * 50 + (Vector3)(Random.insideUnitCircle * 16);
                }
            }
        }
    }

    /// <summary>
    /// Tries up to 100 positions; if every one overlaps, the last candidate is used anyway.
    /// </summary>
    private void Spawn(GameObject spawnedObject, Rect spawnedObjectArea)
    {
        spawnedObject.transform.SetParent(transform);

        bool validPos = false;
        int attempts = 0;
        while (!validPos && attempts < 100)
        {
            attempts++;
            spawnedObjectArea.position = RandomArea(spawnedObjectArea);
            validPos = true;
            for (int i = 0; i < spawnedAreas.Count; i++)
            {
                if (spawnedAreas[i].Intersect(spawnedObjectArea))
                {
                    validPos = false;
                    break;
                }
            }
        }

        spawnedAreas.Add(spawnedObjectArea);
        // A Rect's position is its lower-left corner, so adding half its size centres the object
        // in it.
        spawnedObject.transform.localPosition = spawnedObjectArea.position + spawnedObjectArea.size * 0.5f;
    }

    /// <summary>
    /// Keeps the whole rect inside spawnArea: with xMin -400, xMax 400 and width 50, x falls
    /// between -400 and 350.
    /// </summary>
    private Vector2 RandomArea(Rect rect)
    {
        return new Vector2(
            Random.Range(spawnArea.xMin, spawnArea.xMax - rect.width),
            Random.Range(spawnArea.yMin, spawnArea.yMax - rect.height));
    }
}
