/*
 * Inspector-edited asset that describes one dungeon: its culture, its ordered floor assets, a
 * background effect and switches for optional room kinds. Odin attributes group the fields and
 * hide settings whose switch is off. ResetFloorStats rolls which floor index holds the corrupted
 * room, the hard-enemies room and each secret room (waves, wanderer nest, abandoned items,
 * dungeon-to-home). It stores them in private fields that the read-only properties expose, with -1
 * for an unplaced room. Floor indexes run from 0 to floors.Count - 1, and GetFloorCount gives the
 * sliders the same bound.
 */
using System.Collections.Generic;

using UnityEngine;
using Sirenix.OdinInspector;


namespace Moonlighter.DungeonGeneration
{
    [CreateAssetMenu(menuName = "Moonlighter/DungeonGeneration/DungeonData")]
    public class DungeonGenerationData : ScriptableObject
    {
        public ItemMaster.Culture                           culture;
        [InlineEditor(InlineEditorObjectFieldModes.Foldout)]
        public List<DungeonGenerationFloorData>             floors;
        public GameObject                                   backgroundEffect;


        [BoxGroup("Wanderer")]
        public bool                                         hasWanderer;


        [BoxGroup("CrazyPete")]
        public bool                                         hasCrazyPeteRoom;


        [BoxGroup("Onsen")]
        public bool                                         hasOnsenRoom;


        [BoxGroup("SecretRooms")]
        public bool                                         hasSecretRooms;
        /// <summary>
        /// Unity's integer Random.Range excludes its upper bound, so x 1 and y 3 give 1 or 2
        /// placement passes; equal values give exactly x.
        /// </summary>
        [BoxGroup("SecretRooms"), ShowIf("hasSecretRooms"), PropertySpace, MinMaxSlider(0.0f, "GetFloorCount", true)]
        public Vector2Int                                   secretRoomPerGeneration;
        [BoxGroup("SecretRooms"), ShowIf("hasSecretRooms")]
        public bool                                         hasWavesRoom;
        [BoxGroup("SecretRooms"), ShowIf("hasSecretRooms")]
        public bool                                         hasWandererNestRoom;
        [BoxGroup("SecretRooms"), ShowIf("hasSecretRooms")]
        public bool                                         hasDungeonToHomeRoom;
        [BoxGroup("SecretRooms"), ShowIf("hasSecretRooms")]
        public bool                                         hasAbandonedItemsRoom;

#region Floor stats
        /// <summary>
        /// Written only by ResetFloorStats and read through the properties below.
        /// </summary>
        private int                                         _wavesRoomFloor;
        private int                                         _wandererNestRoomFloor;
        private int                                         _abandonedItemsRoomFloor;
        private int                                         _dungeonToHomeRoomFloor;

        private int                                         _corruptedRoomFloor;
        private int                                         _hardEnemiesRoomFloor;

        public int LastDoorindex { get; set; }

        public int WavesRoomFloor => _wavesRoomFloor;
        public int WandererNestRoomFloor => _wandererNestRoomFloor;
        public int AbandonedItemsRoomFloor => _abandonedItemsRoomFloor;
        public int DungeonToHomeRoomFloor => _dungeonToHomeRoomFloor;
        public int CorruptedRoomFloor => _corruptedRoomFloor;
        public int HardEnemiesRoomFloor => _hardEnemiesRoomFloor;
#endregion

        [BoxGroup("HardEnemies")]
        public bool                                         hasHardEnemiesRoom;
        
        [BoxGroup("Corrupted")]
        public bool                                         hasCorruptedRoom;
        [BoxGroup("Corrupted"), ShowIf("hasCorruptedRoom")]
        public List<string>                                 corruptedRoomNames;

        [BoxGroup("Miniboss")]
        public bool                                         hasMinibossRoom;
        [BoxGroup("Miniboss"), ShowIf("hasMinibossRoom"), LabelText("Every"), SuffixLabel("floor")]
        public int                                          minibossFloorStep;


        [BoxGroup("TimedChests")]
        public bool                                         hasTimedChestRooms;
        [BoxGroup("TimedChests"), ShowIf("hasTimedChestRooms"), MinMaxSlider(0.0f, "GetFloorCount", true)]
        public Vector2Int                                   timedChestFloors;
        [BoxGroup("TimedChests"), ShowIf("hasTimedChestRooms")]
        public int                                          maxTimedChestRoomsPerFloor;
        
        [BoxGroup("Chests")]
        public bool                                         hasChestRooms;
        [BoxGroup("Chests"), ShowIf("hasChestRooms"), MinMaxSlider(0.0f, "GetFloorCount", true)]
        public Vector2Int                                   chestFloors;
        
        [BoxGroup("WandererOnsen")]
        public bool                                         hasWandererOnsenRoom;

        [BoxGroup("WandererShopper")]
        public bool                                         hasWandererShopperRoom;

        [BoxGroup("WandererHologram")]
        public bool                                         hasWandererHologramRoom;

        [BoxGroup("WandererMiniboss")]
        public bool                                         hasWandererMinibossRoom;
        [BoxGroup("WandererMiniboss"), ShowIf("hasWandererMinibossRoom"), LabelText("Every"), SuffixLabel("floor")]
        public int                                          wandererMinibossFloorStep;

        [BoxGroup("BreakableItemProbs"), InlineEditor(InlineEditorModes.GUIOnly)]
        public DungeonGenerationBreakableProbs              breakableProbs;

        /// <summary>
        /// The MinMaxSlider attributes above name this method as their upper limit, so the sliders
        /// range from 0 to the number of floors.
        /// </summary>
        public int GetFloorCount()
        {
            return floors.Count;
        }

        public void ResetFloorStats()
        {
            // Every index is cleared to -1 first, so rooms whose switch is off stay unplaced.
            _wavesRoomFloor = -1;
            _wandererNestRoomFloor = -1;
            _abandonedItemsRoomFloor = -1;
            _dungeonToHomeRoomFloor = -1;
            _corruptedRoomFloor = -1;
            _hardEnemiesRoomFloor = -1;
            
            // Any floor index from 0 to floors.Count - 1, drawn only when the room's switch is on.
            _corruptedRoomFloor = !hasCorruptedRoom ? -1 : Random.Range(0, floors.Count);
            _hardEnemiesRoomFloor = !hasHardEnemiesRoom ? -1 : Random.Range(0, floors.Count);

            if (hasSecretRooms)
            {
                var count = Random.Range(secretRoomPerGeneration.x, secretRoomPerGeneration.y);
                // Each pass places at most one still-unplaced secret room, so when there are more
                // passes than enabled kinds, the extra passes do nothing.
                for (var i = 0; i < count; i++)
                {
                    // Counts the enabled secret rooms still at -1; once all are placed, the pass
                    // does nothing.
                    var numSecretRooms = 0;

                    if(hasWavesRoom && _wavesRoomFloor == -1)
                        numSecretRooms++;

                    if (hasWandererNestRoom && _wandererNestRoomFloor == -1)
                        numSecretRooms++;

                    if (hasAbandonedItemsRoom && _abandonedItemsRoomFloor == -1)
                        numSecretRooms++;

                    if (hasDungeonToHomeRoom && _dungeonToHomeRoomFloor == -1)
                        numSecretRooms++;

                    if (numSecretRooms > 0)
                    {
                        // One roll picks the room and a separate roll picks its floor, so two
                        // rooms can land on the same floor here; the loops below separate them.
                        var probSum = Random.value;
                        var newFloor = Random.Range(0, floors.Count);
                        // Each unplaced room gets an equal share of the roll, checked in the fixed
                        // order waves, nest, abandoned items, dungeon-to-home. Example: with nest
                        // and dungeon-to-home unplaced the share is 0.5; a roll of 0.7 fails the
                        // nest's 0.5 and falls under dungeon-to-home's 1.0.
                        var probPerValue = 1.0f / numSecretRooms;
                        var prob = 0.0f;
                        // success stops the later blocks once a room is placed, so each pass sets
                        // at most one index.
                        var success = false;

                        if(!success && hasWavesRoom && _wavesRoomFloor == -1)
                        {
                            prob += probPerValue;
                            if (probSum < prob)
                            {
                                success = true;
                                _wavesRoomFloor = newFloor;
                            }
                        }

                        if (!success && hasWandererNestRoom && _wandererNestRoomFloor == -1)
                        {
                            prob += probPerValue;
                            if (probSum < prob)
                            {
                                success = true;
                                _wandererNestRoomFloor = newFloor;
                            }
                        }

                        if (!success && hasAbandonedItemsRoom && _abandonedItemsRoomFloor == -1)
                        {
                            prob += probPerValue;
                            if (probSum < prob)
                            {
                                success = true;
                                _abandonedItemsRoomFloor = newFloor;
                            }
                        }

                        if (!success && hasDungeonToHomeRoom && _dungeonToHomeRoomFloor == -1)
                        {
                            prob += probPerValue;
                            if (probSum < prob)
                            {
                                success = true;
                                _dungeonToHomeRoomFloor = newFloor;
                            }
                        }
                    }
                }

                // Moves the waves room down one floor, wrapping from 0 to the last, until it
                // shares no floor with another placed room. Example: with 5 floors and both waves
                // and nest on 0, waves goes to (0 + 5 - 1) % 5 = 4.
                while (_wavesRoomFloor >= 0 && (_wavesRoomFloor == _wandererNestRoomFloor || _wavesRoomFloor == _abandonedItemsRoomFloor || _wavesRoomFloor == _dungeonToHomeRoomFloor))
                {
                    _wavesRoomFloor = (_wavesRoomFloor + floors.Count - 1) % floors.Count;
                }
                // Each later loop checks the others' current floors, including ones already moved,
                // so after all four loops the placed secret rooms sit on different floors. The
                // corrupted and hard-enemies floors are not part of this check.
                while (_wandererNestRoomFloor >= 0 && (_wandererNestRoomFloor == _wavesRoomFloor || _wandererNestRoomFloor == _abandonedItemsRoomFloor || _wandererNestRoomFloor == _dungeonToHomeRoomFloor))
                {
                    _wandererNestRoomFloor = (_wandererNestRoomFloor + floors.Count - 1) % floors.Count;
                }
                while (_abandonedItemsRoomFloor >= 0 && (_abandonedItemsRoomFloor == _wandererNestRoomFloor || _abandonedItemsRoomFloor == _wavesRoomFloor || _abandonedItemsRoomFloor == _dungeonToHomeRoomFloor))
                {
                    _abandonedItemsRoomFloor = (_abandonedItemsRoomFloor + floors.Count - 1) % floors.Count;
                }
                while (_dungeonToHomeRoomFloor >= 0 && (_dungeonToHomeRoomFloor == _wandererNestRoomFloor || _dungeonToHomeRoomFloor == _abandonedItemsRoomFloor || _dungeonToHomeRoomFloor == _wavesRoomFloor))
                {
                    _dungeonToHomeRoomFloor = (_dungeonToHomeRoomFloor + floors.Count - 1) % floors.Count;
                }
            }
        }
    }
}
