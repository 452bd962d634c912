/*
 * A citizen that wanders within `movementRadius` of its starting position and chooses its dialogue
 * key from game progress. The key depends on the first culture not yet defeated, skipping
 * `Developer`. Dungeon cultures use the deepest floor visited. `Wanderer` depends on whether the
 * DLC intro has played, and later cultures get a boss-defeated key.
 */
using EvsaLin.Languages.I2;
using EvsaLin.Platforms;
using EvsaLin.Utils;
using Debug = UnityEngine.Debug;
using Moonlighter.DLC.WandererDungeon;
using UnityEngine;

public class SpecialCitizen : Citizen, IActionable
{
	[Header("Special Citizen")]
	public string localizationKey;

	/// <summary>
	/// Captured in `Initialize`, so random walk targets and the gizmo stay centred on the spawn
	/// point.
	/// </summary>
	private Vector3 originPos;

	[Header("Walk Distance")]
	public float movementRadius = 100f;

	public override void Initialize()
	{
		base.Initialize();
		originPos = base.transform.position;
	}

	public override Vector3 GetRandomDirectionToWalk()
	{
		return originPos + (Vector3)(Random.insideUnitCircle * movementRadius);
	}

	public void GoToPoint(Vector3 point)
	{
		navigationAgent.SetDestination(point);
	}

	private void AgentReachedDestination(bool couldReachPosition)
	{
		OnDestinationReached();
	}

	private void SetAnimatorValues(bool moving, Vector2 dir)
	{
		// The dominant axis decides the facing, and ties go to the vertical axis. Example: (0.5,
		// -0.5) sets `FaceDown`, and exactly one facing flag is true.
		Vector2 vector = new Vector2(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
		bool faceUp = false;
		bool faceRight = false;
		bool faceDown = false;
		bool faceLeft = false;
		if (vector.x > vector.y)
		{
			faceLeft = (dir.x < 0f);
			faceRight = !faceLeft;
		}
		else
		{
			faceDown = (dir.y < 0f);
			faceUp = !faceDown;
		}
		citizenAnimator.SetBool("Moving", moving);
		citizenAnimator.SetBool("FaceUp", faceUp);
		citizenAnimator.SetBool("FaceDown", faceDown);
		citizenAnimator.SetBool("FaceLeft", faceLeft);
		citizenAnimator.SetBool("FaceRight", faceRight);
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(originPos, movementRadius);
	}

	protected override string GetLocalizationKey(int sentenceCount, bool isMale)
	{
		GameSlot currentGameSlot = GameManager.Instance.currentGameSlot;
		ItemMaster.Culture culture = ItemMaster.Culture.Golem;
		// Walks the culture enum upward from `Golem`, passing each culture whose bit, numbered by
		// its enum value, is set in `culturesDefeated`, and always passing `Developer`.
		while ((currentGameSlot.culturesDefeated & (1 << (int)culture)) != 0 || culture == ItemMaster.Culture.Developer)
		{
			culture++;
		}
		string sentenceSuffix = string.Empty;
		// Sentences are numbered from 1 in keys, so `sentenceCount` 0 gives suffix "1".
		int sentenceNumber = sentenceCount + 1;
		sentenceSuffix = sentenceNumber.ToString();
		string key = string.Empty;
		if (culture <= ItemMaster.Culture.Tech)
		{
			string cultureName = culture.ToString().ToUpper();
			// The visited level is clamped at 0 and then incremented. Example: -1 gives FLOOR1 and
			// 2 gives FLOOR3, producing keys like `CITIZENS/SPECIALCITIZEN_FOREST_FLOOR3_<key>_1`.
			string floorName = $"FLOOR{Mathf.Max(currentGameSlot.maxDungeonLevelVisited[(int)culture], 0) + 1}";
			key = $"CITIZENS/SPECIALCITIZEN_{cultureName}_{floorName}_{localizationKey}_{sentenceSuffix}";
		}
		else if (culture == ItemMaster.Culture.Wanderer)
		{
			if (WandererDLCController.Instance != null && WandererDLCController.Instance.saveInfo.hasPlayedDLCIntro)
			{
				string cultureName = culture.ToString().ToUpper();
				// Levels below 4 use the first range key; 4 and above use the second.
				string floorRange = (currentGameSlot.maxDungeonLevelVisited[(int)culture] < 4) ? "FLOOR1_4" : "FLOOR5_10";
				key = $"WANDERER_DLC/SPECIALCITIZEN_{floorRange}_{localizationKey}_{sentenceSuffix}";
			}
			else
			{
				// Before the DLC intro has played, or without a Wanderer controller, the generic
				// end-of-game line is used.
				key = $"CITIZENS/SPECIALCITIZEN_END_{localizationKey}_{sentenceSuffix}";
			}
		}
		else
		{
			// Any culture after `Wanderer` in the enum gets the boss-defeated key.
			string cultureName = culture.ToString().ToUpper();
			string stage = "BOSS_DEFEATED";
			key = $"WANDERER_DLC/SPECIALCITIZEN_{stage}_{localizationKey}_{sentenceSuffix}";
		}
		Debug.Log(key);
		return key;
	}
}
