/*
 * Offers FixDuplicates as an editor context menu command and an inspector button, alongside a JSON
 * file path setting.
 */
using Moonlighter.DungeonGeneration;
using Sirenix.OdinInspector;
using UnityEngine;

public class DuplicateEnemiesFixScript : MonoBehaviour
{
    private DungeonRoomDatabase roomDatabase;

    public string pathToFileToFix = "Assets/_DLC/WandererDungeon/ResourcesForBundles/rooms.json";


    [ContextMenu("Fix")]
    [Button]
    public void FixDuplicates()
    {
        
    }
}
