/*
 * Runs the inventory screen for an opened sales box, pairing the bag's slots with a row of chest
 * slots and moving stacks between them with the bumpers. Enable(Chest) stores the chest, then
 * Enable() subscribes to its add, change and remove events so the GUI slots follow its content,
 * binds the slots and pauses the game. Disable() reverses this and closes the chest. Moves into
 * the chest are animated: each flight is recorded in _tempChestOccupiedIndexes until its tween
 * completes, and space already promised to flights is subtracted from later moves. After each
 * change UpdateSalesBoxPreview arranges some of the chest's stacks over the box in the world.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SalesBoxInventoryPanel : InventoryPanel
{
    /// <summary>
    /// These are static and shared by all instances because UpdateSalesBoxPreview is static: the
    /// offset of the first preview cell from the box position, and the spacing between cells.
    /// </summary>
    public static Vector3 padding = new Vector3(-3.0f, -3.0f);
    public static Vector3 gridSize = new Vector3(5.0f, 5.0f);
    /// <summary>
    /// The preview shows at most this many stacks, laid out row by row in this many columns; with 6
    /// and 3 that is two rows of three.
    /// </summary>
    public static int itemsToShowInPreview = 6;
    public static int columnsInPreview = 3;
    [Header("-Sales Box Inventory Panel")]
    public Chest currentOppenedChest;
    public List<ChestSlotGUI> chestSlots;
    /// <summary>
    /// Item moves still flying toward a chest slot. Each entry is added when its tween starts and
    /// removed in its OnComplete, so MoveToSalesBox can count in-flight quantities against a slot's
    /// free space.
    /// </summary>
    private List<AnimatingItemStack> _tempChestOccupiedIndexes = new List<AnimatingItemStack>();

    private void SwapNavigation(Selectable s1, Selectable s2)
    {
        Navigation nav1 = s1.navigation;
        Navigation nav2 = s2.navigation;
        nav1.selectOnRight = s2;
        nav2.selectOnLeft = s1;

        s1.navigation = nav1;
        s2.navigation = nav2;
    }

    [ContextMenu("RecalculateSlotNavigation")]
    protected override void RecalculateSlotNavigation()
    {
    }

    public override void Enable()
    {
        base.Enable();
        // Suscribo
        currentOppenedChest.OnItemAdded += CurrentOppenedChest_OnItemAdded;
        currentOppenedChest.OnItemChanged += CurrentOppenedChest_OnItemChanged;
        currentOppenedChest.OnItemRemoved += CurrentOppenedChest_OnItemRemoved;
        // Seteo los slots de la caja de ventas con lo que hay en ella
        SetChestSlots(currentOppenedChest);

        // The game stays paused while the panel is open; Disable unpauses it.
        GameManager.Instance.PauseGame(0);
    }

    private void CurrentOppenedChest_OnItemRemoved(ItemStack stack, int index)
    {
        // Removal and addition also redraw the in-world preview, because they change which stacks
        // are shown; a quantity change only refreshes the slot.
        chestSlots[index].SetItemStack(null, true);
        UpdateSalesBoxPreview(currentOppenedChest);
    }

    private void CurrentOppenedChest_OnItemChanged(int index)
    {
        chestSlots[index].UpdateItem();
    }

    private void CurrentOppenedChest_OnItemAdded(ItemStack stack, int index)
    {
        chestSlots[index].SetItemStack(stack, false);
        UpdateSalesBoxPreview(currentOppenedChest);
    }

    public override void Disable()
    {
        base.Disable();
        // Desuscribo
        currentOppenedChest.OnItemAdded -= CurrentOppenedChest_OnItemAdded;
        currentOppenedChest.OnItemChanged -= CurrentOppenedChest_OnItemChanged;
        currentOppenedChest.OnItemRemoved -= CurrentOppenedChest_OnItemRemoved;

        GameManager.Instance.UnpauseGame();
        // When KillAllItemAnimations reports that it stopped any flights, the preview is rebuilt
        // so it matches the chest as it stands afterwards.
        if(HUDManager.Instance.KillAllItemAnimations() > 0)
        {
            UpdateSalesBoxPreview(currentOppenedChest);
        }
        currentOppenedChest.CloseChest();
        // Clearing the reference means Enable(Chest) has to be called again before the next
        // Enable().
        currentOppenedChest = null;
    }

    public override bool OnLeftBumperButtonPressed()
    {
        // Acts only when the base panel accepts the bumper. Returning true tells the caller the
        // input was handled, even when no slot is selected.
        if (base.OnLeftBumperButtonPressed())
        {
            if (currentSelectedSlot != null)
            {
                InventorySlotGUI slot = currentSelectedSlot.GetComponent<InventorySlotGUI>();
                PlayPickItemSound();
                // GetType compares exact types, so subclasses of the two slot classes match
                // neither branch. The left bumper moves every stack from the selected side to the
                // other side.
                if (slot.GetType() == typeof(BagInventorySlotGUI))
                {
                    // muevo todo al cofre
                    foreach (var item in slots)
                    {
                        MoveToSalesBox(item);
                    }
                }
                else if (slot.GetType() == typeof(ChestSlotGUI))
                {
                    // muevo todo al inventario
                    foreach (var item in chestSlots)
                    {
                        MoveToBag(item);
                    }
                }
                UpdateSalesBoxPreview(currentOppenedChest);
            }
            return true;
        }
        return false;
    }

    public override bool OnRightBumperButtonPressed()
    {
        if (base.OnRightBumperButtonPressed())
        {
            if (currentSelectedSlot != null)
            {
                InventorySlotGUI slot = currentSelectedSlot.GetComponent<InventorySlotGUI>();
                PlayPickItemSound();
                // The right bumper moves only the selected slot's stack, and only when that slot
                // holds an item.
                if (slot.item != null)
                {
                    if (slot.GetType() == typeof(BagInventorySlotGUI))
                    {
                        // muevo el item al cofre
                        MoveToSalesBox(slot);
                    }
                    else if (slot.GetType() == typeof(ChestSlotGUI))
                    {
                        // muevo el item al inventario
                        MoveToBag(slot);
                    }
                    UpdateSalesBoxPreview(currentOppenedChest);
                }
            }
            return true;
        }
        return false;
    }

    public void Enable(Chest c)
    {
        currentOppenedChest = c;
    }

    /// <summary>
    /// Binds GUI slot i to chest index i for every slot in chestSlots.
    /// </summary>
    private void SetChestSlots(Chest c)
    {
        for (int i = 0; i < chestSlots.Count; i++)
        {
            ChestSlotGUI slot = chestSlots[i];
            slot.Init(c, i);
        }
    }

    /// <summary>
    /// Moves the stack in a bag slot into the chest in three passes and returns how many items were
    /// counted as moved, or 0 when the slot is empty.
    /// </summary>
    private int MoveToSalesBox(InventorySlotGUI slot)
    {
        ItemStack stack = slot.itemStack;

        int numberOfSlotsAnimating = 0;
        int itemsMoved = 0;
        int currentGUIPage = 0;
        // A page is a chest index divided by the number of GUI slots; with 12 slots, index 15 lies
        // on page 1. Tracking starts on page 0.
        int currentChestPage = currentGUIPage / chestSlots.Count;
        if (!stack)
        {
            return 0;
        }
        int originalQuantity = stack.Quantity;
        Sprite itemOverrideSprite = slot.imageItem.overrideSprite;

        // First pass tops up stacks already flying into the chest, using only in-flight stacks
        // that still hold items and can stack with the source.
        List<AnimatingItemStack> currentAnimatingStacksOfTheSameItem = _tempChestOccupiedIndexes.FindAll((x) => x.itemStack.Quantity > 0 && x.itemStack.CanStackWith(stack));

        for (numberOfSlotsAnimating = 0; numberOfSlotsAnimating < currentAnimatingStacksOfTheSameItem.Count && stack.Quantity > 0; numberOfSlotsAnimating++)
        {
            AnimatingItemStack ans = currentAnimatingStacksOfTheSameItem[numberOfSlotsAnimating];
            ItemStack destinationStack = ans.itemStack;

            if (stack.CanStackWith(destinationStack))
            {
                // Room left is the flying stack's FreeStack minus what the target slot already
                // shows. For example, FreeStack 10 with 4 shown leaves 6, so a source of 8 sends 6
                // and keeps 2.
                int freeSpace = destinationStack.FreeStack;
                if (ans.to.itemStack)
                {
                    freeSpace -= ans.to.itemStack.Quantity;
                }
                int quantityToPut = Mathf.Clamp(freeSpace, 0, stack.Quantity);

                if (quantityToPut > 0)
                {
                    ans.itemStack.Quantity += quantityToPut;
                    stack.Quantity -= quantityToPut;
                    itemsMoved += quantityToPut;
                    int chestSlotIndex = ans.to.slotIndex;
                    Debug.LogFormat("AnimatingStack - Remaining: {0}/{1}, Moving {2} from Bag_{3} to Chest_{4}", stack.Quantity, originalQuantity, quantityToPut, slot.slotIndex, chestSlotIndex);
                    int cpage = chestSlotIndex / chestSlots.Count;
                    // Moving on to a later page stops all running item animations.
                    if (cpage > currentChestPage)
                    {
                        // skrink page
                        currentChestPage = cpage;
                        HUDManager.Instance.KillAllItemAnimations();
                    }
                }
            }
        }

        // Second pass merges into same-item chest stacks that are already in place, flying a
        // hidden copy of the amount for each.
        List<int> cSlots = currentOppenedChest.GetItemIndexes(stack.master);
        for (numberOfSlotsAnimating = 0; numberOfSlotsAnimating < cSlots.Count && stack.Quantity > 0; numberOfSlotsAnimating++)
        {
            int index = cSlots[numberOfSlotsAnimating];
            // The chest index is folded onto the visible GUI slots; with 12 slots, chest index 15
            // uses slot 3. Negative indexes are skipped.
            int chestSlotIndex = index % chestSlots.Count;
            if (index >= 0)
            {
                ItemStack destinationStack = currentOppenedChest.ChestContent[index];
                if (destinationStack)
                {
                    if (stack.CanStackWith(destinationStack))
                    {
                        int quantityToPut = Mathf.Clamp(destinationStack.FreeStack, 0, stack.Quantity);
                        // Amounts already flying into the same GUI slot are subtracted, so a
                        // stack's free space is not filled twice.
                        foreach (var info in currentAnimatingStacksOfTheSameItem.FindAll((x) => x.to == chestSlots[chestSlotIndex]))
                        {
                            quantityToPut -= info.itemStack.Quantity;
                        }

                        if (quantityToPut > 0)
                        {
                            // The copy carries only quantityToPut and stays hidden under the
                            // source, while the sprite animation stands in for it.
                            ItemStack copy = ItemStack.CreateFrom(stack, quantityToPut);
                            copy.transform.SetParent(stack.transform);
                            copy.Hide();
                            itemsMoved += quantityToPut;
                            Debug.LogFormat("ChestStack - Remaining: {0}/{1}, Moving {2} fom Bag_{3} to Chest_{4}", stack.Quantity, originalQuantity, quantityToPut, slot.slotIndex, index);
                            int cpage = index / chestSlots.Count;
                            if (cpage != currentChestPage)
                            {
                                // page changes
                                currentChestPage = cpage;
                                HUDManager.Instance.KillAllItemAnimations();
                            }

                            AnimatingItemStack animatingItem = new AnimatingItemStack();
                            animatingItem.from = slot;
                            animatingItem.to = chestSlots[chestSlotIndex];
                            animatingItem.itemStack = copy;
                            Tween tween = HUDManager.Instance.PlayItemAnimation(
                            itemOverrideSprite,
                            slot.RectTransform.position,
                            chestSlots[chestSlotIndex].RectTransform.position, 0.4f).OnComplete(() =>
                            {
                                // After the 0.4 s flight, the copy's quantity is added to the
                                // chest stack. The copy is then destroyed, the slot redrawn and
                                // the entry dropped from the in-flight list.
                                currentOppenedChest.ChestContent[index].Quantity += animatingItem.itemStack.Quantity;
                                Destroy(animatingItem.itemStack);
                                currentOppenedChest.RefreshSlotAt(index);
                                _tempChestOccupiedIndexes.Remove(animatingItem);
                            });
                            animatingItem.tween = tween;
                            _tempChestOccupiedIndexes.Add(animatingItem);
                        }
                    }
                }
            }
        }
        // Third pass handles what is left. The whole source stack flies to the first chest index
        // that can take it and whose GUI slot has no flight aimed at it.
        if (stack.Quantity > 0)
        {
            // The loop ends once itemsMoved reaches originalQuantity, which the placement below
            // forces, so at most one free index is used.
            for (numberOfSlotsAnimating = 0; numberOfSlotsAnimating < currentOppenedChest.Size && itemsMoved < originalQuantity; numberOfSlotsAnimating++)
            {
                int index = numberOfSlotsAnimating;
                int slotIndex = index % chestSlots.Count;
                if (currentOppenedChest.CanPlaceItemAt(stack, index))
                {
                    if (_tempChestOccupiedIndexes.Find(x => x.to == chestSlots[slotIndex]) == null)
                    {
                        Chest chest = currentOppenedChest;
                        AnimatingItemStack animatingItem = new AnimatingItemStack();
                        animatingItem.from = slot;
                        animatingItem.to = chestSlots[slotIndex];
                        animatingItem.itemStack = stack;
                        _tempChestOccupiedIndexes.Add(animatingItem);
                        int cpage = index / chestSlots.Count;
                        if (cpage != currentChestPage)
                        {
                            // shrink page
                            currentChestPage = cpage;
                            HUDManager.Instance.KillAllItemAnimations();
                        }
                        Tween tween = HUDManager.Instance.PlayItemAnimation(
                        itemOverrideSprite,
                        slot.GetRectTransform().position,
                        chestSlots[slotIndex].GetRectTransform().position, 0.4f).OnComplete(() =>
                        {
                            // The stack object itself is put into the chest only when its flight
                            // completes.
                            chest.SetItem(stack, index);
                            _tempChestOccupiedIndexes.Remove(animatingItem);
                        });
                        animatingItem.tween = tween;
                        itemsMoved = originalQuantity;
                    }
                }
            }
        }

        // When everything was counted as moved, the bag slot is cleared. The stack object is
        // destroyed only if it was emptied into flying stacks; otherwise it is the object being
        // placed in the chest.
        if (originalQuantity == itemsMoved)
        {
            slot.SetItemStack(null);
            if (stack.Quantity == 0)
            {
                Destroy(stack.gameObject);
            }
        }
        else
        {
            slot.UpdateItem();
        }

        PlayPickItemSound();
        // If the tracked chest page changed, the GUI slots are rebound to the chest.
        int newSlots = currentChestPage * chestSlots.Count;
        if (currentGUIPage != newSlots)
        {
            currentGUIPage = newSlots;
            SetChestSlots(currentOppenedChest);
        }
        return itemsMoved;
    }

    /// <summary>
    /// Lays out the chest's non-empty stacks over the box in the world: shown item n goes to column
    /// n % columnsInPreview and row n / columnsInPreview. With the defaults, the fifth shown item
    /// (n = 4) sits at column 1, row 1, offset (-3,-3)+(5,5) = (2,2) from the box.
    /// </summary>
    public static void UpdateSalesBoxPreview(Chest salesBox)
    {
        if (salesBox)
        {
            int cubesShown = 0;
            foreach (var item in salesBox.ChestContent)
            {
                if (item)
                {
                    if (cubesShown < itemsToShowInPreview)
                    {
                        int y = cubesShown / columnsInPreview;
                        int x = cubesShown % columnsInPreview;

                        item.transform.position =
                        salesBox.transform.position
                        + padding
                        + new Vector3(x * gridSize.x, y * gridSize.y);

                        item.ShowArt();
                        // Stops any tween still moving the item so it cannot pull it off its
                        // preview cell. Stacks past the limit are hidden.
                        item.transform.DOKill();
                        item.depthOrderer.SetOver(salesBox.depthOrderer); // order them over box
                        cubesShown++;
                    }
                    else
                    {
                        item.Hide();
                    }
                }
            }
        }
    }
}
