/*
 * Animator state behaviour that turns the inventory panel's input on when its state is entered and
 * off when the state is left. The panel therefore takes input only while the Animator sits in that
 * state.
 */
using UnityEngine;
using I2.Loc;
using DarkTonic.MasterAudio;

public class InventroyPanelOpenState : StateMachineBehaviour
{
    public InventoryPanel inventoryPanel;

    //Start or Enter
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        // If the panel reference is unset, only a warning is logged and input stays as it was.
        if (null != inventoryPanel)
        {
            inventoryPanel.receiveInput = true;
        }
        else
        {
            Debug.LogWarning("Null Inventory Panel - enabling input");
        }
    }
    //OnDisable or Exit
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        if (null != inventoryPanel)
        {
            inventoryPanel.receiveInput = false;
        }
        else
        {
            Debug.LogWarning("Null Inventory Panel - disabling input");
        }
    }

    //OnUpdate
    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateUpdate(animator, stateInfo, layerIndex);
        if (null != inventoryPanel && !inventoryPanel.receiveInput)
        {
        }
    }
}
