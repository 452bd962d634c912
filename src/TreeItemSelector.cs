/*
 * Drives a tabbed, paged grid of inventory slots for browsing item lists, with keyboard or gamepad
 * navigation through Unity's EventSystem. Callers fill tabs with SetTabInfo and SetTabPageInfo.
 * SelectTab then picks a page, and SetItems and RefreshCurrentItems lay that page into the slots.
 * Moves come from each slot's SelectableEvents as directions, and SelectSlot(Vector2) turns them
 * into a target slot or a page change. OnSlotSelected records the slot once the EventSystem
 * selects it and raises the change events. Pages of exactly 5 or 10 items use another layout with
 * two side slots at indices -1 and -2, and weapon-family pages also show slot 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Slot 0 is the weapon-family slot, slots 1 to 4 form the top row and slots 5 to 8 the bottom row,
/// as the navigation code assumes. The two side slots stand outside the slots list.
/// </summary>
public class TreeItemSelector : MonoBehaviour
{
    [Header("Slots")]
    public Image imageFirstArrowUp;
    public Image imageFirstArrowDown;
    /// <summary>
    /// Tints for each filled slot's item image: locked when the item's unlocked flag is false,
    /// unlocked otherwise, including when the item has no flag.
    /// </summary>
    public Color colorLocked = Color.black;
    public Color colorUnlocked = Color.white;
    public Color colorCommonSlotUnavailable;
    public List<InventorySlotGUI> slots;
    [Header("Tabs")]
    public Transform tabsParent;
    public Text textSelectedTabName;
    public Color32 colorTabSelected;

    /// <summary>
    /// One tab, built in Awake for each child of tabsParent. Its name and pages are filled in later
    /// by SetTabInfo and SetTabPageInfo.
    /// </summary>
    [Serializable]
    private class TabInfo
    {
        public string name;
        /// <summary>
        /// Paused, reusable sequence that raises and tints the tab. It plays forward when the tab
        /// becomes selected and backwards when the tab is left.
        /// </summary>
        public Sequence selectedAnimation;
        public List<PageInfo> pages;
    }

    /// <summary>
    /// The lists run in parallel by item index, so unlocked[j] and seen[j] describe items[j].
    /// Shorter flag lists are tolerated by the range checks in RefreshCurrentItems and
    /// MarkCurrentAsSeen.
    /// </summary>
    [Serializable]
    private class PageInfo
    {
        public List<ItemMaster> items;
        public List<bool> unlocked;
        public List<bool> seen;
        /// <summary>
        /// Shows slot 0 and shifts items so that slot i holds item i. The layout ignores it on
        /// pages of 5 or 10 items.
        /// </summary>
        public bool isWeaponFamily;
    }

    [Header("Page")]
    public CustomScrollbar scrollbar;
    /// <summary>
    /// Side slots, used only on pages of 5 or 10 items. They report themselves as slot indices -1
    /// (up) and -2 (down).
    /// </summary>
    public InventorySlotGUI upNonFamilySlot;
    public InventorySlotGUI downNonFamilySlot;

    private List<TabInfo> _tabs = new List<TabInfo>();

    private TabInfo _selectedTab;
    private PageInfo _selectedPage;
    private InventorySlotGUI _selectedSlot;
    private int _selectedTabIndex;
    private int _selectedPageIndex;
    /// <summary>
    /// Starts at -1 before any slot is selected. Afterwards -1 and -2 also name the side slots. It
    /// is written by OnSlotSelected and directly by the side-slot moves.
    /// </summary>
    private int _selectedSlotIndex = -1;

    /// <summary>
    /// Working references to the selected page's lists. Because SetItems stores the same list
    /// objects, marks written by MarkCurrentAsSeen appear here on the next refresh.
    /// </summary>
    private List<ItemMaster> _items;
    private List<bool> _seen;
    private List<bool> _unlocked;

    private Tween _tweenArrowUp;
    private Tween _tweenArrowDown;

    public int TabCount { get { return _tabs?.Count ?? 0; } }
    public int SelectedTab { get { return _selectedTabIndex; } }
    /// <summary>
    /// Null until a slot has been selected.
    /// </summary>
    public ItemStack SelectedItem { get { return _selectedSlot ? _selectedSlot.itemStack : null; } }

    public event Action<ItemStack> OnSelectedItemChange;
    public event Action<int> OnSelectedIndexChange;
    public event Action<int> OnSelectedTabChange;
    public event Action<int> OnSelectedPageChange;
    public event Action<int, InventorySlotGUI> OnSelectedSlotChange;

    /// <summary>
    /// Builds one TabInfo per child of tabsParent in child order, so tab indices follow the
    /// hierarchy, and wires every slot's select and move events. Each tab's animation moves the
    /// child's first child up by 10 from its current position and fades its Image to
    /// colorTabSelected over 0.2 seconds.
    /// </summary>
    private void Awake()
    {
        if (tabsParent)
        {
            foreach (Transform child in tabsParent)
            {
                Sequence seq = DOTween.Sequence();
                seq.Insert(0, (child.GetChild(0) as RectTransform).DOAnchorPosY(10, 0.2f).SetRelative());
                seq.Insert(0, child.GetChild(0).GetComponent<Image>().DOColor(colorTabSelected, 0.2f));
                seq.SetAutoKill(false).SetRecyclable(true).Pause();
                _tabs.Add(new TabInfo { selectedAnimation = seq, pages = new List<PageInfo>() });
            }
        }

        for (int i = 0; i < slots.Count; i++)
        {
            SelectableEvents events = slots[i].gameObject.GetOrAddComponent<SelectableEvents>();
            // Copy of the loop variable, so each lambda reports its own slot rather than the final
            // value of i.
            int index = i;
            events.OnSelectEvent += () => OnSlotSelected(index);
            events.OnMoveEvent += dir => SelectSlot(dir);
        }

        // Side slots report -1 for up and -2 for down, matching SelectSlot(int) and
        // OnSlotSelected.
        SelectableEvents events2 = upNonFamilySlot.gameObject.GetOrAddComponent<SelectableEvents>();
        events2.OnSelectEvent += () => OnSlotSelected(-1);
        events2.OnMoveEvent += SelectSlot;
        events2 = downNonFamilySlot.gameObject.GetOrAddComponent<SelectableEvents>();
        events2.OnSelectEvent += () => OnSlotSelected(-2);
        events2.OnMoveEvent += SelectSlot;
    }

    /// <summary>
    /// Out-of-range indices are ignored. The header text changes at once only if this tab is the
    /// one shown.
    /// </summary>
    public void SetTabInfo(int index, string name)
    {
        if (index >= 0 && index < _tabs.Count)
        {
            TabInfo info = _tabs[index];
            info.name = name;
            if (_selectedTabIndex == index)
            {
                textSelectedTabName.text = info.name;
            }
        }
    }

    /// <summary>
    /// Adds empty pages until pageIndex exists, then copies the given lists into that page, so
    /// later changes to the caller's lists do not reach it. Each list must be non-null for
    /// AddRange. Example: for a tab with one page, pageIndex 2 adds pages 1 and 2, and page 1 stays
    /// empty.
    /// </summary>
    public void SetTabPageInfo(int tabIndex, int pageIndex, List<ItemMaster> items, List<bool> unlocked, List<bool> seen, bool isWeaponFamily)
    {
        if (tabIndex >= 0 && tabIndex < _tabs.Count)
        {
            TabInfo info = _tabs[tabIndex];
            while (info.pages.Count <= pageIndex)
            {
                info.pages.Add(new PageInfo
                {
                    items = new List<ItemMaster>(),
                    unlocked = new List<bool>(),
                    seen = new List<bool>()
                });
            }
            PageInfo pageInfo = info.pages[pageIndex];
            pageInfo.items.Clear();
            pageInfo.items.AddRange(items);
            pageInfo.unlocked.Clear();
            pageInfo.unlocked.AddRange(unlocked);
            pageInfo.seen.Clear();
            pageInfo.seen.AddRange(seen);
            pageInfo.isWeaponFamily = isWeaponFamily;

            // When the updated tab is on screen, the current page is redrawn and a slot is
            // reselected. With no slot selected yet (-1), selection starts on slot 0 for weapon
            // families and on slot 1 otherwise, the first slot that shows an item.
            if (_selectedTab != null && _selectedTabIndex == tabIndex)
            {
                scrollbar.transform.parent.gameObject.SetActive(_selectedTab.pages.Count > 1);
                scrollbar.SetMaxStep(_selectedTab.pages.Count);
                SelectPage(_selectedPageIndex);
                SelectSlot(_selectedSlotIndex == -1 ? isWeaponFamily ? 0 : 1 : _selectedSlotIndex);
            }
        }
    }

    /// <summary>
    /// Selects page 0 and then an opening slot: the up side slot on pages of 5 or 10 items, slot 1
    /// otherwise. The scrollbar is shown only when there is more than one page, and it gets one
    /// step per page.
    /// </summary>
    public void SelectTab(int index)
    {
        if (_selectedTab != null)
        {
            _selectedTab.selectedAnimation.PlayBackwards();
        }
        if (index >= 0 && index < _tabs.Count)
        {
            _selectedTab = _tabs[index];
            _selectedTab.selectedAnimation.PlayForward();
            _selectedTabIndex = index;
            textSelectedTabName.text = _selectedTab.name;
            scrollbar.transform.parent.gameObject.SetActive(_selectedTab.pages.Count > 1);
            scrollbar.SetMaxStep(_selectedTab.pages.Count);

            if (OnSelectedTabChange != null)
            {
                OnSelectedTabChange(SelectedTab);
            }

            SelectPage(0);
            if (_selectedPage != null)
            {
                int slotIndex;
                if (IsSpecialPage())
                {
                    slotIndex = -1;
                }
                else if (_selectedPage.isWeaponFamily)
                {
                    slotIndex = 1;
                }
                else
                {
                    slotIndex = 1;
                }
                SelectSlot(slotIndex);
            }
        }
    }

    /// <summary>
    /// Needs a selected tab because it reads _selectedTab.pages, so call SelectTab first. The
    /// special-page check uses the new page's items, since _items still holds the previous page
    /// until SetItems runs.
    /// </summary>
    public void SelectPage(int index)
    {
        if (index >= 0 && index < _selectedTab.pages.Count)
        {
            _selectedPage = _selectedTab.pages[index];
            _selectedPageIndex = index;
            SetItems(_selectedPage.items, _selectedPage.unlocked, _selectedPage.seen, _selectedPage.isWeaponFamily && !IsSpecialPage(_selectedPage.items));
            scrollbar.SetStep(index);

            if (OnSelectedPageChange != null)
            {
                OnSelectedPageChange(_selectedPageIndex);
            }
        }
    }

    /// <summary>
    /// Wraps with modulo: with 3 tabs, tab 2 goes to tab 0.
    /// </summary>
    public int SelectNextTab()
    {
        SelectTab((SelectedTab + 1) % _tabs.Count);
        return SelectedTab;
    }

    public int SelectPreviousTab()
    {
        // Adding the tab count keeps the value non-negative: with 3 tabs, tab 0 gives (0 + 3 - 1)
        // % 3 = 2.
        SelectTab((SelectedTab + _tabs.Count - 1) % _tabs.Count);
        return SelectedTab;
    }

    /// <summary>
    /// Clears the EventSystem selection before redrawing, so the caller must select a slot
    /// afterwards. Passing isWeaponFamily false makes RefreshCurrentItems skip slot 0 and start the
    /// items at slot 1.
    /// </summary>
    public void SetItems(List<ItemMaster> items, List<bool> unlocked = null, List<bool> seen = null, bool isWeaponFamily = false)
    {
        _items = items;
        _unlocked = unlocked;
        _seen = seen;
        DeselectSlot();
        ChangeFirstSlotState(isWeaponFamily);
        RefreshCurrentItems(!isWeaponFamily);
    }

    /// <summary>
    /// Slot 0 and its two arrows are visible only on weapon-family pages.
    /// </summary>
    private void ChangeFirstSlotState(bool isWeaponFamily)
    {
        imageFirstArrowUp.enabled = isWeaponFamily;
        imageFirstArrowDown.enabled = isWeaponFamily;
        slots[0].gameObject.SetActive(isWeaponFamily);
    }

    /// <summary>
    /// Does nothing on the first page. On a regular page it keeps the column: slot 7 becomes Max(0,
    /// 6) % 4 + 1 = 3, and slot 0 or a side slot becomes slot 1.
    /// </summary>
    public void MovePageUp()
    {
        int pageIndex = Mathf.Max(0, _selectedPageIndex - 1);
        if (pageIndex != _selectedPageIndex)
        {
            SelectPage(pageIndex);
            if (IsSpecialPage())
            {
                // A 5-item page hides its down side slot, so the up one is taken there.
                SelectSlot(_items.Count == 5 ? -1 : -2);
            }
            else
            {
                SelectSlot(Mathf.Max(0, _selectedSlotIndex - 1) % 4 + 1);
            }
        }
    }

    /// <summary>
    /// Does nothing on the last page. On a page of 5 or 10 items it lands on the up side slot;
    /// otherwise it keeps the column the same way MovePageUp does.
    /// </summary>
    public void MovePageDown()
    {
        int pageIndex = Mathf.Min(_selectedPageIndex + 1, _selectedTab.pages.Count - 1);
        if (pageIndex != _selectedPageIndex)
        {
            SelectPage(pageIndex);
            if (IsSpecialPage())
            {
                SelectSlot(-1);
            }
            else
            {
                SelectSlot(Mathf.Max(0, _selectedSlotIndex - 1) % 4 + 1);
            }
        }
    }

    /// <summary>
    /// Pages with exactly 5 or 10 items use the side-slot layout. Because this reads _items, it
    /// reflects the page last passed to SetItems.
    /// </summary>
    public bool IsSpecialPage()
    {
        return _items.Count == 5 || _items.Count == 10;
    }

    private bool IsSpecialPage(List<ItemMaster> items)
    {
        return items.Count == 5 || items.Count == 10;
    }

    /// <summary>
    /// Only -1, -2 and indices inside slots have any effect. The EventSystem ignores a request to
    /// select the object that is already selected, so clearing the selection first makes the select
    /// event fire again and OnSlotSelected run.
    /// </summary>
    public void SelectSlot(int slotIndex)
    {
        if (slotIndex < 0 && slotIndex > -3)
        {
            GameObject selected = slotIndex == -1 ? upNonFamilySlot.gameObject : downNonFamilySlot.gameObject;
            DeselectSlot();
            EventSystem.current.SetSelectedGameObject(selected);
        }

        if (slotIndex >= 0 && slotIndex < slots.Count)
        {
            DeselectSlot();
            EventSystem.current.SetSelectedGameObject(slots[slotIndex].gameObject);
        }
    }

    public void DeselectSlot()
    {
        EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// Turns a move direction from the selected slot into a new slot, or into a page change at the
    /// top or bottom edge. Special pages handle the side slots first and return. Any other move
    /// falls through to the grid rules below, where nextSlotIndex stays -1 when nothing should be
    /// selected.
    /// </summary>
    private void SelectSlot(Vector2 dir)
    {
        int nextSlotIndex = -1;
        if (IsSpecialPage())
        {
            // On a 5-item page the bottom row is hidden, so any move with a downward part is
            // dropped.
            if (_items.Count == 5 && dir.y < 0)
            {
                return;
            }

            // A mostly leftward move from the start of a row steps onto that row's side slot.
            if ((_selectedSlotIndex == 1 || _selectedSlotIndex == 5) && dir.x < 0 && Math.Abs(dir.y) < Math.Abs(dir.x))
            {
                _selectedSlotIndex = _selectedSlotIndex == 1 ? -1 : -2;
                DeselectSlot();
                SelectSlot(_selectedSlotIndex);
                return;
            }
            else if (_selectedSlotIndex == -1)
            {
                // From the up side slot, down goes to the down side slot and up turns the page.
                // Horizontal moves count only when there is no vertical part: right enters slot 1
                // and left wraps to slot 4.
                if (dir.y < 0)
                {
                    _selectedSlotIndex = -2;
                    DeselectSlot();
                    SelectSlot(_selectedSlotIndex);
                    return;
                }
                else if (dir.y > 0)
                {
                    MovePageUp();
                    return;
                }
                else if (dir.x > 0)
                {
                    _selectedSlotIndex = 1;
                    DeselectSlot();
                    SelectSlot(_selectedSlotIndex);
                    return;
                }
                else if (dir.x < 0)
                {
                    _selectedSlotIndex = 4;
                    DeselectSlot();
                    SelectSlot(_selectedSlotIndex);
                    return;
                }
            }
            else if (_selectedSlotIndex == -2)
            {
                // Mirrors the up side slot one row lower: right enters slot 5 and left wraps to
                // slot 8.
                if (dir.y > 0)
                {
                    _selectedSlotIndex = -1;
                    DeselectSlot();
                    SelectSlot(_selectedSlotIndex);
                    return;
                }
                else if (dir.y < 0)
                {
                    MovePageDown();
                    return;
                }
                else if (dir.x > 0)
                {
                    _selectedSlotIndex = 5;
                    DeselectSlot();
                    SelectSlot(_selectedSlotIndex);
                    return;
                }
                else if (dir.x < 0)
                {
                    _selectedSlotIndex = 8;
                    DeselectSlot();
                    SelectSlot(_selectedSlotIndex);
                    return;
                }
            }
            else if (_selectedSlotIndex == 4 && dir.x > 0)
            {
                // Right from the end of a row wraps round to that row's side slot, which sits
                // before the row's first slot.
                _selectedSlotIndex = -1;
                DeselectSlot();
                SelectSlot(_selectedSlotIndex);
                return;
            }
            else if (_selectedSlotIndex == 8 && dir.x > 0)
            {
                _selectedSlotIndex = -2;
                DeselectSlot();
                SelectSlot(_selectedSlotIndex);
                return;
            }
        }
        // Slot 0 sits left of both rows: up or right goes to slot 1, down to slot 5, and left
        // wraps to slot 4. The checks on nextSlotIndex let the first matching rule win.
        if (_selectedSlotIndex == 0)
        {
            if (dir.y > 0 || dir.x > 0)
            {
                if (nextSlotIndex == -1)
                {
                    nextSlotIndex = 1;
                }
            }

            if (dir.y < 0 && nextSlotIndex == -1)
            {
                nextSlotIndex = 5;
            }

            if (dir.x < 0 && nextSlotIndex == -1)
            {
                nextSlotIndex = 4;
            }
        }
        else
        {
            // On weapon-family pages slot 0 closes each row's wrap: left from the start of a row
            // or right from its end goes to slot 0.
            if (_selectedPage.isWeaponFamily && (_selectedSlotIndex == 1 || _selectedSlotIndex == 5) && dir.x < 0)
            {
                nextSlotIndex = 0;
                goto end;
            }

            if (_selectedPage.isWeaponFamily && (_selectedSlotIndex == 4 || _selectedSlotIndex == 8) && dir.x > 0)
            {
                nextSlotIndex = 0;
                goto end;
            }

            if (dir.y < 0)
            {
                // Down from the top row moves four slots ahead. From the bottom row it turns the
                // page instead and leaves nextSlotIndex at -1.
                if (_selectedSlotIndex < 5)
                {
                    nextSlotIndex = _selectedSlotIndex + 4;
                }

                if (_selectedSlotIndex >= 5)
                {
                    MovePageDown();
                }
            }
            else if (dir.y > 0)
            {
                if (_selectedSlotIndex < 5)
                {
                    MovePageUp();
                }

                if (_selectedSlotIndex >= 5)
                {
                    nextSlotIndex = _selectedSlotIndex - 4;
                }
            }
            else
            {

                // Horizontal moves wrap inside the row: right from slot 4 goes to slot 1, and left
                // from slot 5 goes to slot 8.
                int first = _selectedSlotIndex < 5 ? 1 : 5;
                int last = _selectedSlotIndex < 5 ? 4 : 8;

                if (dir.x < 0)
                {
                    nextSlotIndex = _selectedSlotIndex == first ? last : _selectedSlotIndex - 1;
                }

                if (dir.x > 0)
                {
                    nextSlotIndex = _selectedSlotIndex == last ? first : _selectedSlotIndex + 1;
                }
            }
        }
        // MovePageUp and MovePageDown select their own slot, so those paths leave nextSlotIndex at
        // -1 and skip this call.
        end: if (nextSlotIndex != -1)
        {
            SelectSlot(nextSlotIndex);
        }
    }

    /// <summary>
    /// Runs from the slot's select event, so this is where the selection actually changes. The
    /// index sent to OnSelectedIndexChange is shifted by one on regular non-family pages, where
    /// slot 1 shows the first item, so slot 3 reports 2. On weapon-family and special pages the
    /// slot index passes through unchanged, with the side slots as -1 and -2.
    /// </summary>
    private void OnSlotSelected(int index)
    {
        _selectedSlotIndex = index;
        if (index < 0)
        {
            _selectedSlot = index == -1 ? upNonFamilySlot : downNonFamilySlot;
        } else
        {
            _selectedSlot = slots[index];
        }
        int itemIndexOffset = _selectedPage.isWeaponFamily ? 0 : 1;
        if (IsSpecialPage())
        {
            itemIndexOffset = 0;
        }


        if (OnSelectedIndexChange != null)
        {
            OnSelectedIndexChange(index - itemIndexOffset);
        }

        if (OnSelectedItemChange != null)
        {
            OnSelectedItemChange(_selectedSlot.itemStack);
        }
        if (OnSelectedSlotChange != null)
        {
            OnSelectedSlotChange(index, _selectedSlot);
        }
    }

    /// <summary>
    /// Lays _items into the slots, working on a copy of the slots list so the special layout can
    /// reorder entries without touching the field. Every slot except slot 0, the down side slot and
    /// every arrow under Slots/Arrows are first made visible, then hidden again as the layout
    /// needs.
    /// </summary>
    private void RefreshCurrentItems(bool ignoreFirstSlot = false)
    {
        if (_items == null)
        {
            return;
        }

        List<InventorySlotGUI> slots = this.slots.ToList();
        bool skipFirstSlot = ignoreFirstSlot;
        for (int i = 1; i < slots.Count; i++)
        {
            slots[i].gameObject.SetActive(true);
        }
        downNonFamilySlot.gameObject.SetActive(true);
        bool seeDownNonFamilySlot = false;
        IList<GameObject> arrows = transform.Find("Slots").Find("Arrows").GetAllChilds();
        foreach (var a in arrows)
        {
            a.SetActive(true);
        }
        // In the special layout the up side slot replaces slot 0 and the down side slot goes in at
        // position 5. The list then reads up side slot, slots 1-4, down side slot, then slots 5
        // onward, and the items map one to one onto it.
        if (IsSpecialPage())
        {
            slots.RemoveAt(0);
            slots.Insert(0, upNonFamilySlot);
            slots.Insert(5, downNonFamilySlot);
            skipFirstSlot = false;
            _items = _items.Where(x => x != null);
            // A 5-item page hides every entry from position 5 on, along with the arrow at the same
            // child index. seeDownNonFamilySlot stops the final step from showing the down side
            // slot again.
            if (_items.Count == 5)
            {
                for (int i = 5; i < slots.Count; i++)
                {
                    slots[i].gameObject.SetActive(false);
                    if (arrows.Count > i)
                    {
                        arrows[i].gameObject.SetActive(false);
                    }
                }
                downNonFamilySlot.gameObject.SetActive(false);
                seeDownNonFamilySlot = true;
            }
        }
        for (int i = 0; i < slots.Count; i++)
        {
            // When skipping, list position i shows item i - 1: on a non-family page slot 1 shows
            // item 0 and slot 0 is emptied.
            if (i == 0 && skipFirstSlot)
            {
                slots[i].SetItem(null, 0);
            }
            else
            {
                int j = i - (skipFirstSlot ? 1 : 0);
                if (j >= _items.Count)
                {
                    slots[i].SetItem(null, 0);
                }
                else if (j > _items.Count)
                {
                    slots[i].SetItem(null, 0);
                }
                else
                {
                    slots[i].SetItem(_items[j], 0);
                    slots[i].DisableExclamation();
                    // The exclamation marks an unseen item, but only when the item is unlocked or
                    // the page has no unlock flags at all.
                    if (_seen != null && j < _seen.Count && !_seen[j])
                    {
                        if (_unlocked == null || _unlocked.Count == 0 || (_unlocked != null && j < _unlocked.Count && _unlocked[j]))
                        {
                            slots[i].EnableExclamation();
                        }
                    }
                    if (_unlocked != null && j < _unlocked.Count)
                    {
                        slots[i].imageItem.color = !_unlocked[j] ? colorLocked : colorUnlocked;
                    }
                    else
                    {
                        slots[i].imageItem.color = colorUnlocked;
                    }
                }
            }
        }

        // Both side slots are visible only on special pages.
        upNonFamilySlot.gameObject.SetActive(IsSpecialPage());
        if (!seeDownNonFamilySlot)
        {
            downNonFamilySlot.gameObject.SetActive(IsSpecialPage());
        }
    }

    /// <summary>
    /// Marks the selected slot's item as seen in the page's own list, under the same unlocked rule
    /// as the exclamation. The mark appears the next time RefreshCurrentItems runs.
    /// </summary>
    public void MarkCurrentAsSeen()
    {
        if (_selectedPage != null && _selectedPage.seen != null)
        {
            // Turns the slot into the index of the item it shows. On non-family pages slot 1 holds
            // item 0. On special pages the side slots hold items 0 and 5 and slots 5-8 items 6-9.
            int index = _selectedSlotIndex - (_selectedPage.isWeaponFamily ? 0 : 1);
            if (IsSpecialPage())
            {
                // Example: on a special page slot 7 gives item 8, and the down side slot gives
                // item 5.
                index = _selectedSlotIndex == -1 ? 0 : _selectedSlotIndex == -2 ? 5 : _selectedSlotIndex < 5 ? _selectedSlotIndex : _selectedSlotIndex + 1;
            }
            if (index >= 0 && index < _selectedPage.seen.Count)
            {
                if (_selectedPage.unlocked == null || _selectedPage.unlocked.Count == 0 || (_selectedPage.unlocked != null && index < _selectedPage.unlocked.Count && _selectedPage.unlocked[index]))
                {
                    _selectedPage.seen[index] = true;
                    Debug.Log("Seen: " + index);
                }
            }
        }
    }
}
