using System;
using System.Collections.Generic;

/// <summary>
/// Per-slot achievement progress: the slot's local stats plus the counters that the achievement
/// checks read. The ngpStart_* counters hold kill counts taken when New Game Plus began.
/// </summary>
[Serializable]
public class AchievementsSaveInfo
{
	/// <summary>
	/// Seconds played in this slot.
	/// </summary>
	public long totalPlayTime;
	public int willDeaths;
	public List<string> weaponsDiscovered = new List<string>();
	public List<int> crazyPeteNotesRead = new List<int>();
	public Dictionary<string, float> stats = new Dictionary<string, float>();

	public int ngpStart_golemTurretsKilled;
	public int ngpStart_golemFlyingRepairsKilled;
	public int ngpStart_bladeTreeSproutsKilled;
	public int ngpStart_windTreeSproutsKilled;
	public int ngpStart_motherGolemsKilled;
	public int ngpStart_bardPuppetsKilled;
	public int ngpStart_graafGeneratorsKilled;
	public int ngpStart_rechargersKilled;
	public int ngpStart_woodMimicsKilled;
	public int ngpStart_ironMimicsKilled;
	public int ngpStart_goldMimicsKilled;
	public int ngpStart_gasSuitsKilled;
	public int ngpStart_spikeChainsKilled;
	public int ngpStart_golemBabySlimeKilled;
	public int ngpStart_forestBabySlimeKilled;
	public int ngpStart_desertBabySlimeKilled;
	public int ngpStart_techBabySlimeKilled;
}
