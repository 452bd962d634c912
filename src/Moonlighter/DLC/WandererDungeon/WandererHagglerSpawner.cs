/*
 * Keeps the haggler hidden and untouchable until it is unlocked. Start hides the art and collider,
 * waits frame by frame for a DLCTownNPCUnlocker to exist, then registers with it. UnlockHaggler
 * shows the art, enables the collider, records the unlock in the save info and removes only this
 * component.
 */
using System.Collections;
using UnityEngine;
using Moonlighter.DLC.WandererDungeon.Town;

namespace Moonlighter.DLC.WandererDungeon {

    public class WandererHagglerSpawner : MonoBehaviour {

        GameObject _art;
        BoxCollider2D _collider;

        void Awake() {
            // Expects the haggler art as the first child.
            _art = transform.GetChild(0).gameObject;
            _collider = GetComponent<BoxCollider2D>();
        }

        IEnumerator Start() {

            _art.SetActive(false);
            _collider.enabled = false;

            DLCTownNPCUnlocker npcUnlocker = FindObjectOfType<DLCTownNPCUnlocker>();
            while (!npcUnlocker) {
                yield return null;
                npcUnlocker = FindObjectOfType<DLCTownNPCUnlocker>();
            }

            npcUnlocker.hagglerSpawner = this;
        }

        public void UnlockHaggler() {
            _art.SetActive(true);
            _collider.enabled = true;

            WandererDLCController.Instance.saveInfo.hagglerUnlocked = true;

            Destroy(this);
        }

    }
}
