/*
 * Declares message types passed through the agent system about robberies; the start-robbing and
 * was-caught messages carry their Thief, and SeenSomethingHorribleMessage carries a position.
 */
using UnityEngine;

public class YouAreBeingRobbedMessage : AgentSystemMessage
{

}

public class SeenSomethingHorribleMessage : AgentSystemMessage
{
    public Vector3 position;
}

public class StopFighting : AgentSystemMessage
{
    public StopFighting()
    {
    }
}

public class ThiefCaughtByWillMessage : AgentSystemMessage
{

}

public class ThiefCaughtByHelperMessage : AgentSystemMessage
{

}

public class ThiefStartRobbing : AgentSystemMessage
{
    public Thief thief;
}

public class ThiefWasCaught : AgentSystemMessage
{
    public Thief thief;
}
