using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace Moonlighter.DLC.WandererDungeon
{
    public class WandererDungeonLiftUnlock_DecoratorsController : MonoBehaviour
    {
        [BoxGroup("Images")]
        [FormerlySerializedAs("ConnectorAmulet")]
        public Image ConnectorChestItemI;
        [BoxGroup("Images")]
        [FormerlySerializedAs("ConnectorChestItem")]
        public Image ConnectorChestItemII;
        [BoxGroup("Images")]
        public Image ConnectorConfirmButton;
        [BoxGroup("Images")]
        public Image ConfirmButtonSelector;
        [BoxGroup("Images")]
        public Image floorIndicatorActive;
        [BoxGroup("Images")]
        public Image floorIndicatorInactive;
        /// <summary>
        /// Sprite pairs keyed by floor. When no entry matches, Find returns a default struct, so
        /// the sprite is null and Image falls back to its own sprite.
        /// </summary>
        [BoxGroup("Images")]
        public List<ImagesForFloors> imagesForFloors;
        /// <summary>
        /// Used both as the fade length and as the delay before the first indicator fade.
        /// </summary>
        [BoxGroup("Tween Values")]
        public float fadeDuration;
        [BoxGroup("Confirm Selection Tween")]
        public float duration = 0.5f;
        [BoxGroup("Confirm Selection Tween")]
        public Vector3 scale = new Vector3(1.1f, 1.15f, 1f);

        [System.Serializable]
        public struct ImagesForFloors
        {
            public int floor;
            public Sprite active;
            public Sprite inactive;
        }

        #region Getters
        private Sprite GetActiveSpriteForFloor(int floor)
        {
            return this.imagesForFloors.Find(x => x.floor == floor).active;
        }

        private Sprite GetInactiveSpriteForFloor(int floor)
        {
            return this.imagesForFloors.Find(x => x.floor == floor).inactive;
        }

        private void Start()
        {
            HeroMerchant.OnFloorChange -= SetupDecorations;
            HeroMerchant.OnFloorChange += SetupDecorations;
            LiftInventorySlotGUI.onItemPicked -= OnItemPicked;
            LiftInventorySlotGUI.onItemPicked += OnItemPicked;
            LiftInventorySlotGUI.onItemPlaced -= OnItemPlaced;
            LiftInventorySlotGUI.onItemPlaced += OnItemPlaced;
        }

        private void OnDestroy()
        {

            HeroMerchant.OnFloorChange -= SetupDecorations;
            LiftInventorySlotGUI.onItemPicked -= OnItemPicked;
            LiftInventorySlotGUI.onItemPlaced -= OnItemPlaced;
        }
        #endregion

        #region Main Lift Methods

        public void SetupDecorations(ItemMaster.Culture culture, int floor)
        {
            // Reads the level from DungeonManager to choose the inactive floor sprite.
            int currentFloor = DungeonManager.Instance.level;

            // A zero-duration fade acts as an instant alpha set.
            ConnectorChestItemI.DOFade(0f, 0f);
            ConnectorChestItemII.DOFade(0f, 0f);
            ConfirmButtonSelector.DOFade(0f, 0f);

            floorIndicatorActive.DOKill();

            floorIndicatorInactive.overrideSprite = GetInactiveSpriteForFloor(currentFloor);

            floorIndicatorActive.DOFade(0f, 0f);
        }

        public void EnableConfirmButton()
        {
            floorIndicatorActive.DOKill();
            ConnectorConfirmButton.DOKill();

            // FIRST THING, start an yoyo on local scale
            ConfirmButtonSelector.transform.parent.DOScale(scale, duration)
        .SetLoops(-1, LoopType.Yoyo)
        .OnKill(() =>
        {
            ConfirmButtonSelector.transform.parent.localScale = Vector3.one;
        });

            // Always keep the last the current floor of which the player is interactive with
            int floor = DungeonManager.Instance.level;
            // Swaps in the active sprite for the current level before the indicator starts fading
            // in.
            floorIndicatorActive.overrideSprite = GetActiveSpriteForFloor(floor);

            floorIndicatorActive.DOFade(0.35f, fadeDuration).SetDelay(fadeDuration);
            floorIndicatorActive.DOFade(0.65f, fadeDuration).SetLoops(-1, LoopType.Yoyo);

            ConnectorConfirmButton.DOFade(1f, fadeDuration);


        }

        public void DisableConfirmButton()
        {
            floorIndicatorActive.DOKill();
            ConnectorConfirmButton.DOKill();
            ConfirmButtonSelector.transform.parent.DOKill();

            // Refreshes the inactive sprite for the current level and hides the active indicator
            // at once, while the confirm connector fades out over fadeDuration.
            int floor = DungeonManager.Instance.level;

            floorIndicatorInactive.overrideSprite = GetInactiveSpriteForFloor(floor);

            floorIndicatorActive.DOFade(0f, 0f);
            ConnectorConfirmButton.DOFade(0f, fadeDuration);
        }

        public void EnableChestItemDecoratorI()
        {
            ConnectorChestItemI.DOKill();
            ConnectorChestItemI.DOFade(1f, fadeDuration);
        }

        public void DisableChestItemDecoratorI()
        {
            ConnectorChestItemI.DOKill();
            ConnectorChestItemI.DOFade(0f, fadeDuration);
        }

        public void EnableChestItemDecoratorII()
        {
            ConnectorChestItemII.DOKill();
            ConnectorChestItemII.DOFade(1f, fadeDuration);
        }

        public void DisableChestItemDecoratorII()
        {
            ConnectorChestItemII.DOKill();
            ConnectorChestItemII.DOFade(0f, fadeDuration);
        }

        public void HideConfirmButtonSelector()
        {
            // Shows or hides instantly, after killing any fade still running on the selector.
            ConfirmButtonSelector.DOKill();
            ConfirmButtonSelector.DOFade(0f, 0f);
        }

        public void ShowConfirmButtonSelector()
        {
            ConfirmButtonSelector.DOKill();
            ConfirmButtonSelector.DOFade(1f, 0f);
        }

        public void OnItemPicked(LiftInventorySlotGUI slot, LiftInventorySlotGUI.ESlotGUIType type)
        {
            // Only the two chest slot types have connectors; every other slot type is ignored.
            switch (type)
            {
                case LiftInventorySlotGUI.ESlotGUIType.ChestSlotI:
                    DisableChestItemDecoratorI();
                    break;
                case LiftInventorySlotGUI.ESlotGUIType.ChestSlotII:
                    DisableChestItemDecoratorII();
                    break;
            }
        }

        public void OnItemPlaced(LiftInventorySlotGUI slot, LiftInventorySlotGUI.ESlotGUIType type)
        {
            switch (type)
            {
                case LiftInventorySlotGUI.ESlotGUIType.ChestSlotI:
                    EnableChestItemDecoratorI();
                    break;
                case LiftInventorySlotGUI.ESlotGUIType.ChestSlotII:
                    EnableChestItemDecoratorII();
                    break;
            }
        }
        #endregion
    }
}
