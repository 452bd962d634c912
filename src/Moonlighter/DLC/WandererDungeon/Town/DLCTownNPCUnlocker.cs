/*
 * Decides, whenever the town loads or the shop is upgraded, whether the DLC worker and the haggler
 * NPCs should appear. The checks use the save's townboard info and the Wanderer DLC save. The
 * haggler parts are reached through references that other components fill in, so WaitAndCall polls
 * every frame until the reference is set and then runs the action. HagglerUnlocker assigns itself
 * to hagglerUnlocker in its Start.
 */
using System;
using System.Collections;
using EvsaLin.Languages.I2;
using DG.Tweening;
using UnityEngine;

namespace Moonlighter.DLC.WandererDungeon.Town
{
    public class DLCTownNPCUnlocker : MonoBehaviour
    {
        public HagglerUnlocker hagglerUnlocker;
        public WandererHagglerSpawner hagglerSpawner;
        public Worker worker;
        
        private TownboardSaveInfo _saveInfo;

        void Awake()
        {
            // The same handler serves both a normal town load and a load from the main menu;
            // OnDestroy removes every subscription.
            GameManager.Instance.OnTownLoaded += OnTownLoaded;
            GameManager.Instance.OnTownLoadedFromMainMenu += OnTownLoaded;
            TownCinematics.OnShopUpgraded += OnShopUpgraded;
        }

        void OnDestroy()
        {
            GameManager.Instance.OnTownLoaded -= OnTownLoaded;
            GameManager.Instance.OnTownLoadedFromMainMenu -= OnTownLoaded;
            TownCinematics.OnShopUpgraded -= OnShopUpgraded;
        }

        private void OnTownLoaded()
        {
            // Cached here because HasToUnlockWorker reads it, so the delayed check from
            // OnShopUpgraded relies on an earlier town load.
            _saveInfo = GameManager.Instance.currentGameSlot.townboardSaveInfo;
            
            TryToUnlockWorker();
            TryToUnlockHaggler();
        }

        void OnShopUpgraded()
        {
            // Delayed by half a second with DOTween before the shop level is checked again.
            DOVirtual.DelayedCall(0.5f, TryToUnlockWorker);
        }

        void TryToUnlockWorker()
        {
            if (HasToUnlockWorker())
            {
                UnlockWorker();
            }
        }

        #region Unlocks Haggler
        
        void TryToUnlockHaggler()
        {
            // The two checks exclude each other, because CanUnlockHaggler requires the haggler not
            // to be unlocked yet.
            if (CanUnlockHaggler())
            {
                ActivateHagglerUnlocker();
            }

            if(IsHagglerUnlocked())
            {
                UnlockHaggler();
            }
        }

        bool IsHagglerUnlocked()
        {
            return WandererDLCController.Instance.saveInfo.hagglerUnlocked;
        }
        

        /// <summary>
        /// Yields one frame at a time until the check passes. If the reference is never set, the
        /// coroutine keeps polling until this object is destroyed.
        /// </summary>
        IEnumerator WaitAndCall(Func<bool> checkerFunc, Action callback)
        {
            while (!checkerFunc())
            {
                yield return null;
            }
            
            callback?.Invoke();
        }
        
        void ActivateHagglerUnlocker()
        {
            StartCoroutine(WaitAndCall(
                        () => hagglerUnlocker != null,
                        () => hagglerUnlocker.gameObject.SetActive(true)
                    ));
        }
        
        private bool CanUnlockHaggler()
        {
            // Reaching Wanderer dungeon level 3 or deeper makes the unlocker NPC appear.
            bool clearedWandererDungeon = (WandererDLCController.Instance.saveInfo.maxLevelReachedInWandererDungeon >= 3);
            bool hagglerAlreadyUnlocked = WandererDLCController.Instance.saveInfo.hagglerUnlocked;

            return clearedWandererDungeon && !hagglerAlreadyUnlocked;
        }

        private bool HasToUnlockWorker()
        {
            int maxWandererDungeonLevel = WandererDLCController.Instance.saveInfo.maxLevelReachedInWandererDungeon;
            int requiredShopLevel = 4;

            int currentShopLevel = _saveInfo.GetShopLevel();
            // The worker appears only while the shop is at exactly level 4 and after the player
            // has reached at least level 1 of the Wanderer dungeon.
            return (currentShopLevel == requiredShopLevel) && (maxWandererDungeonLevel >= 1);
        }
        
        private void UnlockWorker()
        {
            worker.gameObject.SetActive(true);
        }

        void UnlockHaggler()
        {
            StartCoroutine(WaitAndCall(
                        () => hagglerSpawner != null,
                        () => hagglerSpawner.UnlockHaggler()
                    ));
        }
        
        #endregion
        
    }
}
