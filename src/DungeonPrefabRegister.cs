/*
 * Looks up a corrupted-door prefab by culture, with list position equal to the culture value minus
 * one.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonPrefabRegister : MonoBehaviour
{
    public List<GameObject> corruptedDoors;

    public GameObject GetCorruptedDoor(ItemMaster.Culture culture)
    {
        // Culture value 1 maps to index 0; a value of 0 gives -1 and throws.
        return corruptedDoors[(int)(culture - 1)];
    }
}
