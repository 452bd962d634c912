/*
 * Binds a hologram note to its parent DungeonRoom. The room's music callback is replaced with a
 * half-second fade-out, and on interaction a conversation is opened whose key includes the current
 * dungeon level.
 */
using EvsaLin.Languages.I2;
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon
{
    public class WandererNotes : MonoBehaviour
    {
        public I2Conversation conversation;
        private DungeonRoom _room;
        
        public void Awake()
        {
            _room = GetComponentInParent<DungeonRoom>();
            _room.OnMustPlayMusic = () => PlaylistManager.Instance.FadeOutAllMusic(0.5f);
        }

        public void OnEnable()
        {
            // The handler is assigned rather than added, so running this again on each enable
            // still leaves a single handler.
            _room.OnMustPlayMusic = () => PlaylistManager.Instance.FadeOutAllMusic(0.5f);
        }

        public void Interact()
        {
            var dungeonLevelIndex = DungeonManager.Instance.level; 
            conversation.Init("WANDERER_DLC/WANDERER_HOLOGRAM_" + dungeonLevelIndex);
        
            conversation.OnWillInteract();
        }
    }
}
