/*
 * Asset, created from the Scriptables/Tutorial/DummyAgent menu, that bundles an animator
 * controller, a display name and a portrait sprite.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon.Cinematics {
    [CreateAssetMenu(menuName = "Scriptables/Tutorial/DummyAgent")]
    [InlineEditor(InlineEditorModes.GUIOnly, InlineEditorObjectFieldModes.Boxed)]
    public class DummyAgentScriptable : ScriptableObject {
        public RuntimeAnimatorController animator;
        public string name;
        public Sprite portrait;
    }
}
