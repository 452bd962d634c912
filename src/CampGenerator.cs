/*
 * Fills the current dungeon room with randomly placed camp props when it starts. Start takes the
 * room's culture and floor size, sets spawnArea to a floor-sized rectangle centered on the local
 * origin, runs Generate, and hooks the room's enter and exit events so music fades out inside and
 * the dungeon playlist restarts on leaving. Generate reserves four fixed rectangles, places the
 * tent, book, chair, an optional hologram and a random culture-dependent selection of props
 * without overlap through Spawn, then scatters paper and decoration sprites that may overlap.
 * Everything created goes under one "Props" child object.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DarkTonic.MasterAudio;

public class CampGenerator : MonoBehaviour
{
    [Header("Spawned")]
    public GameObject tend;

    [Header("Spawn always")]
    public GameObject book;
    public GameObject chair;
    public GameObject hologram;

    [System.Serializable]
    public class ListGameObjects
    {
        public List<GameObject> gameObjectsLists;
    }
    /// <summary>
    /// Indexed by the culture enum's integer value, so it needs an entry for every culture a room
    /// can have.
    /// </summary>
    [Header("Spawn sometimes")]
    public List<ListGameObjects> phyisicalObjects;

    [Header("Papers")]
    public int numberOfPapers = 20;
    public float papersProbability = 0.50f;
    public float papersArea = 50.0f;
    public List<Sprite> papers;

    [Header("Sprites")]
    public int numberOfSprites = 20;
    public float spritesProbability = 0.50f;
    [System.Serializable]
	public class ListSprites
    {
        public List<Sprite> spriteLists;
    }
    /// <summary>
    /// Indexed by culture value like phyisicalObjects.
    /// </summary>
    public List<ListSprites> sprites;

    /// <summary>
    /// Rectangles already occupied in parent-local space; Spawn rejects candidate positions that
    /// overlap any of them.
    /// </summary>
    [HideInInspector]
    List<Rect> spawnedAreas;

    List<Rect> initialSpawnedAreas = new List<Rect>
    {
        new Rect(-48, -132, 96, 48),
        new Rect(-48, 84, 96, 48),
        new Rect(-240, -48, 48, 96),
        new Rect(192, -48, 48, 96)
    };

    GameObject parent;
    DungeonRoom myRoom;
    /// <summary>
    /// Allowed placement region in parent-local space; Start replaces the default with the room
    /// floor size.
    /// </summary>
    Rect spawnArea = new Rect(-242, -134, 484, 268);

    ItemMaster.Culture culture;

    public void Start()
    {
        myRoom = DungeonManager.Instance.currentDungeonRoom;
        culture = myRoom.roomInfo.culture;
        spawnArea = new Rect(myRoom.roomFloorWidth * -0.5f, myRoom.roomFloorHeight * -0.5f, myRoom.roomFloorWidth, myRoom.roomFloorHeight);
        Generate();

        MasterAudio.PlaySound("crazy_pete_room_stinger");

        DungeonManager.Instance.currentDungeonRoom.OnRoomEnter += OnRoomEnter;
        DungeonManager.Instance.currentDungeonRoom.OnRoomExit += OnRoomExit;

        // Replaces the room's music hook so it fades music out.
        myRoom.OnMustPlayMusic = () =>
        {
            PlaylistManager.Instance.FadeOutAllMusic(0.5f);
        };

        // Called once directly so music also fades when the room is generated, not only on later
        // entries.
        OnRoomEnter();
    }

    private void OnRoomEnter()
    {
        PlaylistManager.Instance.FadeOutAllMusic(0.5f);
    }

    private void OnRoomExit()
    {
        PlaylistManager.Instance.StartDungeonPlaylist(DungeonManager.Instance.level, DungeonManager.Instance.culture);
    }

    [ContextMenu("Generate")]
    public void Generate()
    {
        // Reset on each Generate so reruns from the context menu start from the four reserved
        // rectangles again; each run adds another Props parent without removing earlier ones.
        spawnedAreas = new List<Rect>
        {
            new Rect(-48, -132, 96, 48),
            new Rect(-48, 84, 96, 48),
            new Rect(-240, -48, 48, 96),
            new Rect(192, -48, 48, 96)
        };

        parent = new GameObject();
        parent.name = "Props";
        parent.transform.SetParent(transform);
        parent.transform.localPosition = Vector2.zero;

        GameObject sprite = tend;

        Spawn(sprite, GetArea(sprite));

        GameObject go;
        if(book != null)
        {
            go = Instantiate(book);
            Spawn(go, GetArea(go));
        }

        if (chair != null)
        {
            sprite = Instantiate(chair);
            Spawn(sprite, GetArea(sprite));
        }

        // The hologram depends on DungeonManager's culture, whereas the prop and sprite lists use
        // the room's culture read in Start.
        if (hologram != null && DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer)
        {
            sprite = Instantiate(hologram);
            Spawn(sprite, GetArea(sprite));
        }

        // Each prop of the culture has an independent 50% chance, so anywhere from none to all of
        // them appear.
        List<GameObject> objectPropLists = phyisicalObjects[(int)culture].gameObjectsLists;
        foreach (GameObject objectProp in objectPropLists)
        {
            if (UnityEngine.Random.Range(0.0f, 1.0f) < 0.5f)
            {
                sprite = Instantiate(objectProp);
                Spawn(sprite, GetArea(sprite));
            }
        }

        for (int index = 0; index < numberOfPapers; index++)
        {
            if (UnityEngine.Random.Range(0.0f, 1.0f) < papersProbability)
            {
                Sprite paperSprite = papers.GetRandom();
                sprite = new GameObject();
                sprite.transform.SetParent(parent.transform);
                SpriteRenderer renderer = sprite.AddComponent<SpriteRenderer>();
                renderer.sprite = paperSprite;
                renderer.sortingLayerName = "Background";
                renderer.sortingOrder = 20;

                // Papers start from the new object's local position, move by a random point within
                // a papersArea radius and are clamped to spawnArea; they are not checked against
                // spawnedAreas.
                Vector2 position = (Vector2)sprite.transform.localPosition + UnityEngine.Random.insideUnitCircle * papersArea;
                position.x = Mathf.Clamp(position.x, spawnArea.xMin, spawnArea.xMax);
                position.y = Mathf.Clamp(position.y, spawnArea.yMin, spawnArea.yMax);
                sprite.transform.localPosition = position;
            }
        }

        List<Sprite> spriteList = sprites[(int)culture].spriteLists;
        for (int index = 0; index < numberOfSprites; index++)
        {
            if (UnityEngine.Random.Range(0.0f, 1.0f) < spritesProbability)
            {
                Sprite spriteSprite = spriteList.GetRandom();
                sprite = new GameObject();
                sprite.transform.SetParent(parent.transform);
                SpriteRenderer renderer = sprite.AddComponent<SpriteRenderer>();
                renderer.sprite = spriteSprite;
                renderer.sortingLayerName = "Background";
                renderer.sortingOrder = 20;
                // A random x scale of 1 or -1 mirrors about half of the decorations.
                renderer.transform.localScale = new Vector3(UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f ? 1 : -1, 1f, 1f);

                // A zero-size Rect lets RandomArea pick any point in spawnArea.
                sprite.transform.localPosition = RandomArea(new Rect());
            }
        }
    }

    /// <summary>
    /// Rejection sampling: up to 100 random positions are tried until the rectangle overlaps no
    /// reserved one. If all fail, the last try is still reserved and used, so overlaps are possible
    /// in crowded rooms. The object is placed at the rectangle's center, so only the size from
    /// GetArea matters.
    /// </summary>
    void Spawn(GameObject spawnedObject, Rect spawnedObjectArea)
    {
        spawnedObject.transform.SetParent(parent.transform);

        bool spawned = false;
        int times = 0;
        while (!spawned && times < 100)
        {
            times++;
            spawnedObjectArea.position = RandomArea(spawnedObjectArea);
            spawned = true;
            for (int index = 0; index < spawnedAreas.Count; index++)
            {
                if (spawnedAreas[index].Intersect(spawnedObjectArea))
                {
                    spawned = false;
                    break;
                }
            }
        }
        spawnedAreas.Add(spawnedObjectArea);

        spawnedObject.transform.localPosition = spawnedObjectArea.position + spawnedObjectArea.size * 0.5f;
    }

    /// <summary>
    /// Footprint in local units: the BoxCollider2D box if present, else the first child
    /// SpriteRenderer's full texture size divided by pixels per unit (a 64x32 texture at 16 PPU
    /// gives a 4x2 rect from (-2,-1)), else Rect.zero, which Spawn treats as a point.
    /// </summary>
    Rect GetArea(GameObject spawnedObject)
    {
        BoxCollider2D box = spawnedObject.GetComponent<BoxCollider2D>();
        if (box != null)
        {
            return new Rect(box.offset - box.size * 0.5f, box.size);
        }
        SpriteRenderer sprite = spawnedObject.GetComponentInChildren<SpriteRenderer>();
        if(sprite != null)
        {
            Sprite sprite2D = sprite.sprite;
            Texture2D texture = sprite2D.texture;
            float pixels = 1 / sprite2D.pixelsPerUnit;
            return new Rect(texture.width * pixels * -0.5f, texture.height * pixels * -0.5f, texture.width * pixels, texture.height * pixels);
        }
        return Rect.zero;
    }

    /// <summary>
    /// Returns a lower-left corner chosen so the rectangle fits inside spawnArea: the upper limits
    /// are reduced by the rect's width and height.
    /// </summary>
    Vector2 RandomArea(Rect rect)
    {
        return new Vector2(Random.Range(spawnArea.xMin, spawnArea.xMax - rect.width),
            Random.Range(spawnArea.yMin, spawnArea.yMax - rect.height));
    }

    public void OnDrawGizmos()
    {
    }

    /// <summary>
    /// Draws a rect's outline offset by this object's world position.
    /// </summary>
    void PrintRect(Rect rect)
    {
        //A---B
        Gizmos.DrawLine(new Vector3(rect.x + transform.position.x, rect.y + transform.position.y), new Vector3(rect.x + transform.position.x, rect.y + rect.height + transform.position.y));
        //B---C
        Gizmos.DrawLine(new Vector3(rect.x + transform.position.x, rect.y + rect.height + transform.position.y), new Vector3(rect.x + rect.width + transform.position.x, rect.y + rect.height + transform.position.y));
        //C---D
        Gizmos.DrawLine(new Vector3(rect.x + rect.width + transform.position.x, rect.y + rect.height + transform.position.y), new Vector3(rect.x + rect.width + transform.position.x, rect.y + transform.position.y));
        //D---A
        Gizmos.DrawLine(new Vector3(rect.x + transform.position.x, rect.y + transform.position.y), new Vector3(rect.x + rect.width + transform.position.x, rect.y + transform.position.y));
    }
}
