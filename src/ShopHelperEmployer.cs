/*
 * Runs the shop helper's talk interaction. While the shop is closed, talking to the helper either
 * pays out gold for items the helper sold from its chest or plays a contract dialog. Accepting
 * that contract puts the helper in sell mode and stops the shop from opening. The dialog
 * coroutines read the _accepted flag set by the interactive dialog's callbacks, and
 * StartConversation and EndConversation wrap each conversation. When the shop opens, the helper is
 * switched to guard mode and the chest is emptied, and Update keeps both dialogs over the helper
 * and turns it toward the merchant when near.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System;

[RequireComponent(typeof(ActionTrigger))]
public class ShopHelperEmployer : MonoBehaviour, IActionable
{
    public Sprite portrait;
    [Space]
    public GameObject gameObjectWarningSignal;

    private ActionTrigger _actionTrigger;
    private CitizenDialog _dialog;
    private InteractiveDialog _interactiveDialog;
    private Agent _agent;
    private ShopHelperMind _helperMind;
    private bool _shopClosed;
    /// <summary>
    /// Becomes true once the sell contract is accepted; it switches later talks to the reminder
    /// dialog and makes OnEnable restore sell mode.
    /// </summary>
    private bool _shopHelperPurchased;
    /// <summary>
    /// Set by OnAcceptContract, then read and cleared by the dialog coroutines after the
    /// interactive dialog closes.
    /// </summary>
    private bool _accepted;
    private bool _cancel;

    void Start()
    {
        _actionTrigger = GetComponent<ActionTrigger>();

        // Both dialogs are created from Resources prefabs. The interactive one is reparented under
        // the GUI canvas, and its local scale is reset to one because SetParent keeps world scale
        // by default.
        var dialog = Resources.Load("Citizen/CitizenDialog") as GameObject;
        _dialog = GameObject.Instantiate(dialog).GetComponent<CitizenDialog>();
        var interactiveDilog = GameObject.Instantiate(Resources.Load("Dialogs/InteractiveDialog")) as GameObject;
        _interactiveDialog = interactiveDilog.GetComponent<InteractiveDialog>();
        var canvas = GameObject.Find("Canvas - GUI");
        _interactiveDialog.transform.SetParent(canvas.transform);
        _interactiveDialog.GetRectTransform().localScale = Vector3.one;
        // Callbacks are passed cancel first, accept second; they only set flags and hide the
        // dialog, and the coroutines poll for the outcome.
        _interactiveDialog.Init(OnCancelContract, OnAcceptContract);

        // Mind and Agent are looked up on this object or its parents; the mind's object is what
        // gets destroyed after an afternoon payout.
        _helperMind = gameObject.GetComponentInParent<ShopHelperMind>();
        _agent = gameObject.GetComponentInParent<Agent>();

        ShopManager.OnShopOpen += ShopManager_OnShopOpen;

        var slot = GameManager.Instance.currentGameSlot;
        // The warning sign shows only when the save says the helper sold items and the saved chest
        // still holds at least one entry with a non-empty name, the same test OnWillInteract uses
        // before paying out.
        gameObjectWarningSignal.SetActive(slot.shopSaveInfo.helperSoldItems && slot.shopSaveInfo.helperChest.items.Find(x => !string.IsNullOrEmpty(x.name)) != null);

        transform.Reset();
    }

    /// <summary>
    /// Runs on the shop-open event: the helper goes to guard mode, talking is blocked, the scene
    /// chest is emptied and the warning hidden.
    /// </summary>
    private void ShopManager_OnShopOpen()
    {
        _helperMind.ChangeToGuardMode();
        _actionTrigger.BlockInteraction();

        ShopManager.Instance.references.shopHelperChest.Empty();

        gameObjectWarningSignal.SetActive(false);
    }

    void OnDestroy()
    {
        ShopManager.OnShopOpen -= ShopManager_OnShopOpen;
        // Exceptions from reaching the time manager are swallowed so destruction continues; the
        // handler is only added after an accepted sell contract, so it may not be subscribed.
        try
        {
            TimeManagerV2.Instance.OnDayTimeChange -= TimeManagerV2_OnDayTimeChange;
        }
        catch (Exception) { }
    }

    private void OnEnable()
    {
        // If the shop is closed on re-enable and the contract was accepted earlier, sell mode
        // (apron trigger and chest) is restored.
        _shopClosed = ShopManager.Instance.IsShopClosed;
        if (_shopClosed)
        {
            if (_shopHelperPurchased) _helperMind.ChangeToSellMode();
        }
    }

    public void OnWillInteract()
    {
        // Nothing happens while the shop is open.
        _shopClosed = ShopManager.Instance.IsShopClosed;
        if (_shopClosed)
        {
            var slot = GameManager.Instance.currentGameSlot;
            if (slot.shopSaveInfo.helperSoldItems && slot.shopSaveInfo.helperChest.items.Find(x => !string.IsNullOrEmpty(x.name)) != null)
            {
                var sold = 0;
                var items = new List<ItemMaster>();
                // Entries with an empty name are skipped. Worked example: stacks worth 10 x 3 and
                // 5 x 2 give 40; with shopHelperSellPercentage 0.2 the merchant gets (int)(40 x
                // 0.8) = 32, truncated toward zero.
                for (int i = 0; i < slot.shopSaveInfo.helperChest.items.Count; i++)
                {
                    var item = slot.shopSaveInfo.helperChest.items[i];
                    if (!string.IsNullOrEmpty(item.name))
                    {
                        var master = ItemDatabase.GetItemByName(item.name, item.plusLevel);
                        var price = ItemPriceManager.Instance.GetCorrectPriceWithPopularity(master);
                        sold += price * item.quantity;
                        items.Add(master);
                    }
                }
                sold = (int)(sold * (1f - Constants.GetFloat("shopHelperSellPercentage")));
                HeroStatistics.Instance.RegisterHelperSell(items, sold);

                HeroMerchant.Instance.addGold(sold);
                
                // The saved chest, the sold flag and the scene chest are all reset, so the same
                // items are not paid again and the warning test fails next time.
                slot.shopSaveInfo.helperChest.items.Clear();

                slot.shopSaveInfo.helperSoldItems = false;
                ShopManager.Instance.references.shopHelperChest.Empty();
                gameObjectWarningSignal.SetActive(false);

                GUIManager.Instance.GoToShopResultsPanel(true);
                // The handler is subscribed after the results panel opens and reacts to the next
                // panel change.
                GUIManager.OnPanelChange += GUIManager_OnPanelChange; 
            }
            else
            {
                // With nothing to pay out, the reminder plays once a contract exists, the contract
                // offer before one.
                StartCoroutine(_shopHelperPurchased ? SellReminderDialog() : SellDialog());
            }
        }
    }

    /// <summary>
    /// Ignores every change except to a null panel. On that it unsubscribes, so it runs once per
    /// payout, and in the afternoon it turns the trigger off and destroys the helper's object.
    /// </summary>
    private void GUIManager_OnPanelChange(Panel obj)
    {
        if(obj == null)
        {
            GUIManager.OnPanelChange -= GUIManager_OnPanelChange;
            if(TimeManagerV2.Instance.CurrrentDayTime == DayTime.Afternoon)
            {
                _actionTrigger.DeactivateWithCollider();
                Destroy(_helperMind.gameObject);
            }
        }
    }

    /// <summary>
    /// Locks merchant movement and panel opening and blocks the trigger; EndConversation undoes the
    /// first two, while unblocking the trigger is left to the caller.
    /// </summary>
    private void StartConversation()
    {
        HeroMerchant.Instance.heroMerchantController.ForbidMovement();
        GUIManager.Instance.canOpenPanels = false;
        _actionTrigger.BlockInteraction();
    }

    private void EndConversation()
    {
        HeroMerchant.Instance.heroMerchantController.AllowMovement();
        GUIManager.Instance.canOpenPanels = true;
    }

    /// <summary>
    /// Shows each token as one page, and the first yield lets a frame pass after ShowDialog before
    /// input is polled. While text animates, either action button completes it. The page then waits
    /// for a press on a later frame, so the press that skipped the animation does not also advance.
    /// </summary>
    IEnumerator ShowDialogInteraction(string[] tokens)
    {
        for (int i = 0; i < tokens.Length; i++)
        {
            var t = tokens[i];
            _dialog.ShowDialog(t, portrait);

            yield return null;
            while (_dialog.IsAnimatingText())
            {
                if (GUIManager.Instance.input.Action1.WasPressed || GUIManager.Instance.input.Action2.WasPressed)
                    _dialog.CompleteTextAnimation();
                yield return null;
            }
            while (!GUIManager.Instance.input.Action1.WasPressed && !GUIManager.Instance.input.Action2.WasPressed) yield return null;
        }

        _dialog.HideDialog();
    }

    private IEnumerator SellReminderDialog()
    {
        StartConversation();
        // Localized text is split on the (n) marker into pages.
        yield return ShowDialogInteraction(EvsaLin.Languages.I2.Localization.Get("GUI/SHOP_HELPER_SHOPER_REMINDER").Split(new string[] { "(n)" }, StringSplitOptions.None));
        // The trigger is unblocked 0.2 seconds after the conversation ends rather than at once.
        DOVirtual.DelayedCall(0.2f, _actionTrigger.UnblockInteraction);
        EndConversation();
    }

    private IEnumerator SellDialog()
    {
        StartConversation();
        // The placeholder is filled with shopHelperSellPercentage x 100 formatted with no
        // decimals, so 0.25 shows as 25.
        yield return ShowDialogInteraction(EvsaLin.Languages.I2.Localization.Get("GUI/SHOP_HELPER_SHOPER_CONTRACT").Replace("{[CONTRACT_SELL_PRICE]}", (Constants.GetFloat("shopHelperSellPercentage") * 100).ToString("0.")).Split(new string[] { "(n)" }, StringSplitOptions.None));

        _interactiveDialog.ShowDialog();
        while (_interactiveDialog.IsAnimating() || _interactiveDialog.IsWaitingForResponse) yield return null;
        _interactiveDialog.HideDialog();

        if(_accepted)
        {
            _accepted = false;
            // Accepting stops the shop from opening, starts listening for day-time changes, marks
            // the contract bought, puts the helper in sell mode and clears any earlier sold flag.
            ShopManager.Instance.canOpenShop = false;
            TimeManagerV2.Instance.OnDayTimeChange += TimeManagerV2_OnDayTimeChange;

            _shopHelperPurchased = true;

            _helperMind.ChangeToSellMode();
            GameManager.Instance.currentGameSlot.shopSaveInfo.helperSoldItems = false;

        }

        _cancel = false;
        DOVirtual.DelayedCall(0.2f, _actionTrigger.UnblockInteraction);
        EndConversation();
    }

    void WorldDungeonDoor_OnDungeonPortalActivate(ItemMaster.Culture arg1, bool arg2)
    {
        SellItems();
    }

    /// <summary>
    /// In the afternoon the chest plays its despawn animation and loses its collider only when
    /// isWillInShop is set; at any other day time only the collider is turned off.
    /// </summary>
    private void TimeManagerV2_OnDayTimeChange(DayTime obj)
    {
        if(obj == DayTime.Afternoon)
        {
            if (ShopManager.Instance.isWillInShop)
            {
                ShopManager.Instance.references.shopHelperChest.GetComponent<Animator>().SetTrigger("DeSpawn");
                ShopManager.Instance.references.shopHelperChest.GetComponent<Collider2D>().enabled = false;
            }
        }
        else
        {
            ShopManager.Instance.references.shopHelperChest.GetComponent<Collider2D>().enabled = false;
        }
    }

    void SellItems()
    {
        var c = ShopManager.Instance.references.shopHelperChest;
        if (c)
        {
            var indexes = c.GetItemIndexes();
            var sellPercent = Constants.GetFloat("shopHelperSellPercentage");
            for (int i = 0; i < indexes.Count; i++)
            {
                int k = indexes[i];
                ItemStack item = c.ChestContent[k];
                if (item)
                {
                    HeroMerchant.Instance.addGold((int)(item.Quantity * ItemPriceManager.Instance.GetCorrectPriceWithPopularity(item.master) * (1f - sellPercent)));
                    c.SetItem(null, k);
                    Destroy(item.gameObject);
                }
            }
            _shopHelperPurchased = false;
        }
    }

    IEnumerator GuardDialog()
    {
        StartConversation();
        int cost = Constants.GetInt("shopHelperGuardCost");
        yield return ShowDialogInteraction(EvsaLin.Languages.I2.Localization.Get("GUI/SHOP_HELPER_GUARD_CONTRACT").Replace("{[CONTRACT_GUARD_PRICE]}", cost.ToString()).Split(new string[] { "(n)" }, StringSplitOptions.None));

        _interactiveDialog.ShowDialog();
        while (_interactiveDialog.IsAnimating() || _interactiveDialog.IsWaitingForResponse) yield return null;
        _interactiveDialog.HideDialog();

        if (_accepted)
        {
            if(HeroMerchant.Instance.heroMerchantStats.gold.Value >= cost)
            {
                HeroMerchant.Instance.addGold(-cost);
                yield return ShowDialogInteraction((EvsaLin.Languages.I2.Localization.Get("GUI/SHOP_HELPER_GUARD_CONTRACT_SIGNED")).ToString().Split(new string[] { "(n)"}, StringSplitOptions.None));
                _helperMind.ChangeToGuardMode();
                _shopHelperPurchased = true;
            }
            else
            {
                yield return ShowDialogInteraction((EvsaLin.Languages.I2.Localization.Get("GUI/SHOP_HELPER_GUARD_NOT_ENOUGH_GOLD")).ToString().Split(new string[] { "(n)" }, StringSplitOptions.None));
            }
        }

        _accepted = false;
        _cancel = false;
        EndConversation();
    }

    public string GetInstantActionText()
    {
        return EvsaLin.Languages.I2.Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    public string GetLongPressedActionText()
    {
        throw new NotImplementedException();
    }

    public bool IsInstantActionBlocked()
    {
        return false;
    }

    public bool IsLongPressedActionBlocked()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Keeps the citizen dialog on the helper while shown; otherwise the helper faces the merchant
    /// within 20 units and, farther away, looks down and drops the facing override. The interactive
    /// dialog also follows the helper while active.
    /// </summary>
    public void Update()
    {
        if(_dialog.isActiveAndEnabled)
        {
            _dialog.transform.position = transform.position;
        }
        else
        {
            if(Vector3.Distance(transform.position, HeroMerchant.Instance.transform.position) < 20f)
                _agent.GetComponent<VisitorAnimations>().LookTo(HeroMerchant.Instance.transform.position, true);
            else
            {
                _agent.GetComponent<VisitorAnimations>().LookTo(transform.position + Vector3.down, false);
                _agent.GetComponent<VisitorAnimations>().StopOverridingFacing(0f);
            }
        }

        if(_interactiveDialog.isActiveAndEnabled)
        {
            _interactiveDialog.transform.position = transform.position;
        }
    }
    /// <summary>
    /// Both callbacks set a flag and hide the dialog; the coroutine waiting on the dialog reads the
    /// flag afterwards.
    /// </summary>
    void OnCancelContract()
    {
        _cancel = true;
        _interactiveDialog.HideDialog();
    }

    void OnAcceptContract()
    {
        _accepted = true;
        _interactiveDialog.HideDialog();
    }
}
