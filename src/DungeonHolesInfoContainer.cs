/*
 * Stores a two-dimensional boolean grid on a scene component, with an inspector menu command.
 */
using UnityEngine;

public class DungeonHolesInfoContainer : MonoBehaviour
{
    public bool[,] grid;


    [ContextMenu("CHECK")]
    public void CHECK()
    {
    }
}
