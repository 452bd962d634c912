/*
 * Scene-view editing aid for a DungeonRoom's obstacle grid. Clicks are given in coordinates
 * centred on the grid's middle; each is mapped to a cell, and that cell is stamped with the
 * current edit mode. Gizmos draw the grid and the stamped cells. OnClick and OnDrawGizmos each
 * create a zeroed grid of gridSlicesX × gridSlicesY cells when the room's grid is empty, and both
 * address it row by row as x + gridSlicesX * y. ChangeMode cycles the mode that later clicks
 * write, and GetMiddleDetailFromGrid just hands off to the room.
 */
using UnityEngine;

public class DungeonRoomEditor : MonoBehaviour {
    /// <summary>
    /// OnClick writes this mode's integer value into cells. Its range is the enum's member count,
    /// and ChangeMode wraps around that count.
    /// </summary>
    [SerializeField]
    public DungeonRoomGenerator.EditionMode mode;

    public DungeonRoom room;

    public void GetMiddleDetailFromGrid()
    {
        room.GetMiddleDetailFromGrid();
    }
    public void OnClick(float currentX, float currentY, bool value)
    {
        if (room.obstaclesGrid.Length == 0) { room.obstaclesGrid = new int[room.gridSlicesX * room.gridSlicesY]; };
        float tileWidth = Constants.GetFloat("tileSize");
        float tileHeight = Constants.GetFloat("tileSize");
        Vector3 cell = Vector3.one;
        // Shifts the origin from the grid's centre to its left edge, then divides by tile size.
        // For example, with 10 slices of 16 the half width is 80, so x = -75 gives floor(5/16) = 0
        // and x = 0 gives cell 5.
        cell.x = Mathf.Floor((currentX + ((float)room.gridSlicesX *tileWidth / 2.0f)) / tileWidth);
        cell.y = Mathf.Floor((currentY + ((float)room.gridSlicesY *tileHeight / 2.0f)) / tileHeight);

        // Row-major index. A click with value false writes NONE's value instead of the mode.
        room.obstaclesGrid[(int)cell.x + room.gridSlicesX * (int)cell.y] = (int)(value?mode:DungeonRoomGenerator.EditionMode.NONE);
    }

    public void ChangeMode(float incremment)
    {
        // The float step is truncated toward zero, so 0.9 moves nothing and -1.5 moves back one.
        int modeValue = (int)mode + (int)incremment;
        if (modeValue < 0)
        {
            // Negative results are wrapped once: with N modes, mode 0 and step -1 give -1 + N = N
            // - 1.
            modeValue += System.Enum.GetNames(typeof(DungeonRoomGenerator.EditionMode)).Length;
        }
        // The modulo wraps forward steps, so N - 1 plus 1 becomes 0.
        mode = (DungeonRoomGenerator.EditionMode)(modeValue % System.Enum.GetNames(typeof(DungeonRoomGenerator.EditionMode)).Length);
    }

    void OnDrawGizmos()
    {
        if (room != null)
        {
            if (room.obstaclesGrid.Length == 0) { room.obstaclesGrid = new int[room.gridSlicesX * room.gridSlicesY]; };
            float tileSize = Constants.GetFloat("tileSize");
            // The drawn area is the floor size cut down to whole tiles; for example, width 170
            // with tile 16 gives 160.
            float shownWidth = room.roomFloorWidth - (room.roomFloorWidth % tileSize);
            float shownHeight = room.roomFloorHeight - (room.roomFloorHeight % tileSize);
            

            Gizmos.color = new Color(1, 1, 1, 0.5f);
            DrawGizmoGrid(new Rect(-shownWidth * 0.5f, -shownHeight * 0.5f, shownWidth, shownHeight), room.gridSlicesX, room.gridSlicesY);
            Gizmos.color = new Color(1, 0, 0, 0.5f);
            for (int x = 0; x < room.gridSlicesX; x++)
            {
                for (int y = 0; y < room.gridSlicesY; y++)
                {
                    // Centre of cell (x, y), measured from the bottom-left corner of the drawn
                    // area, which sits at minus half its width and height.
                    Vector3 cellCentre = new Vector3(x * tileSize - shownWidth * 0.5f + tileSize * 0.5f, y * tileSize - shownHeight * 0.5f + tileSize*0.5f, 0);
                    int value = room.obstaclesGrid[x + y * room.gridSlicesX];
                    // Cells holding zero are left undrawn.
                    if (value == 0) continue;

                    // A value matching none of these four keeps the colour used for the previous
                    // cell, starting from red.
                    if (value == (int)DungeonRoomGenerator.EditionMode.SPAWNER) Gizmos.color = new Color(1, 0, 0, 0.5f);
                    if (value == (int)DungeonRoomGenerator.EditionMode.SOLID_OBSTACLE) Gizmos.color = new Color(0, 0, 1, 0.5f);
                    if (value == (int)DungeonRoomGenerator.EditionMode.NON_SOLID_OBSTACLE) Gizmos.color = new Color(0, 1, 0, 0.5f);
					if (value == (int)DungeonRoomGenerator.EditionMode.ELECTRIC_OBSTACLE) Gizmos.color = new Color(1, 1, 0, 0.5f);


					Gizmos.DrawCube(cellCentre, new Vector3(tileSize, tileSize, 0));
                }
            }
        }
    }
    /// <summary>
    /// Draws sliceX + 1 vertical and sliceY + 1 horizontal lines, so the outer border is included.
    /// The spacing is the area split evenly and does not depend on tile size.
    /// </summary>
    void DrawGizmoGrid(Rect area, int sliceX, int sliceY)
    {
        float sizeX = area.width / sliceX;
        float sizeY = area.height / sliceY;

        for (int i = 0; i <= sliceX; i++)
        {
            float xLine = area.x + i * sizeX;
            Gizmos.DrawLine(new Vector3(xLine, area.y, 0), new Vector3(xLine, area.y + area.height, 0));
        }
        for (int i = 0; i <= sliceY; i++)
        {
            float yLine = area.y + i * sizeY;
            Gizmos.DrawLine(new Vector3(area.x, yLine, 0), new Vector3(area.x + area.width, yLine, 0));
        }
    }
}
