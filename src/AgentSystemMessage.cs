/*
 * Message with an id from a counter shared by all instances, and an unread flag.
 */
using UnityEngine;

public class AgentSystemMessage
{
	private static int m_LastId;
	protected int m_Id;
	protected bool m_Unread = true;

	public AgentSystemMessage()
	{
		m_Id = m_LastId++;
	}

	public bool IsUnread()
	{
		return m_Unread;
	}

	public void MarkAsReaded()
	{
		m_Unread = false;
	}
}
