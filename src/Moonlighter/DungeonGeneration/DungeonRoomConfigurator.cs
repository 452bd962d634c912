/*
 * Stamps a dungeon room with fixed detail-generation settings, gives its doors one animator
 * controller, runs the generator steps with the assigned data assets, and saves the room's outline
 * texture as a PNG. Configure runs from an inspector button, and Reset fills in the room
 * reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sirenix.OdinInspector;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Moonlighter.DungeonGeneration
{
    public class DungeonRoomConfigurator : MonoBehaviour
    {
        public DungeonRoom room;
        
        [BoxGroup("RoomGenerators")]
        public DungeonGenerationLightData lightData;
        
        [BoxGroup("RoomGenerators")]
        public DungeonGenerationHoleData holeData;
    
        [BoxGroup("RoomGenerators"), PropertySpace]
        public DungeonGenerationFloorData floorData;
        
        [BoxGroup("Parameters")]
        public ItemMaster.Culture culture;
        
        [BoxGroup("Parameters")]
        public RuntimeAnimatorController door;
    
        [BoxGroup("Generator")]
        public DungeonRoomGenerator generator;

        void Reset()
        {
            // Unity calls Reset when the component is first added or reset in the editor, so the
            // room defaults to the DungeonRoom on this same GameObject.
            room = GetComponent<DungeonRoom>();
        }

        [Button]
        public void Configure()
        {
            Constants.ReadDefaultFile();
            // Replaces any existing roomInfo outright. Each zone's position is its minimum corner,
            // so the first zone spans x from -120 to -48 and y from -108 to -12.
            room.roomInfo = new DungeonRoomInfo
            {
                culture = culture,
                detailGenerationInfo = new DungeonRoomDetailsGenerationInfo
                {
                    wallDetailGenerationProb = 0.45f,
                    breakablesPerZone = 10,
                    breakablesProbability = 0.2f, 
                    creaturesPerZone = 1,
                    creaturesDetailGenerationProb = 0.2f,
                    particlesDetailGenerationProb = 1f,
                    middleDetailsPerZone = 1,
                    middleDetailGenerationProb = 0.2f,
                    middleDetailZones = new List<Rect>()
                    {
                        new Rect() { position = new Vector2(-120f, -108f), width = 72f, height = 96f },
                        new Rect() { position = new Vector2(-48f, -108f), width = 72f, height = 96f },
                        new Rect() { position = new Vector2(-240f, -36f), width = 72f, height = 120f },
                        new Rect() { position = new Vector2(168f, -36f), width = 72f, height = 120, },
                        new Rect() { position = new Vector2(-168f, 12f), width = 336f, height = 72f, },
                        new Rect() { position = new Vector2(-72f, 60f), width = 168f, height = 72f, }
                    }
                }
                

            };
            
            for (var i = 0 ; i < room.roomDoors.Count; i++)
            {
                var roomDoor = room.roomDoors[i];
                // Unity's bool check skips empty or destroyed door slots; any door present must
                // carry an Animator or this throws.
                if (roomDoor)
                {
                    roomDoor.GetComponent<Animator>().runtimeAnimatorController = door;
                }
            }
            
            // The child named "DungeonRoomOutline" must exist by the time the lookup after these
            // steps runs.
            generator.SetBackgroundImages(room, floorData);
            generator.GenerateHolesPrefab(room, holeData);
            generator.GenerateOutlinePrefab(room, holeData);
            generator.SetLights(lightData.lights);
            generator.SetShadows(lightData.shadows);
            generator.AddLightShadow(room);
            generator.GetMiddleDetailZonesFromGrid(room);
            
            Sprite outline = room.transform.Find("DungeonRoomOutline").GetComponent<SpriteRenderer>().sprite;
            
            string outlineFileName = $"outline_{gameObject.name}";
            // Application.dataPath is the project's Assets folder in the editor. EditorExport must
            // already exist, rooms with the same name overwrite each other, and EncodeToPNG needs
            // a readable texture.
            string savePath = $"{Application.dataPath}/EditorExport/{outlineFileName}.png";
            File.WriteAllBytes(savePath, outline.texture.EncodeToPNG());
        }
    }
}
