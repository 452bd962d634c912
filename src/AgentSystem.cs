/*
 * Keeps the registered agents and a message list per agent, and steps every agent from Update.
 * Registration is deferred: Register only queues the agent, and Update appends the queue after
 * ticking, so a new agent first ticks on the following frame. Messages stay in an agent's list
 * until its Mind accepts them.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

public class AgentSystem : MonoBehaviour
{
	private List<Agent> m_Agents = new List<Agent>();
	private List<Agent> m_AgentsToAdd = new List<Agent>();
	private Dictionary<Agent, List<AgentSystemMessage>> m_Mailbox = new Dictionary<Agent, List<AgentSystemMessage>>();

	/// <summary>
	/// Step length in seconds; a positive value runs a fixed-step loop, while zero or a negative
	/// value ticks once per frame with Time.deltaTime.
	/// </summary>
	public float TickSimulation = 0.04f;
	private float m_LastTickLapse;
	private float m_TickLapse;
	private float m_Time;
	private int m_Steps;

	private Rect m_StatsRect = new Rect(10, 10, 100, 150);

	public bool ShowDebugWindow = false;

	public List<Agent> Agents()
	{
		return m_Agents;
	}

	public void Register(Agent agent)
	{
		m_AgentsToAdd.Add(agent);
	}

	public void Unregister(Agent agent)
	{
		// Only the active list is searched, so an agent still waiting in the add queue is appended
		// later anyway; its mailbox entry is kept.
		m_Agents.Remove(agent);
	}

	public bool HasUnreadMessages(Agent agent)
	{
		bool hasUnread = false;
		if (m_Mailbox.ContainsKey(agent))
		{
			foreach (var mail in m_Mailbox[agent])
			{
				hasUnread |= mail.IsUnread();
			}
		}

		return hasUnread;
	}

	/// <summary>
	/// Creates an empty list on first access and returns the stored list itself, so Agent.Tick
	/// removes handled messages straight from the mailbox.
	/// </summary>
	public List<AgentSystemMessage> GetMessages(Agent agent)
	{
		if (!m_Mailbox.ContainsKey(agent))
		{
			m_Mailbox.Add(agent, new List<AgentSystemMessage>());
		}

		return m_Mailbox[agent];
	}

	public void SendAgentMessage(Agent destination, AgentSystemMessage message)
	{
		if (!m_Mailbox.ContainsKey(destination))
		{
			m_Mailbox.Add(destination, new List<AgentSystemMessage>());
		}
		m_Mailbox[destination].Add(message);
	}

	public void BroadcastAgentMessage(AgentSystemMessage message)
	{
		// The same message instance goes to every active agent, so its unread flag is shared;
		// agents still queued for adding are skipped.
		m_Agents.ToList().ForEach(x => SendAgentMessage(x, message));
	}

	// Use this for initialization
	void Start()
	{
		m_Time = Time.realtimeSinceStartup;
	}

	// Update is called once per frame
	void Update()
	{
		if (TickSimulation > 0)
		{
			var t = Time.realtimeSinceStartup;
			var delta = t - m_Time;
			// Real elapsed time accumulates, and each whole step consumed runs one tick: with 0.04
			// and 0.1 accumulated, ticks run at 0.1 and 0.06, and 0.02 carries over to the next
			// frame.
			m_TickLapse += delta;
			m_Time = t;
			m_LastTickLapse = m_TickLapse;
			m_Steps = 0;
			while (m_TickLapse > TickSimulation)
			{
				for (int i = 0; i < m_Agents.Count; i++)
				{
					// Exceptions are logged per agent so the remaining agents still tick.
					try
					{
						m_Agents[i].Tick(TickSimulation);
					}
					catch (Exception error)
					{
						Debug.LogError(error);
					}
				}
				m_TickLapse -= TickSimulation;
				++m_Steps;
			}
		}
		else
		{
			for (int i = 0; i < m_Agents.Count; i++)
			{
				try
				{
					m_Agents[i].Tick(Time.deltaTime);
				}
				catch (Exception error)
				{
					Debug.LogError(error);
				}
			}
		}

		for (int i = 0; i < m_AgentsToAdd.Count; i++)
		{
			m_Agents.Add(m_AgentsToAdd[i]);
		}
		m_AgentsToAdd.Clear();
	}

	void OnGUI()
	{
		if (ShowDebugWindow)
		{
			GUI.Window(100, m_StatsRect, OnDrawStatsWinodw, "AgentSystem");
		}
	}

	void OnDrawStatsWinodw(int id)
	{
		// Shows the time accumulated before this frame's stepping and the number of steps it ran.
		GUILayout.Label("TickLapse: " + m_LastTickLapse);
		GUILayout.Label("Steps    : " + m_Steps);
		GUILayout.Space(10);
		GUILayout.Label("Agents");
		GUILayout.Label("Count: " + m_Agents.Count);
	}
}
