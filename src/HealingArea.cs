/*
 * Refills the player's health while they stand in the pool, from a limited reserve that darkens
 * the pool's sprites as it drains. Start sizes the reserve from game mode, dungeon culture and
 * floor, places the culture notes and clears nearby breakables. Entering the trigger starts a
 * self-rescheduling ApplyHealingEffect chain that ticks faster over time; OnExit, from the trigger
 * exit or the LateUpdate contact check, ends it by clearing heroMerchant. Separately, Update
 * mirrors the hero's body, armor and weapon sprites into the output renderers when the hero is
 * near, using input renderers that RefreshReflectionInput re-reads on equipment events received
 * while the room is entered.
 */
using System;
using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;
using Random = UnityEngine.Random;

public class HealingArea : MonoBehaviour
{
	// Main properties
	public float initialHealingHealth = 100;
	public GameObject cultureNotes;
	public ParticleSystem splash;
	public Transform reflectionTransform;
	/// <summary>
	/// Radius around the pool, measured from a point heroMerchantOffset below the hero, inside
	/// which the reflection is drawn.
	/// </summary>
	public float distanceToReflect = 80;

	/// <summary>
	/// Darkest brightness on a 0–255 scale, reached when the reserve is empty; a full reserve gives
	/// 255.
	/// </summary>
	private float darknessTint = 130f;
	/// <summary>
	/// Vertical distance from the hero's transform down to the point used for distance checks and
	/// splash placement.
	/// </summary>
	private float heroMerchantOffset = 30;
	private Vector3 offset = Vector2.up * 8;

	// Input references
	private SpriteRenderer inputBaseSprite;

	// Armor Input
	private SpriteRenderer inputHelmetSprite;
	private SpriteRenderer inputChestSprite;
	private SpriteRenderer inputBootsSprite;
    
	// Extra Armor Input
	private SpriteRenderer inputHelmetExtraSprite;
	private SpriteRenderer inputChestExtraSprite;
	private SpriteRenderer inputBootsExtraSprite;
    
	// Weapon Input
	private SpriteRenderer inputWeaponMainSprite;
	private SpriteRenderer inputWeaponSecondarySprite;

	//Base Output
	public SpriteRenderer outputBaseSprite;

	// Armor Output
	public SpriteRenderer outputHelmetSprite;
	public SpriteRenderer outputChestSprite;
	public SpriteRenderer outputBootsSprite;

	// Extra Armor Output
	public SpriteRenderer outputBootsExtraSprite;
	public SpriteRenderer outputHelmetExtraSprite;
	public SpriteRenderer outputChestExtraSprite;
    
	// Weapon Start
	public SpriteRenderer outputWeaponMainSprite;
	public SpriteRenderer outputWeaponSecondarySprite;

	/// <summary>
	/// Remaining reserve; starts at initialHealingHealth and only decreases, down to zero.
	/// </summary>
	private float healingHealth;
	private HeroMerchant heroMerchant;

	// Visual fading
	public SpriteRenderer render;
	public SpriteRenderer renderExtraLayer;
	private DungeonRoom myRoom;
	/// <summary>
	/// Stays 1 outside New Game Plus; also divides the heal amount on New Game Plus level 2.
	/// </summary>
	private float healingFactor = 1;
	/// <summary>
	/// Base delay between heal ticks; reset to 0.2 on entry and shrunk by 5% each tick.
	/// </summary>
	private float incremment;

	private Collider2D areaCollider;
	private Collider2D heroMerchantCollider;
	/// <summary>
	/// Guards OnExit so that the LateUpdate contact check runs it only once per stay.
	/// </summary>
	private bool isHeroMerchantIn = false;

	/// <summary>
	/// The room's enter and exit events add and remove the equipment listeners, so reflection
	/// inputs refresh only while the room is active; handlers in the room's OnMustPlayMusic are
	/// dropped.
	/// </summary>
	private void Awake()
	{
		myRoom = gameObject.GetComponentInParent<DungeonRoom>();
		areaCollider = GetComponent<Collider2D>();

		myRoom.OnRoomEnter += SubscribeReflection;
		myRoom.OnRoomExit += UnsubscribeReflection;
		myRoom.OnMustPlayMusic = null;
	}

	private void Start()
	{
		var gameSlot = GameManager.Instance.currentGameSlot;
		var isInNewGamePlusBeforeDlcLevel = (gameSlot.gameType == GameSlot.GameType.NewGamePlus && !gameSlot.wasDlcCompleted);
		var isInNewGamePlus = (gameSlot.gameType == GameSlot.GameType.NewGamePlus && gameSlot.wasDlcCompleted);

		// The two New Game Plus cases exclude each other, so at most one replaces the default
		// factor of 1.
		if (isInNewGamePlusBeforeDlcLevel) healingFactor = Constants.GetFloat("ngpHealingPoolFactor");
		if (isInNewGamePlus) healingFactor = Constants.GetFloat("ngpPostDLCHealingpPostDLCoolFactor");

		float wandererFactor = 1;

		if (DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer)
            {
                // For example, on floor 3 with a per-floor constant of 0.1, the factor becomes 1 +
                // 3 × 0.1 = 1.3.
                wandererFactor += DungeonManager.Instance.level * Constants.GetFloat("wandererHealingPoolIncrementalFactorPerFloor");
            }

        // The culture enum value indexes the capacity array, so that array needs an entry for
        // every culture.
        initialHealingHealth = Constants.GetFloatArray("HealingPoolCapacity")[(int)DungeonManager.Instance.culture] * healingFactor * wandererFactor;

		healingHealth = initialHealingHealth;
		heroMerchant = HeroMerchant.Instance;

		if (DungeonManager.Instance.culture == ItemMaster.Culture.Wanderer)
		{
			Destroy(cultureNotes);
		}
		else
		{
			// Random spot within 45% of the room floor extents in each direction around the room's
			// position.
			cultureNotes.transform.position = myRoom.transform.position + new Vector3(Random.Range(-myRoom.roomFloorWidth, myRoom.roomFloorWidth) * 0.45f,
				Random.Range(-myRoom.roomFloorHeight, myRoom.roomFloorHeight) * 0.45f);
			var localPosition = cultureNotes.transform.localPosition;
			// Pushes the notes out to at least 110 units from their parent's origin, keeping the
			// direction.
			if (localPosition.magnitude < 110)
			{
				cultureNotes.transform.localPosition = cultureNotes.transform.localPosition.normalized * 110;
			}
		}

		RefreshReflectionInput();

		// Destroys breakable props within 120 units of the room's position.
		var breakables = myRoom.GetComponentsInChildren<BreakableDetail>();
		foreach (var breakableDetail in breakables)
		{
			if ((breakableDetail.transform.position - myRoom.transform.position).magnitude < 120f)
			{
				Destroy(breakableDetail.gameObject);
			}
		}
	}

	/// <summary>
	/// Each frame either copies the current input sprites into the outputs or blanks every output,
	/// so the reflection never shows stale gear once the hero leaves the range.
	/// </summary>
	private void Update()
	{
		if (Vector2.Distance(HeroMerchant.Instance.transform.position - (Vector3.up * heroMerchantOffset), transform.position) < distanceToReflect)
		{
			reflectionTransform.position = HeroMerchant.Instance.transform.position;

			if (inputBaseSprite != null)
			{
				outputBaseSprite.sprite = inputBaseSprite.sprite;
			}
			else
			{
				outputBaseSprite.sprite = null;
			}

			if (inputChestSprite != null)
			{
				outputChestSprite.sprite = inputChestSprite.sprite;
			}
			else
			{
				outputChestSprite.sprite = null;
			}

			if (inputBootsSprite != null)
			{
				outputBootsSprite.sprite = inputBootsSprite.sprite;
			}
			else
			{
				outputBootsSprite.sprite = null;
			}

			if (inputHelmetSprite != null)
			{
				outputHelmetSprite.sprite = inputHelmetSprite.sprite;
			}
			else
			{
				outputHelmetSprite.sprite = null;
			}

			// Extra armor layers also copy three origin and three desired shader colors, so the
			// reflected layer gets the same colors as the worn one.
			if (inputChestExtraSprite != null)
			{
				outputChestExtraSprite.sprite = inputChestExtraSprite.sprite;
				outputChestExtraSprite.material.SetColor("_ColorOrigin1", inputChestExtraSprite.material.GetColor("_ColorOrigin1"));
				outputChestExtraSprite.material.SetColor("_ColorOrigin2", inputChestExtraSprite.material.GetColor("_ColorOrigin2"));
				outputChestExtraSprite.material.SetColor("_ColorOrigin3", inputChestExtraSprite.material.GetColor("_ColorOrigin3"));
                                          
				outputChestExtraSprite.material.SetColor("_ColorDesired1", inputChestExtraSprite.material.GetColor("_ColorDesired1"));
				outputChestExtraSprite.material.SetColor("_ColorDesired2", inputChestExtraSprite.material.GetColor("_ColorDesired2"));
				outputChestExtraSprite.material.SetColor("_ColorDesired3", inputChestExtraSprite.material.GetColor("_ColorDesired3"));
			}
			else
			{
				outputChestExtraSprite.sprite = null;
			}

			if (inputBootsExtraSprite != null)
			{
				outputBootsExtraSprite.sprite = inputBootsExtraSprite.sprite;
				outputBootsExtraSprite.material.SetColor("_ColorOrigin1", inputBootsExtraSprite.material.GetColor("_ColorOrigin1"));
				outputBootsExtraSprite.material.SetColor("_ColorOrigin2", inputBootsExtraSprite.material.GetColor("_ColorOrigin2"));
				outputBootsExtraSprite.material.SetColor("_ColorOrigin3", inputBootsExtraSprite.material.GetColor("_ColorOrigin3"));
                                          
				outputBootsExtraSprite.material.SetColor("_ColorDesired1", inputBootsExtraSprite.material.GetColor("_ColorDesired1"));
				outputBootsExtraSprite.material.SetColor("_ColorDesired2", inputBootsExtraSprite.material.GetColor("_ColorDesired2"));
				outputBootsExtraSprite.material.SetColor("_ColorDesired3", inputBootsExtraSprite.material.GetColor("_ColorDesired3"));
			}
			else
			{
				outputBootsExtraSprite.sprite = null;
			}

			if (inputHelmetExtraSprite != null)
			{
				outputHelmetExtraSprite.sprite = inputHelmetExtraSprite.sprite;
				outputHelmetExtraSprite.material.SetColor("_ColorOrigin1", inputHelmetExtraSprite.material.GetColor("_ColorOrigin1"));
				outputHelmetExtraSprite.material.SetColor("_ColorOrigin2", inputHelmetExtraSprite.material.GetColor("_ColorOrigin2"));
				outputHelmetExtraSprite.material.SetColor("_ColorOrigin3", inputHelmetExtraSprite.material.GetColor("_ColorOrigin3"));
                                          
				outputHelmetExtraSprite.material.SetColor("_ColorDesired1", inputHelmetExtraSprite.material.GetColor("_ColorDesired1"));
				outputHelmetExtraSprite.material.SetColor("_ColorDesired2", inputHelmetExtraSprite.material.GetColor("_ColorDesired2"));
				outputHelmetExtraSprite.material.SetColor("_ColorDesired3", inputHelmetExtraSprite.material.GetColor("_ColorDesired3"));
			}
			else
			{
				outputHelmetExtraSprite.sprite = null;
			}

			if (inputWeaponMainSprite != null)
			{
				outputWeaponMainSprite.sprite = inputWeaponMainSprite.sprite;
			}
			else
			{
                outputWeaponMainSprite.sprite = null;
            }

			if (inputWeaponSecondarySprite != null)
			{
				outputWeaponSecondarySprite.sprite = inputWeaponSecondarySprite.sprite;
			}
			else
			{
                outputWeaponSecondarySprite.sprite = null;
            }
		}
		else
		{
            // Out of range, all outputs are cleared whatever the inputs are.
            outputBaseSprite.sprite = null;

            outputChestSprite.sprite = null;
            outputBootsSprite.sprite = null;
            outputHelmetSprite.sprite = null;

            outputChestExtraSprite.sprite = null;
            outputBootsExtraSprite.sprite = null;
            outputHelmetExtraSprite.sprite = null;

            outputWeaponMainSprite.sprite = null;
            outputWeaponSecondarySprite.sprite = null;
        }
	}

	/// <summary>
	/// Removing these handlers again in UnsubscribeReflection and OnDestroy stops a destroyed pool
	/// from still receiving the static inventory events.
	/// </summary>
	private void SubscribeReflection()
	{
		HeroMerchantInventory.OnItemUnequipped += OnRemovedItem;
		HeroMerchantInventory.OnItemEquipped += OnEquipedItem;

		if ((HeroMerchant.Instance != null) && (HeroMerchant.Instance.heroMerchantController != null))
		{
			HeroMerchant.Instance.heroMerchantController.OnChangedWeapon += RefreshReflectionInput;
		}
	}

	private void UnsubscribeReflection()
	{
		HeroMerchantInventory.OnItemUnequipped -= OnRemovedItem;
		HeroMerchantInventory.OnItemEquipped -= OnEquipedItem;

		if ((HeroMerchant.Instance != null) && (HeroMerchant.Instance.heroMerchantController != null))
		{
			HeroMerchant.Instance.heroMerchantController.OnChangedWeapon -= RefreshReflectionInput;
		}
	}

	/// <summary>
	/// Both equipment handlers ignore their arguments and re-read every slot.
	/// </summary>
	private void OnRemovedItem(ItemStack stack,HeroMerchantInventory.EquipmentSlot slot)
    {
		RefreshReflectionInput();
    }

	private void OnEquipedItem(ItemStack stack, HeroMerchantInventory.EquipmentSlot slot)
    {
		RefreshReflectionInput();
    }

	/// <summary>
	/// Does nothing while heroMerchant is null, which holds from OnExit until the next entry. An
	/// empty slot nulls its input, which makes Update blank the matching output.
	/// </summary>
	private void RefreshReflectionInput()
	{
		if (heroMerchant)
		{
			inputBaseSprite = HeroMerchant.Instance.heroMerchantController.heroMerchantArt.GetComponentInChildren<SpriteRenderer>();

			if (HeroMerchant.Instance.heroMerchantController.equipedHelmetArmor)
			{
				inputHelmetSprite = HeroMerchant.Instance.heroMerchantController.equipedHelmetArmor.InGameArt.GetComponentInChildren<SpriteRenderer>();
			}
			else
			{
				inputHelmetSprite = null;
			}

			if (HeroMerchant.Instance.heroMerchantController.equipedChestArmor)
			{
				inputChestSprite = HeroMerchant.Instance.heroMerchantController.equipedChestArmor.InGameArt.GetComponentInChildren<SpriteRenderer>();
			}
			else
			{
				inputChestSprite = null;
			}

			if (HeroMerchant.Instance.heroMerchantController.equipedBootsArmor)
			{
				inputBootsSprite = HeroMerchant.Instance.heroMerchantController.equipedBootsArmor.InGameArt.GetComponentInChildren<SpriteRenderer>();
			}
			else
			{
				inputBootsSprite = null;
			}

			// Extra art is read only when the base piece exists, so the extra input is null for an
			// empty slot.
			if (HeroMerchant.Instance.heroMerchantController.equipedHelmetArmor && HeroMerchant.Instance.heroMerchantController.equipedHelmetArmor.InGameExtraArt != null)
			{
				inputHelmetExtraSprite = HeroMerchant.Instance.heroMerchantController.equipedHelmetArmor.InGameExtraArt.GetComponentInChildren<SpriteRenderer>();
			}
			else
			{
				inputHelmetExtraSprite = null;
			}

			if (HeroMerchant.Instance.heroMerchantController.equipedChestArmor && HeroMerchant.Instance.heroMerchantController.equipedChestArmor.InGameExtraArt != null)
			{
				inputChestExtraSprite = HeroMerchant.Instance.heroMerchantController.equipedChestArmor.InGameExtraArt.GetComponentInChildren<SpriteRenderer>();
			}
			else
			{
				inputChestExtraSprite = null;
			}

			if (HeroMerchant.Instance.heroMerchantController.equipedBootsArmor && HeroMerchant.Instance.heroMerchantController.equipedBootsArmor.InGameExtraArt != null)
			{
				inputBootsExtraSprite = HeroMerchant.Instance.heroMerchantController.equipedBootsArmor.InGameExtraArt.GetComponentInChildren<SpriteRenderer>();
			}
			else
			{
				inputBootsExtraSprite = null;
			}

			if (HeroMerchant.Instance.heroMerchantController.currentEquippedWeapon != null)
			{
				// Depends on the weapon's child layout: child 1, then child 0, then child 0 for
				// the main sprite and child 1 for the secondary.
				inputWeaponMainSprite = HeroMerchant.Instance.heroMerchantController.currentEquippedWeapon.transform.GetChild(1).GetChild(0).GetChild(0).GetComponentInChildren<SpriteRenderer>();
			}
			else
			{
				inputWeaponMainSprite = null;
			}

			if (HeroMerchant.Instance.heroMerchantController.currentEquippedWeapon != null)
			{
				inputWeaponSecondarySprite = HeroMerchant.Instance.heroMerchantController.currentEquippedWeapon.transform.GetChild(1).GetChild(0).GetChild(1).GetComponentInChildren<SpriteRenderer>();
			}
			else
			{
				inputWeaponSecondarySprite = null;
			}
		}
	}

	/// <summary>
	/// Ends the stay once the colliders stop touching, even without a trigger exit callback;
	/// heroMerchantCollider is kept, so the isHeroMerchantIn flag prevents repeated exits.
	/// </summary>
	private void LateUpdate()
	{
		if (heroMerchantCollider != null)
		{
			if (!areaCollider.IsTouching(heroMerchantCollider))
			{
				if (isHeroMerchantIn)
				{
					OnExit();
				}
			}
		}
	}

	private void OnDestroy()
	{
		UnsubscribeReflection();
	}

    
	/// <summary>
	/// One heal tick that moves reserve into health and reschedules itself. The chain ends when the
	/// reserve is empty, the hero's health is full, or heroMerchant has been cleared; that last
	/// test stops it after OnExit, as CancelInvoke only stops the first Invoke.
	/// </summary>
	private void ApplyHealingEffect()
	{
		// A full reserve is spent in about 200 ticks: a capacity of 100 heals 0.5 per tick.
		float healFactor = initialHealingHealth / 200;
		int ngpLevel = GameManager.Instance.GetCurrentGamePlusLevel();
        


		if (ngpLevel == 1)
		{
			healFactor = Constants.GetFloat("ngpArmorsHealthFactor") * initialHealingHealth / 200;
		}

		if (ngpLevel == 2)
		{
			// On level 2 the pool factor is divided back out, so the level 2 constant alone scales
			// the base capacity.
			healFactor = Constants.GetFloat("ngpPostDLCArmorsHealthFactor") * initialHealingHealth / (200 * healingFactor);
		}


        if (healingHealth > 0 && heroMerchant != null && heroMerchant.heroMerchantStats.currentHealth.Value < heroMerchant.heroMerchantStats.currentHealth.maxValue)
		{
			if (healingHealth-healFactor > 0)
			{
				heroMerchant.heroMerchantStats.currentHealth.Value += healFactor;
				healingHealth -= healFactor;
			}
			else
			{
				heroMerchant.heroMerchantStats.currentHealth.Value += Mathf.Abs(healingHealth - healFactor);
				// Emptying the reserve makes the next tick fail the healingHealth > 0 test.
				healingHealth = 0;
			}

			// Brightness follows the remaining share: half full gives (0.5 × 125 + 130) / 255 ≈
			// 0.75, empty gives 130 / 255 ≈ 0.51.
			float alpha = (((healingHealth / initialHealingHealth) * (255 - darknessTint)) + darknessTint) / 255f;
			render.color = new Color(alpha, alpha, alpha, 1);
			renderExtraLayer.color = render.color;

			incremment *= 0.95f;
			// With max health 100, the delays run 0.19 × 0.8 = 0.152 s, then 0.144 s, shrinking by
			// 5% each tick down to the 0.01 s floor. More max health gives shorter delays.
			DOVirtual.DelayedCall(Mathf.Max(incremment * (80.0f / heroMerchant.heroMerchantStats.currentHealth.maxValue), .01f), ApplyHealingEffect);
		}
	}

	/// <summary>
	/// Moves the splash to a point half of heroMerchantOffset below the hero, plays it and stops
	/// any swimming sound.
	/// </summary>
	private void GoSplash()
	{
		if (splash && splash.transform)
		{
			splash.transform.position = heroMerchant.transform.position - Vector3.up * heroMerchantOffset * 0.5f;
			splash.Play();
			MasterAudio.StopAllOfSound("will_swimming");
		}
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.gameObject.CompareTag("Player"))
		{
			heroMerchantCollider = collision;
			isHeroMerchantIn = true;
			// The Invoke fires after incremment is reset just below, so the first tick uses the
			// fresh 0.2.
			Invoke(nameof(ApplyHealingEffect), .01f);
			incremment = 0.2f;
			MasterAudio.PlaySound("will_splash");
			heroMerchant = HeroMerchant.Instance;
			heroMerchant.DestroyEffects();
			heroMerchant.heroMerchantController.StopVibration();
            // SlimeDamageArea applies its damage effect only while this flag is true.
            heroMerchant.heroMerchantStats.currentHealth.variableStat = true;
            GoSplash();
		}
	}

	private void OnTriggerExit2D(Collider2D collision)
	{
		// Needing heroMerchant means this does nothing once LateUpdate has already run OnExit and
		// cleared it.
		if (heroMerchant != null && collision.gameObject.CompareTag("Player"))
		{
			OnExit();
		}
	}

	/// <summary>
	/// Clearing heroMerchant here also turns off RefreshReflectionInput until the next entry.
	/// </summary>
	private void OnExit()
	{
		isHeroMerchantIn = false;
		GoSplash();
		heroMerchant.heroMerchantController.StopVibration();
		MasterAudio.PlaySound("will_splash_out");
		heroMerchant = null;
		CancelInvoke(nameof(ApplyHealingEffect));
	}
}
