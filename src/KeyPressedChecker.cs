/*
 * Ends a tutorial step on the first frame any of the actions given to Init was pressed, polling
 * them each Update.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;

public class KeyPressedChecker : TutorialChecker
{
    private List<PlayerAction> actions;

    private void Update()
    {
        if (this.actions.Find(x => x.WasPressed) != null)
        {
            OnCompleted();
        }
    }

    public void Init(params PlayerAction[] t)
    {
        actions = new List<PlayerAction>(t);
    }
}
