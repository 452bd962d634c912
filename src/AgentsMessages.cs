/*
 * Message types that carry orders and results to agent minds: a destination, a line of dialog
 * text, an order to hide it, a returned quest, and the outcome of a quest offer. Each one only
 * holds the value its constructor receives, and minds tell them apart by testing the runtime type
 * in ProcessMessage.
 */
using UnityEngine;

public class MoveToMessage : AgentSystemMessage
{
    public Vector3 position;
    public MoveToMessage(Vector3 objective)
    {
        position = objective;
    }
}

public class ShowTextDialogMessage : AgentSystemMessage
{
    public string text;
    public ShowTextDialogMessage(string t)
    {
        text = t;
    }
}

public class HideTextDialogMessage : AgentSystemMessage
{

}

public class HasReturnedForQuestMessage : AgentSystemMessage
{
    public ActiveQuest activeQuest;

    public HasReturnedForQuestMessage(ActiveQuest quest)
    {
        activeQuest = quest;
    }
}

public class QuestTransactionComplete : AgentSystemMessage
{
    /// <summary>
    /// QuestVisitorMind reads this only for a new offer; a visitor who came back for an active
    /// quest ignores it.
    /// </summary>
    public bool accepted;

    public QuestTransactionComplete(bool a)
    {
        accepted = a;
    }
}
