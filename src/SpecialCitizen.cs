using EvsaLin.Languages.I2;
using EvsaLin.Platforms;
using EvsaLin.Utils;
using Debug = UnityEngine.Debug;
using Moonlighter.DLC.WandererDungeon;
using UnityEngine;

/// <summary>
/// Townsperson that wanders around its spawn point and picks hint dialogue keys from the player's
/// dungeon progress.
/// </summary>
public class SpecialCitizen : Citizen, IActionable
{
	[Header("Special Citizen")]
	public string localizationKey;

	private Vector3 originPos;

	[Header("Walk Distance")]
	public float movementRadius = 100f;

	public override void Initialize()
	{
		base.Initialize();
		// Captured once after base setup, so every later walk target is centred on the spawn
		// point, not the current position.
		originPos = base.transform.position;
	}

	public override Vector3 GetRandomDirectionToWalk()
	{
		Vector3 a = base.transform.position;
		// Target lies anywhere within movementRadius of the origin; with radius 100 a point can be
		// up to 100 units from spawn in any direction.
		a = originPos + (Vector3)(Random.insideUnitCircle * movementRadius);
		return a;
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
		Vector2 vector = new Vector2(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
		bool flag = false;
		bool flag2 = false;
		bool flag3 = false;
		bool flag4 = false;
		// The dominant axis decides facing, so exactly one Face flag is set; a tie with equal
		// magnitudes counts as vertical.
		if (vector.x > vector.y)
		{
			flag4 = (dir.x < 0f);
			flag2 = !flag4;
		}
		else
		{
			flag3 = (dir.y < 0f);
			flag = !flag3;
		}
		citizenAnimator.SetBool("Moving", moving);
		citizenAnimator.SetBool("FaceUp", flag);
		citizenAnimator.SetBool("FaceDown", flag3);
		citizenAnimator.SetBool("FaceLeft", flag4);
		citizenAnimator.SetBool("FaceRight", flag2);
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
		// Finds the first culture, counting up from Golem, whose bit in culturesDefeated is clear,
		// skipping Developer regardless of its bit.
		while ((currentGameSlot.culturesDefeated & (1 << (int)culture)) != 0 || culture == ItemMaster.Culture.Developer)
		{
			culture++;
		}
		string empty = string.Empty;
		// Sentence keys are one-based: sentenceCount 0 gives suffix "1".
		int num = sentenceCount + 1;
		empty = num.ToString();
		string text = string.Empty;
		if (culture <= ItemMaster.Culture.Tech)
		{
			string text2 = culture.ToString().ToUpper();
			// Floor number is one-based and clamped so a negative stored level still gives FLOOR1;
			// stored level 2 gives FLOOR3.
			string text3 = $"FLOOR{Mathf.Max(currentGameSlot.maxDungeonLevelVisited[(int)culture], 0) + 1}";
			text = $"CITIZENS/SPECIALCITIZEN_{text2}_{text3}_{localizationKey}_{empty}";
		}
		else if (culture == ItemMaster.Culture.Wanderer)
		{
			// Wanderer hints are used only after the DLC intro has played; otherwise the END key
			// is returned.
			if (WandererDLCController.Instance != null && WandererDLCController.Instance.saveInfo.hasPlayedDLCIntro)
			{
				string text4 = culture.ToString().ToUpper();
				string text5 = (currentGameSlot.maxDungeonLevelVisited[(int)culture] < 4) ? "FLOOR1_4" : "FLOOR5_10";
				text = $"WANDERER_DLC/SPECIALCITIZEN_{text5}_{localizationKey}_{empty}";
			}
			else
			{
				text = $"CITIZENS/SPECIALCITIZEN_END_{localizationKey}_{empty}";
			}
		}
		else
		{
			string arg = culture.ToString().ToUpper();
			string arg2 = "BOSS_DEFEATED";
			text = $"WANDERER_DLC/SPECIALCITIZEN_{arg2}_{localizationKey}_{empty}";
		}
		Debug.Log(text);
		return text;
	}
}
