/*
 * Shows a list of items in a fixed grid of slots that scrolls by rows or by whole pages, with
 * optional tabs that each hold their own item lists. Awake builds the tabs from tabsParent's
 * children and wires each slot's select and move events. SelectTab and SetTabInfo feed SetItems,
 * which resets paging and has RefreshCurrentItems fill the slots starting at _startIndex. Moves
 * become SelectSlot calls on the EventSystem, and the resulting selection comes back through
 * OnSlotSelected to raise the change events. The unlocked, seen and quantities lists run parallel
 * to the items by data index and may be null or shorter.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemSelector : MonoBehaviour
{
    [Header("Slots")]
    public List<InventorySlotGUI> slots;

    public Color colorLocked = Color.black;
    public Color colorUnlocked = Color.white;

    [Header("Tabs")]
    public Transform tabsParent;
    public Text textSelectedTabName;
    public Color32 colorTabSelected;
    public bool animateTabColor;
    public bool disableEmptyTabs;

    [Space]
    public int columns = 4;

    [Header("Page")]
    public CustomScrollbar scrollbar;

    private bool _atTopPage;
    private bool _atBottomPage;

    private Tween _tweenArrowUp;
    private Tween _tweenArrowDown;

    /// <summary>
    /// Filled only in Awake from tabsParent's children, and every tab method indexes into it.
    /// </summary>
    private List<TabInfo> tabs = new List<TabInfo>();

    private TabInfo _selectedTab;
    private int _selectedIndex;
    private InventorySlotGUI _selectedSlot;
    private int _page;
    /// <summary>
    /// Counts the rows scrolled by DragPage since _page last changed. It goes negative after upward
    /// drags.
    /// </summary>
    private int _pageRowOffset;
    private int _startIndex;
    private int _maxStartIndex;
    private List<ItemMaster> _items;
    private List<bool> _unlocked;
    private List<bool> _seen;
    private List<int> _quantities;

    public int TabCount
    {
        get
        {
            if (tabs == null)
                return 0;
            return tabs.Count;
        }
    }

    public int SelectedTab { get; private set; }
    public ItemMaster SelectedItem { get { return _selectedSlot ? _selectedSlot.item : null; } }
    public int SelectedItemIndex { get { return _selectedIndex + _startIndex; } }

    public event Action<ItemMaster> OnSelectedItemChange;
    public event Action<int> OnSelectedIndexChange;
    public event Action<int> OnSelectedTabChange;
    public event Action<int, InventorySlotGUI> OnSelectedSlotChange;
    public event Action<int, InventorySlotGUI> OnItemChangedInSlot;

    /// <summary>
    /// Number of slots
    /// </summary>
    private int size
    {
        get
        {
            return slots.Count;
        }
    }

    /// <summary>
    /// Get max page index. Start for 0
    /// </summary>
    private int _maxPage
    {
        get
        {
            if (_items == null)
                return 0;

            // Integer division: 23 items in 12 slots give 1, and 24 items give 2.
            return _items.Count / slots.Count;
        }
    }

    [System.Serializable]
    private class TabInfo
    {
        public string name;
        public Transform transform;
        public Tween selectedAnimation;
        public Tween notDiscoveredAnimation;
        public List<ItemMaster> items;
        public List<bool> unlocked;
        public List<bool> seen;
        public List<int> quantities;
    }

    private void Awake()
    {
        if (tabsParent)
        {
            foreach (Transform tabTransform in tabsParent)
            {
                // Both sequences are kept alive and paused so SelectTab can play them forward and
                // backward repeatedly.
                Sequence selectedAnimation = DOTween.Sequence().SetAutoKill(false).SetRecyclable(true).Pause();
                selectedAnimation.Insert(0, (tabTransform.GetChild(0) as RectTransform).DOAnchorPosY(10f, 0.2f).SetRelative());
                if (animateTabColor)
                    selectedAnimation.Insert(0, tabTransform.GetChild(0).GetComponent<Image>().DOColor(colorTabSelected, 0.2f));

                Sequence notDiscoveredAnimation = DOTween.Sequence().SetAutoKill(false).SetRecyclable(true).Pause();
                notDiscoveredAnimation.Insert(0, (tabTransform.GetChild(0) as RectTransform).DOAnchorPosY(- 10f, 0.2f).SetRelative());

                tabs.Add(new TabInfo()
                {
                    name = string.Empty,
                    transform = tabTransform,
                    selectedAnimation = selectedAnimation,
                    notDiscoveredAnimation = notDiscoveredAnimation,
                    items = new List<ItemMaster>(),
                    unlocked = new List<bool>(),
                    seen = new List<bool>(),
                    quantities = new List<int>()
                });
            }
        }

        for (int i = 0; i < size; i++)
        {
            SelectableEvents selectableEvents = slots[i].gameObject.GetOrAddComponent<SelectableEvents>();
            // Copied on each iteration so each handler captures its own slot position.
            int index = i;

            selectableEvents.OnSelectEvent += () =>
            {
                OnSlotSelected(index);
            };

            selectableEvents.OnMoveEvent += (Vector2 dir) =>
            {
                // Up is positive y but rows grow downward, so y is negated. With 4 columns, moving
                // up from slot 5 targets slot 1 and moving right targets slot 6. SelectSlot
                // ignores targets off the grid or on empty slots.
                SelectSlot(index + (Mathf.RoundToInt(dir.y) * -1) * columns + Mathf.RoundToInt(dir.x));
            };

            // Upper boundary.
            if (i < columns)
            {
                // The general handler finds no slot above the top row, so an upward move here
                // scrolls the view up one row instead. A downward move from the bottom row works
                // the same way.
                selectableEvents.OnMoveEvent += (Vector2 dir) =>
                {
                    if (dir.y > 0)
                        DragPageUp();
                };
            }

            // Lower boundary.
            if (i >= (size - columns))
            {
                selectableEvents.OnMoveEvent += (Vector2 dir) =>
                {
                    if (dir.y < 0)
                        DragPageDown();
                };
            }

            // Right boundary.
            if ((i % columns) == (columns - 1))
            {
                // Added after the general handler, so this wrap back to the row's first slot is
                // the selection that remains. With 4 columns, moving right from slot 3 ends on
                // slot 0.
                selectableEvents.OnMoveEvent += (Vector2 dir) =>
                {
                    if (dir.x > 0)
                        SelectSlot(index - columns + 1);
                };
            }

            // Left boundary.
            if ((i % columns) == 0)
            {
                // Moving left from the first column wraps to the row's last slot, for example from
                // slot 4 to slot 7.
                selectableEvents.OnMoveEvent += (Vector2 dir) =>
                {
                    if (dir.x < 0)
                        SelectSlot(index + columns - 1);
                };
            }
        }
    }

    public void Refresh()
    {
        RefreshCurrentItems(_startIndex);
    }

    public void SelectTab(int index)
    {
        if (index < 0 || index >= tabs.Count)
            return;

        // When empty tabs are disabled, an empty tab is swapped for the next non-empty one.
        if (disableEmptyTabs && tabs[index].items.Count == 0)
            index = GetNextNonEmptyTab(index);

        if (_selectedTab != null)
            _selectedTab.selectedAnimation.PlayBackwards();

        _selectedTab = tabs[index];
        textSelectedTabName.text = _selectedTab.name;
        _selectedTab.selectedAnimation.PlayForward();

        SelectedTab = index;

        OnSelectedTabChange?.Invoke(SelectedTab);

        // Passes the tab's own lists, so MarkCurrentAsSeen writes straight into the tab's seen
        // list.
        SetItems(_selectedTab.items, _selectedTab.unlocked, _selectedTab.seen, _selectedTab.quantities);
        SelectSlot(0);
    }

    public int SelectNextTab()
    {
        // If there is an item selected deselect it first.
        DeselectSlot();

        // Get the next index.
        int nextTabIndex = GetNextNonEmptyTab(SelectedTab);
        SelectTab(nextTabIndex);

        return SelectedTab;
    }

    private int GetNextNonEmptyTab(int tab)
    {
        // Wraps around: with 3 tabs, the tab after 2 is 0. When empty tabs are disabled they are
        // skipped, so from tab 0, with tab 1 empty and tab 2 filled, the result is 2.
        int nextTabIndex = (tab + 1) % tabs.Count;
        if (disableEmptyTabs && tabs[nextTabIndex].items.Count == 0)
        {
            int tabCount = tabs.Count;
            nextTabIndex = (nextTabIndex + 1) % tabCount;
            if (disableEmptyTabs && tabs[nextTabIndex].items.Count == 0)
            {
                // The loop body is empty and the loop steps at most once per tab. If every tab is
                // empty, it stops on an empty index.
                for (int i = 0; tabs[nextTabIndex].items.Count == 0 && i < tabCount; i++, nextTabIndex = (nextTabIndex + 1) % tabCount) ;
            }
        }

        return nextTabIndex;
    }

    public int SelectPreviousTab()
    {
        // If there is an item selected deselect it first.
        DeselectSlot();

        // Get the next index.
        int tabCount = tabs.Count;
        // Adding tabCount - 1 instead of subtracting 1 keeps the sum non-negative, so with 3 tabs
        // the tab before 0 is 2.
        int nextTabIndex = (SelectedTab + (tabCount - 1)) % tabCount;
        if (disableEmptyTabs && tabs[nextTabIndex].items.Count == 0)
            for (int i = 0; tabs[nextTabIndex].items.Count == 0 && i < tabCount; i++, nextTabIndex = (nextTabIndex + (tabCount - 1)) % tabCount);
        SelectTab(nextTabIndex);

        return SelectedTab;
    }

    public void SetItems(List<ItemMaster> items, List<bool> unlocked = null, List<bool> seen = null, List<int> quantities = null)
    {
        // Reset page.
        _page = 0;
        _startIndex = 0;
        _pageRowOffset = 0;

        // The lists are stored by reference, not copied. items must not be null, because its Count
        // is read below.
        _items = items;
        _unlocked = unlocked;
        _seen = seen;
        _quantities = quantities;

        // Max start index. Last page visible when is fully occupied.
        _maxStartIndex = Mathf.CeilToInt(Mathf.Max(0, _items.Count - size) / (float)columns) * columns;

        // Fill slots with initial items.
        RefreshCurrentItems(0);
    }

    /// <summary>
    /// Fills tab index with its name and items; the optional lists run parallel to items. A tab
    /// that is showing is refreshed at once.
    /// </summary>
    public void SetTabInfo(int index, string name, ICollection<ItemMaster> items, ICollection<bool> unlocked = null, ICollection<bool> seen = null, ICollection<int> quantities = null)
    {
        if (index < 0 || index >= tabs.Count)
            return;

        TabInfo tab = tabs[index];
        tab.name = name;
        // Copies the collections, so later changes to the caller's collections do not reach the
        // tab.
        tab.items = items != null ? new List<ItemMaster>(items) : new List<ItemMaster>();
        tab.unlocked = unlocked != null ? new List<bool>(unlocked) : new List<bool>();
        tab.seen = seen != null ? new List<bool>(seen) : new List<bool>();
        tab.quantities = quantities != null ? new List<int>(quantities) : new List<int>();

        if (_selectedTab == tab)
        {
            textSelectedTabName.text = tab.name;
            SetItems(tab.items, tab.unlocked, tab.seen, tab.quantities);
        }
    }

    public int GetIndex()
    {
        return _selectedIndex + _startIndex;
    }

    public void SelectIndex(int index)
    {
        // With 12 slots, index 17 gives page 1 and slot 5, so the view starts at item 12.
        int page = index / size;
        int pageIndex = index % size;

        _page = Mathf.Clamp(page, 0, _maxPage);
        _pageRowOffset = 0;

        _selectedIndex = pageIndex;
        _startIndex = size * _page;

        RefreshCurrentItems(_startIndex);

        SelectSlot(_selectedIndex);
    }

    /// <summary>
    /// Jump a whole page up
    /// </summary>
    public void MovePageUp()
    {
        if (_pageRowOffset <= 0)
        {
            _page = Mathf.Max(_page - 1, 0);
        }
        _pageRowOffset = 0;

        // Moves by up to a full page, stopping at zero; _maxStartIndex is not checked here.
        _startIndex = Mathf.Max(_startIndex - size, 0);
        RefreshCurrentItems(_startIndex);
    }

    /// <summary>
    /// Jump a whole page down
    /// </summary>
    public void MovePageDown()
    {
        // The page advances only when no upward drag is pending, and the offset is cleared either
        // way.
        if (_pageRowOffset >= 0)
        {
            _page = Mathf.Min(_page + 1, _maxPage);
        }
        _pageRowOffset = 0;

        // Moves a full page but never past _maxStartIndex: with 12 slots and a limit of 12, start
        // 0 goes to 12 and then stays there.
        _startIndex = Mathf.Min(_startIndex + size, _maxStartIndex);
        RefreshCurrentItems(_startIndex);
    }

    public void DragPageUp()
    {
        if (_startIndex > 0)
        {
            _pageRowOffset -= 1;
            // size / columns is the number of rows per page. After that many upward drags (3 for
            // 12 slots in 4 columns), _page drops and the offset restarts.
            if (_pageRowOffset == 0 || _pageRowOffset == -(size / columns))
            {
                _page = Mathf.Max(_page - 1, 0);
                _pageRowOffset = 0;
            }

            _startIndex -= columns;
            RefreshCurrentItems(_startIndex);
        }

        // Reselects the same slot position so listeners see the item that now sits there. This
        // runs even when the view is already at the top.
        SelectSlot(_selectedIndex);
    }

    public void DragPageDown()
    {
        if (_startIndex + columns <= _maxStartIndex)
        {
            _pageRowOffset += 1;
            if (_pageRowOffset == 0 || _pageRowOffset == size / columns)
            {
                _page = Mathf.Min(_page + 1, _maxPage);
                _pageRowOffset = 0;
            }

            _startIndex += columns;
            RefreshCurrentItems(_startIndex);
        }

        // The row scrolled into view may be partly empty. In that case focus moves up one row, for
        // example from slot 9 to slot 5 with 4 columns.
        if (slots[_selectedIndex].item == null)
        {
            _selectedIndex -= columns;
        }
        SelectSlot(_selectedIndex);
    }

    public void HideTab(int index)
    {
        if (index < 0 || index >= tabs.Count)
            return;

        TabInfo tab = tabs[index];
        // This only deactivates the tab object, so SelectNextTab and SelectPreviousTab still
        // consider the tab.
        tab.transform.gameObject.SetActive(false);
    }

    public void ShowTab(int index)
    {
        if (index < 0 || index >= tabs.Count)
            return;

        TabInfo tab = tabs[index];
        tab.transform.gameObject.SetActive(true);
    }

    public void SelectSlot(int v)
    {
        if (v < 0 || v >= size)
            return;

        if (slots[v].item == null)
            return;

        // Clearing first makes EventSystem treat the call as a change even when slot v is already
        // selected, which it would otherwise ignore.
        DeselectSlot();
        EventSystem.current.SetSelectedGameObject(slots[v].gameObject);
    }

    public void DeselectSlot()
    {
        EventSystem.current.SetSelectedGameObject(null);
    }

    private void OnSlotSelected(int index)
    {
        _selectedIndex = index;
        _selectedSlot = slots[index];

        if (scrollbar)
            scrollbar.SetStep((index + _startIndex) / columns);

        OnSelectedIndexChange?.Invoke(index + _startIndex);
        OnSelectedItemChange?.Invoke(slots[index].item);
        OnSelectedSlotChange?.Invoke(index, slots[index]);
    }

    /// <summary>
    /// Only updates the seen list. The slot's exclamation clears on the next Refresh.
    /// </summary>
    public void MarkCurrentAsSeen()
    {
        if (_seen == null)
            return;

        int index = _selectedIndex + _startIndex;
        if(_selectedTab != null && _selectedTab.seen != null)
        {
            // Marks an item only if it lies inside the seen list and is unlocked, or marks any
            // such item when there is no unlock data.
            if (index < _selectedTab.seen.Count && (_selectedTab.unlocked == null || _selectedTab.unlocked.Count == 0 || (_selectedTab.unlocked != null && index < _selectedTab.unlocked.Count && _selectedTab.unlocked[index])))
            {
                _selectedTab.seen[index] = true;
                Debug.Log("Seen: " + index);
            }
        }
        else if (index < _seen.Count)
        {
            // Without a selected tab's lists, the list given to SetItems is marked directly.
            _seen[index] = true;
        }
    }

    private void RefreshCurrentItems(int startIndex)
    {
        if (_items == null)
            return;

        startIndex = Mathf.Max(0, startIndex);

        _atTopPage = _startIndex == 0;
        _atBottomPage = _startIndex == _maxStartIndex;

        if (scrollbar)
            scrollbar.SetMaxStep(Mathf.CeilToInt((float)_items.Count / columns));

        for (int i = 0; i < size; i++)
        {
            int dataIndex = i + startIndex;

            slots[i].gameObject.SetActive(true);
            slots[i].DisableExclamation();

            // Positions past the end of the data show as empty slots.
            if (i >= _items.Count)
            {
                slots[i].SetItem(null, 0, true);
            }
            else if (dataIndex >= _items.Count)
            {
                slots[i].SetItem(null, 0, true);
            }
            else
            {
                if (_quantities != null && dataIndex < _quantities.Count)
                    slots[i].SetItem(_items[dataIndex], _quantities[dataIndex]);
                else
                    slots[i].SetItem(_items[dataIndex]);

                if (_seen != null && dataIndex < _seen.Count && !_seen[dataIndex])
                {
                    // An item not yet seen is flagged only if it is unlocked or there is no unlock
                    // data.
                    if (_unlocked == null || _unlocked.Count == 0 || (_unlocked != null && dataIndex < _unlocked.Count && _unlocked[dataIndex]))
                    {
                        slots[i].EnableExclamation();
                    }
                }

                if (_unlocked != null && dataIndex < _unlocked.Count)
                {
                    // Locked items are tinted with colorLocked, and items without unlock data
                    // count as unlocked.
                    slots[i].imageItem.color = _unlocked[dataIndex] ? colorUnlocked : colorLocked;
                }
                else
                {
                    slots[i].imageItem.color = colorUnlocked;
                }
            }

            // Raised for every slot, including empty ones whose dataIndex is past the end.
            OnItemChangedInSlot?.Invoke(dataIndex, slots[i]);
        }

        // With fewer items than slots, the spare slots are hidden: 5 items in 12 slots hide slots
        // 5 to 11. With at least as many items as slots, none are hidden and empty slots stay
        // visible.
        for (int i = _items.Count; i < slots.Count; i++)
            slots[i].gameObject.SetActive(false);
    }
}
