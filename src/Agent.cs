/*
 * Binds a Mind and a Body, normally taken from the same GameObject, to an AgentSystem that
 * registers the agent, holds its mailbox and calls Tick. On each tick the mailbox is offered to
 * the Mind first, then the Mind and the Body tick in that order. Init must run before Tick,
 * because Tick reads the mailbox from the system.
 */
using UnityEngine;

public class Agent : MonoBehaviour
{
	private AgentSystem m_AgentSystem;
	private Mind m_Mind;
	private Body m_Body;

	public AgentSystem AgentSystem()
	{
		return m_AgentSystem;
	}

	public Body Body()
	{
		return m_Body;
	}

	public Mind Mind()
	{
		return m_Mind;
	}

	public void SetAgentSystem(AgentSystem system)
	{
		m_AgentSystem = system;
	}

	public void Init()
	{
		Init(m_AgentSystem, GetComponent<Mind>(), GetComponent<Body>());
	}

	/// <summary>
	/// Calling Init again moves the agent: it leaves the previous system before registering with
	/// the new one, which must not be null. A null mind or body falls back to the component on this
	/// GameObject.
	/// </summary>
	public void Init(AgentSystem agentSystem, Mind mind = null, Body body = null)
	{
		if (m_AgentSystem != null)
		{
			m_AgentSystem.Unregister(this);
		}
		m_AgentSystem = agentSystem;
		m_AgentSystem.Register(this);

		if (mind == null)
		{
			m_Mind = GetComponent<Mind>();
		}
		else
		{
			m_Mind = mind;
		}

		if (body == null)
		{
			m_Body = GetComponent<Body>();
		}
		else
		{
			m_Body = body;
		}

		if (m_Mind != null)
		{
			m_Mind.Init(this);
		}
	}

	public void Tick(float delta)
	{
		if (m_Mind != null)
		{
			var mailbox = m_AgentSystem.GetMessages(this);
			for (int i = 0; i < mailbox.Count; i++)
			{
				// Accepted messages leave the mailbox; rejected ones stay and are offered again on
				// the next tick.
				if (m_Mind.ProcessMessage(mailbox[i]))
				{
					mailbox.RemoveAt(i);
					// Stepping back keeps the element that shifted into slot i; removing index 0
					// of three messages makes the old index 1 the new index 0.
					i--;
				}
			}
			m_Mind.Tick(delta);
		}

		if (m_Body != null)
		{
			m_Body.Tick(delta);
		}
	}

	private void OnDestroy()
	{
		// OnKill runs before unregistering, while the Mind and Body can still reach the system.
		OnKill();
		if (m_AgentSystem != null)
		{
			m_AgentSystem.Unregister(this);
		}
	}

	protected virtual void OnKill()
	{
		if (m_Mind)
		{
			m_Mind.OnKill();
		}

		if (m_Body)
		{
			m_Body.OnKill();
		}
	}

	public void SendAgentMessage<T>() where T : AgentSystemMessage, new()
	{
		SendAgentMessage(new T());
	}

	public void SendAgentMessage(AgentSystemMessage message)
	{
		if (m_AgentSystem != null)
		{
			m_AgentSystem.SendAgentMessage(this, message);
		}
	}
}
