/*
 * Bird and shop message types sent through the agent system; the close and far messages carry a
 * single position value.
 */
using UnityEngine;

public class BirdEnteredShopMessage : AgentSystemMessage
{
    public delegate Vector3 BirdPosition();
    public delegate bool BirdClose();

    /// <summary>
    /// Receivers call these delegates to read the bird's current position and closeness at the
    /// moment they need them.
    /// </summary>
    public BirdPosition GetBirdPosition;
    public BirdClose GetBirdClose;
}

public class BirdExitedShopMessage : AgentSystemMessage
{

}

public class BirdCloseMessage : AgentSystemMessage
{
    public Vector3 position;
}

public class BirdFarMessage : AgentSystemMessage
{
    public Vector3 position;
}
