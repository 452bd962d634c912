/*
 * A spot where the hero talks to a waiting visitor, through a listener on the action trigger's
 * execute event. A quest visitor opens the quest panel. A haggle visitor stops hero movement and
 * opens the haggler panel. Talking is offered only when at least one is set.
 */
using EvsaLin.Platforms;
using EvsaLin.Languages.I2;
using Moonlighter.DLC.WandererDungeon.Shop;
using UnityEngine;

public class QuestPoint : TargetPoint, IActionable
{
    #region Instance Fields
    public QuestVisitor questVisitor;
    public HaggleVisitor haggleVisitor;

    ActionTrigger _actrionTrigger;
    #endregion

    #region Instance Methods
    void Start()
    {
        _actrionTrigger = GetComponent<ActionTrigger>();
        _actrionTrigger.onExecuteAction.AddListener(OnWillInteract);
    }

    void OnWillInteract()
    {
        // The two checks are independent, so with both visitors set both panels are requested.
        if (questVisitor)
        { 
            GUIManager.Instance.GoToQuestPanel(questVisitor);
        }
        if (haggleVisitor)
        {
            HeroMerchant.Instance.heroMerchantController.ForbidMovement();
            GUIManager.Instance.GoToHagglerVisitorPanel(haggleVisitor);
        }
    }

    public bool IsInstantActionBlocked()
    {
        return !questVisitor && !haggleVisitor;
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_TALK");
    }

    public string GetLongPressedActionText()
    {
        return string.Empty;
    }

    public bool IsLongPressedActionBlocked()
    {
        return true;
    }
    #endregion
}
