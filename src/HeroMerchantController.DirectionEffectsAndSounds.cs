using UnityEngine;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;
using Sirenix.OdinInspector;
using DarkTonic.MasterAudio;

public partial class HeroMerchantController : MonoBehaviour {

	public DG.Tweening.Tweener MoveAutomaticallyToPoint(Vector2 endPosition, float time, bool useAnimation = true, bool timeIndependent = false) {
		ismovedExternally = true;
		if (useAnimation) {
			characterAnimator.SetBool ("Walk", true);
			SetArmorAnimatorBool("Walk", true);
			if (!currentHeroMerchantTrail.isPlaying){
				currentHeroMerchantTrail.Play();
			}
			if(weaponAnimator != null){
				weaponAnimator.SetBool ("Walk", true);
			}
		}

		Vector3 actualPosition = transform.position;
		Vector2 simulatedPosition = (endPosition - (Vector2)actualPosition).normalized * 10;
		UpdateDirection(simulatedPosition.x, simulatedPosition.y);

		var tweenReturner = transform.DOMove(new Vector3(endPosition.x, endPosition.y, actualPosition.z), time)
			.SetUpdate(timeIndependent)
			.OnComplete(()=>{
				ismovedExternally = false;
			})
			.OnKill(()=>{
				ismovedExternally = false;
			})
			.SetId("HeroMerchantController_MoveAutomaticallyToPoint");
		tweenReturner.SetEase(Ease.Linear);
		return tweenReturner;
	}

	public void StopMoveAutomatically(){
		DOTween.Kill("HeroMerchantController_MoveAutomaticallyToPoint");
	}

	public void SetDirection (Direction direction){
		lastActionArea = GetCurrentActionArea().GetComponent<ActionArea>();
		if(heroDirection != direction && lastActionArea != null) {
			ActionTrigger lastActionTrigger = lastActionArea.GetFirstActionTrigger();
			if (lastActionTrigger) {
				lastActionTrigger.SendMessage("Hide", SendMessageOptions.DontRequireReceiver);
			}
		}
		heroDirection = direction;
		ActionTrigger firstActionTrigger = lastActionArea.GetFirstActionTrigger();
		if (firstActionTrigger) {
			firstActionTrigger.SendMessage("Show", SendMessageOptions.DontRequireReceiver);
		}

		switch (heroDirection) {
		case Direction.Back:
			characterAnimator.SetBool ("UpDirection", true);
			characterAnimator.SetBool ("DownDirection", false);
			characterAnimator.SetBool ("LeftDirection", false);
			characterAnimator.SetBool ("RightDirection", false);
			SetArmorAnimatorBool ("UpDirection", true);
			SetArmorAnimatorBool ("DownDirection", false);
			SetArmorAnimatorBool ("LeftDirection", false);
			SetArmorAnimatorBool ("RightDirection", false);
			break;
		case Direction.Front:
			characterAnimator.SetBool ("UpDirection", false);
			characterAnimator.SetBool ("DownDirection", true);
			characterAnimator.SetBool ("LeftDirection", false);
			characterAnimator.SetBool ("RightDirection", false);
			SetArmorAnimatorBool ("UpDirection", false);
			SetArmorAnimatorBool ("DownDirection", true);
			SetArmorAnimatorBool ("LeftDirection", false);
			SetArmorAnimatorBool ("RightDirection", false);
			break;
		case Direction.Left:
			characterAnimator.SetBool ("UpDirection", false);
			characterAnimator.SetBool ("DownDirection", false);
			characterAnimator.SetBool ("LeftDirection", true);
			characterAnimator.SetBool ("RightDirection", false);
			SetArmorAnimatorBool ("UpDirection", false);
			SetArmorAnimatorBool ("DownDirection", false);
			SetArmorAnimatorBool ("LeftDirection", true);
			SetArmorAnimatorBool ("RightDirection", false);
			break;
		case Direction.Right:
			characterAnimator.SetBool ("UpDirection", false);
			characterAnimator.SetBool ("DownDirection", false);
			characterAnimator.SetBool ("LeftDirection", false);
			characterAnimator.SetBool ("RightDirection", true);
			SetArmorAnimatorBool ("UpDirection", false);
			SetArmorAnimatorBool ("DownDirection", false);
			SetArmorAnimatorBool ("LeftDirection", false);
			SetArmorAnimatorBool ("RightDirection", true);
			break;
		}
	}

	public Vector2 GetColliderOffsset(){
		return characterCollider.offset;
	}

	public Direction UpdateAnimationHeroDirection(float X, float Y){
		if(!(Mathf.Abs(inputDevice.LeftStick.X) >= _lowerDeadZone || Mathf.Abs(inputDevice.LeftStick.Y) >= _lowerDeadZone) ||
			!canMove || !_isMoveInputEnabled )
		{
			if(!IsPlayingDirectionableSecondaryAttackAnimation()){
				return heroDirection;
			}
		}
		return UpdateDirection(X, Y);
	}

	public Direction UpdateDirection(float X, float Y){
		if(X == 0 && Y == 0) {
			return heroDirection;
		} else if(X < 0) { //Left
			if(Y < 0) { //Down
				if (Mathf.Abs(X) > Mathf.Abs(Y)){
					SetDirection (Direction.Left);
					return Direction.Left;
				}else{
					SetDirection (Direction.Front);
					return Direction.Front;
				}
			} else { //Up
				if (Mathf.Abs(X) > Mathf.Abs(Y)){
					SetDirection (Direction.Left);
					return Direction.Left;
				}else{
					SetDirection (Direction.Back);
					return Direction.Back;
				}
			}
		} else { //Right
			if(Y < 0) { //Down
				if (Mathf.Abs(X) > Mathf.Abs(Y)){
					SetDirection (Direction.Right);
					return Direction.Right;
				}else{
					SetDirection (Direction.Front);
					return Direction.Front;
				}
			} else { //Up
				if (Mathf.Abs(X) > Mathf.Abs(Y)){
					SetDirection (Direction.Right);
					return Direction.Right;
				}else{
					SetDirection (Direction.Back);
					return Direction.Back;
				}
			}
		}
	}

	public Direction ParseInputToDirection(float input_X, float input_Y){
		if(!(Mathf.Abs(inputDevice.LeftStick.X) >= Constants.GetFloat("lowerDeadZone") || Mathf.Abs(inputDevice.LeftStick.Y) >= Constants.GetFloat("lowerDeadZone"))) {
			return heroDirection;
		} else if(input_X == 0 && input_Y == 0){
			return heroDirection;
		} else if(Mathf.Abs(input_X) == Mathf.Abs(input_Y)){
			return heroDirection;
		} else {
			if(input_X < 0) { //Left
				if(input_Y < 0) { //Down
					if (Mathf.Abs(input_X) > Mathf.Abs(input_Y)){
						return Direction.Left;
					}else{
						return Direction.Front;
					}
				} else { //Up
					if (Mathf.Abs(input_X) > Mathf.Abs(input_Y)){
						return Direction.Left;
					}else{
						return Direction.Back;
					}
				}
			} else { //Right
				if(input_Y < 0) { //Down
					if (Mathf.Abs(input_X) > Mathf.Abs(input_Y)){
						return Direction.Right;
					}else{
						return Direction.Front;
					}
				} else { //Up
					if (Mathf.Abs(input_X) > Mathf.Abs(input_Y)){
						return Direction.Right;
					}else{
						return Direction.Back;
					}
				}
			}
		}
	}

	public EightDirection ParseInputToEightDirection(float input_X, float input_Y){
		if( !(Mathf.Abs(inputDevice.LeftStick.X) >= Constants.GetFloat("lowerDeadZone") 
		      || Mathf.Abs(inputDevice.LeftStick.Y) >= Constants.GetFloat("lowerDeadZone")) ) 
		{
			return (EightDirection)heroDirection;
		} else if(input_X == 0 && input_Y == 0){
			return (EightDirection)heroDirection;
		} else {
			if(input_X < 0) { //Left
				if(input_Y < 0) { //Down
					if (Mathf.Abs(Mathf.Abs(input_X) - Mathf.Abs(input_Y)) < 0.5f){
						return EightDirection.LeftDown;
					} else if (Mathf.Abs(input_X) > Mathf.Abs(input_Y)){
						return EightDirection.Left;
					}else{
						return EightDirection.Front;
					}
				} else { //Up
					if (Mathf.Abs(Mathf.Abs(input_X) - Mathf.Abs(input_Y)) < 0.5f){
						return EightDirection.LeftUp;
					} else if (Mathf.Abs(input_X) > Mathf.Abs(input_Y)){
						return EightDirection.Left;
					}else{
						return EightDirection.Back;
					}
				}
			} else { //Right
				if(input_Y < 0) { //Down
					if (Mathf.Abs(Mathf.Abs(input_X) - Mathf.Abs(input_Y)) < 0.5f){
						return EightDirection.RightDown;
					} else if (Mathf.Abs(input_X) > Mathf.Abs(input_Y)){
						return EightDirection.Right;
					}else{
						return EightDirection.Front;
					}
				} else { //Up
					if (Mathf.Abs(Mathf.Abs(input_X) - Mathf.Abs(input_Y)) < 0.5f){
						return EightDirection.RightUp;
					} else if (Mathf.Abs(input_X) > Mathf.Abs(input_Y)){
						return EightDirection.Right;
					}else{
						return EightDirection.Back;
					}
				}
			}
		}
	}

	private bool CheckActionableObject(){
		GameObject actionArea = GetCurrentActionArea();
		ActionTrigger actionTrigger = actionArea.GetComponent<ActionArea>().GetFirstActionTrigger();
		if (actionTrigger != null && !CitizenDialog.conversationOpened && !stopActionableFromAnimatic && !IsPlayingSecondaryAttackAnimation()) {
			if (_activatedTrigger != actionTrigger){
				if (_activatedTrigger != null){
					_activatedTrigger.SendMessage("Deactivate", SendMessageOptions.DontRequireReceiver);
				}
				_activatedTrigger = actionTrigger;
				_activatedTrigger.SendMessage("Activate", SendMessageOptions.DontRequireReceiver);
			}
			if (actionTrigger.transform.parent != null && actionTrigger.transform.parent.GetComponent <Chest>() != null) {
				if (!actionTrigger.transform.parent.GetComponent<Chest>().isLocked) {
					return true;
				}
				return false;
			} 
			return true;			
		}
		return false;
	}

	private GameObject GetCurrentActionArea(){
		GameObject actionArea;
		switch (heroDirection){
		case Direction.Left:
			actionArea = leftActionArea;
			break;
		case Direction.Right:
			actionArea = rightActionArea;
			break;
		case Direction.Front:
			actionArea = frontActionArea;
			break;
		case Direction.Back:
			actionArea = backActionArea;
			break;
		default:
			actionArea = frontActionArea;
			break;
		}
		return actionArea;
	}

	private void InteractWithActionableObject(){
		GameObject actionArea = GetCurrentActionArea();
		ActionTrigger actionTrigger = actionArea.GetComponent<ActionArea>().GetFirstActionTrigger();
		if (actionTrigger != null) {
			Chest chestToOpen = actionTrigger.gameObject.GetComponent<Chest>();

			if (chestToOpen != null) {
				if (!chestToOpen.isLocked) {
					actionTrigger.executeAction();
				}
			} else {
				actionTrigger.executeAction();
			}
		}
	}

	private void InteractWithInstantActionableObject(){
		GameObject actionArea = GetCurrentActionArea();
		ActionTrigger actionTrigger = actionArea.GetComponent<ActionArea>().GetFirstInstantActionTrigger();
		if (actionTrigger != null) {
			actionTrigger.executeAction();
		}
	}

	private void InteractWithLongPressActionableObject(){
		GameObject actionArea = GetCurrentActionArea();
		ActionTrigger actionTrigger = actionArea.GetComponent<ActionArea>().GetFirstLongPressActionTrigger();
		if (actionTrigger != null) {
			actionTrigger.executeAction();
		}
	}

	public Vector3 RoundPositionToPixels(Vector3 pos){
		return new Vector3(Mathf.RoundToInt(transform.position.x), 
			Mathf.RoundToInt(transform.position.y), 0);
	}

	public void OnHealthChanged(float newHealth){
		if (previousHealth > newHealth) {
			characterAnimator.SetTrigger ("Damaged");
			SetArmorAnimatorTrigger ("Damaged");

			ResetPendantShortcut();
		}

		previousHealth = newHealth;
	}

	public void ResetPendantShortcut(){
		if(HUDManager.Instance.pendantShortcutHUD.IsChargingPendant){
			HUDManager.Instance.pendantShortcutHUD.StopChargingPendant();

			_isChargingPendant = false;

			_quickConsumeItemDelay = Constants.GetFloat("quickConsumeFirstDelay");
			_quickConsumeUsePendantDelay = Constants.GetFloat("quickConsumeUsePendantDelay");
		}
	}

	public void PlayDamagedEffect(Color color){
		#if UNITY_STANDALONE_WIN
			GameManager.Instance.SetDamageRedFlashLightsForLogitech();
			GameManager.Instance.SetDamageRedFlashLightsForRazer();
		#endif

		SetPlayingDamagedEffectToTrue();

		if (_tweenColorWhite != null) {
			_tweenColorWhite.Kill();
		}
		if (_tweenColorRed != null) {
			_tweenColorRed.Kill();
		}
		if (_tweenColorDefault != null) {
			_tweenColorDefault.Kill();
		}
		if (_tweenHidePlayerFromInvincible != null) {
			_tweenHidePlayerFromInvincible.Kill();
		}
		if (_tweenSetPlayerDamagedEffectToFalse != null) {
			_tweenSetPlayerDamagedEffectToFalse.Kill();
		}

		_tweenColorWhite = null;
		_tweenColorRed = null;
		_tweenColorDefault = null;
		_tweenHidePlayerFromInvincible = null;
		_tweenSetPlayerDamagedEffectToFalse = null;

		SetPlayerShaderFlashAmount (1);
		SetPlayerShaderColor(color);

		float willDamagedRedTime = Constants.GetFloat ("willDamagedRedTime");
		float willDamagedWhiteTime = Constants.GetFloat ("willDamagedWhiteTime");

		float totalTime = willDamagedRedTime;
		//Color1
		_tweenColorWhite = DOVirtual.DelayedCall(totalTime, SetPlayerShaderColorToWhite, true);

		totalTime += willDamagedWhiteTime;
		//Color2
		_tweenColorRed = DOVirtual.DelayedCall(totalTime, () => SetPlayerShaderColor(color), true);

		totalTime += willDamagedRedTime;
		//default
		_tweenColorDefault = DOVirtual.DelayedCall(totalTime, SetPlayerShaderToDefault, true);

		totalTime += (10 * willDamagedRedTime);
		_tweenSetPlayerDamagedEffectToFalse = DOVirtual.DelayedCall(totalTime, SetPlayingDamagedEffectToFalse, true);
	}

	public void SetPlayingDamagedEffectToTrue(){
		playingDamagedEffect = true;
	}

	public void SetPlayingDamagedEffectToFalse(){
		playingDamagedEffect = false;
		
		if (!_currentEquipedAbility.isInUse && heroMerchant.heroMerchantStats.currentHealth.Value > 0) {
			SetDefaultMode();
		}
	}

	//Invencibility
	public void StartPlayingInvencibilityEffect(float time, float delay = 0f) {

		_tweenDelayedHide = DOVirtual.DelayedCall(delay, HidePlayerArtFromInvincibleEffect, false);
		DOVirtual.DelayedCall(time, StopPlayingInvencibilityEffect, false);
	}

	public void KillInvencibleEffectTweens(){

		if(_tweenDelayedHide != null){
			_tweenDelayedHide.Kill();
		}
		if(_tweenHidePlayerFromInvincible != null){
			_tweenHidePlayerFromInvincible.Kill();
		}
		if(_tweenShowPlayerFromInvincible != null){
			_tweenShowPlayerFromInvincible.Kill();
		}

		_tweenDelayedHide = null;
		_tweenHidePlayerFromInvincible = null;
		_tweenShowPlayerFromInvincible = null;
	}

	public void StopPlayingInvencibilityEffect() {

		if (!heroMerchant.heroMerchantStats.isDead) { //If did not dead restore player's art
			EnableHeroMerchantArt(true);
			SetPlayerShaderColorToWhite ();
			SetPlayerShaderFlashAmount(0);
		}

	}

	public void SetPlayerShaderFlashAmount(float newValue){
		heroMerchantArt.GetComponentInChildren<SpriteRenderer>().material.SetFloat("_FlashAmount", newValue);
		//Armor
		if (equipedHelmetArmor != null && equipedHelmetArmor.equipmentRenderer) {
			equipedHelmetArmor.equipmentRenderer.material.SetFloat("_FlashAmount", newValue);
			if(equipedHelmetArmor.equipmentExtraRenderer != null){
				equipedHelmetArmor.equipmentExtraRenderer.material.SetFloat ("_FlashAmount", newValue);
			}
		}
		if (equipedChestArmor != null && equipedChestArmor.equipmentRenderer) {
			equipedChestArmor.equipmentRenderer.material.SetFloat("_FlashAmount", newValue);
			if(equipedChestArmor.equipmentExtraRenderer != null){
				equipedChestArmor.equipmentExtraRenderer.material.SetFloat ("_FlashAmount", newValue);
			}
		}
		if (equipedBootsArmor != null && equipedBootsArmor.equipmentRenderer) {
			equipedBootsArmor.equipmentRenderer.material.SetFloat("_FlashAmount", newValue);
			if(equipedBootsArmor.equipmentExtraRenderer != null){
				equipedBootsArmor.equipmentExtraRenderer.material.SetFloat ("_FlashAmount", newValue);
			}
		}
	}

	void SetPlayerShaderColorToRed(){
		SetPlayerShaderColor (Color.red);
	}

	void SetPlayerShaderColorToWhite(){
		SetPlayerShaderColor (Color.white);
	}

	public void SetPlayerShaderCorlor(Color color){
		SetPlayerShaderColor(color);
	}

	/// <summary>
	/// It disables damaged effect on player.
	/// </summary>
	public void SetPlayerShaderToDefault(){
		SetPlayerShaderFlashAmount (0);
		SetPlayerShaderColorToWhite ();
	}

	public void SetPlayerShaderColor(Color newColor){
		heroMerchantArt.GetComponentInChildren<SpriteRenderer>().material.SetColor("_Color",newColor);
		//Armor
		if (equipedHelmetArmor != null && equipedHelmetArmor.equipmentRenderer) {
			equipedHelmetArmor.equipmentRenderer.material.SetColor("_Color", newColor);
			if(equipedHelmetArmor.equipmentExtraRenderer != null){
				equipedHelmetArmor.equipmentExtraRenderer.material.SetColor ("_Color", newColor);
			}
		}
		if (equipedChestArmor != null && equipedChestArmor.equipmentRenderer) {
			equipedChestArmor.equipmentRenderer.material.SetColor("_Color", newColor);
			if(equipedChestArmor.equipmentExtraRenderer != null){
				equipedChestArmor.equipmentExtraRenderer.material.SetColor ("_Color", newColor);
			}
		}
		if (equipedBootsArmor != null && equipedBootsArmor.equipmentRenderer) {
			equipedBootsArmor.equipmentRenderer.material.SetColor("_Color", newColor);
			if(equipedBootsArmor.equipmentExtraRenderer != null){
				equipedBootsArmor.equipmentExtraRenderer.material.SetColor ("_Color", newColor);
			}
		}
	}

	public void HidePlayerArtFromInvincibleEffect() {
		if (!heroMerchant.heroMerchantStats.isDead) { //Hide player if not dead
			DisableHeroMerchantArt();
			_tweenHidePlayerFromInvincible = DOVirtual.DelayedCall (Constants.GetFloat ("willInvincibleBlinkDuration"), ShowPlayerArtFromInvincibleEffect, false);
		}
	}

	public void ShowPlayerArtFromInvincibleEffect() {
		if (!heroMerchant.heroMerchantStats.isDead) { //Show player if not dead
			EnableHeroMerchantArt(true);
			_tweenShowPlayerFromInvincible = DOVirtual.DelayedCall (Constants.GetFloat ("willInvincibleBlinkDuration"), HidePlayerArtFromInvincibleEffect, false);
		}
	}
	//INVENCIBLE

	public int GetActualLayer(){
		return gameObject.layer;
	}

	public void SetDefaultLayer() {
		gameObject.layer = LayerMask.NameToLayer("Default");
	}

	public void SetFlyingLayer() {
		gameObject.layer = LayerMask.NameToLayer("Flying");
	}

	public bool GetIntangibleMode() {
		return isIntangible;
	}

	public void SetIntangibleMode(int isHolesEnabled = 0) {
		isHolesIntangible = isHolesEnabled > 0;

		Physics2D.IgnoreLayerCollision (LayerMask.NameToLayer ("IntangibleHero"), LayerMask.NameToLayer ("SunkenObstacle"), !isHolesIntangible);

		gameObject.layer = LayerMask.NameToLayer("IntangibleHero");

		// Only set variable stat if godMode is not enabled. When godMode is enabled, player is not taking damage.
		if(!heroMerchant.isGodModeEnabled){
			previousHealthVariability = heroMerchant.heroMerchantStats.currentHealth.variableStat;
		}
		isIntangible = true;
	}

	public void SetDefaultMode(int isHolesEnabled = 0) {
		isIntangible = false;
		if (!heroMerchant.isGodModeEnabled) {
			isHolesIntangible = false;

			if(!CheckForHoles()){
				gameObject.layer = LayerMask.NameToLayer("Default");
				heroMerchant.heroMerchantStats.currentHealth.variableStat = true;
			}
		} else {
			gameObject.layer = LayerMask.NameToLayer("Flying");
		}
	}

	public void SetNonDamageFromEnemiesLayer() {
		gameObject.layer = LayerMask.NameToLayer("EnemyProjectile");
	}

	public void EnableAbilityTrail() {
		abilityTrail.enabled = true;
	}

	public void DisableAbilityTrail() {
		abilityTrail.enabled = false;
	}

	public void AbilityUseStart() {
		ResetCurrentWeaponAnimator();
		AbilityPlayEffect();
		currentEquipedAbility.SendAbilityUseStart();
	}

	public void AbilityPlayEffect() {
		abilityEffect.Play ();
	}

	public void AbilityUseEnd() {
		currentEquipedAbility.SendAbilityUseEnd();
		
		UpdateAnimationHeroDirection(inputDevice.LeftStick.X, inputDevice.LeftStick.Y);
	}
	
	public bool CheckIfPlayerIsInASunkenObstacle(){
		Vector2 actualPos = transform.position + Constants.GetFloat("merchantColliderYOffset") * Vector3.up;
		Vector2 size = Vector2.one;
		var collider2D = Physics2D.OverlapBox(actualPos, size, 0f, holesMask); 
		return collider2D != null;
	}

	public void ConsumeHotkeyItem(){
		ItemStack consumableItem = heroMerchant.heroMerchantInventory.GetEquippedItemByType (HeroMerchantInventory.EquipmentSlot.Potion);

		if(consumableItem != null){
			Consumable consumableToUse = consumableItem.GetComponent<Consumable> ();
			if(consumableToUse.SendConsumeEvent()){

				InstantiatePotionVisualEffect();

				if (consumableItem.Quantity > 0) {
					//Consumed
					HUDManager.Instance.SetPotionQuantity(consumableItem.Quantity);
				} else {
					//Destroy
					HUDManager.Instance.SetEmptyConsumableIcon();

					heroMerchant.heroMerchantInventory.SetEquippedItemByType (null, HeroMerchantInventory.EquipmentSlot.Potion);
				}
			}

			previousHealth = heroMerchant.heroMerchantStats.currentHealth.Value;
		}
	}

	public  void PlayDamagedSound(){
	}

	public void PlayDeathSound(){
		MasterAudio.PlaySound ("will_death");
	}

	public void PlayPotionSound(){
		if(!HUDManager.Instance.IsHUDHidden() && !HUDManager.Instance.IsHUDHiddenExceptMoney()) {
			MasterAudio.PlaySound ("will_potion_used");
		}
	}

	public void PlayPendantAbsorbSound(){
		MasterAudio.PlaySound ("will_pendant_absorb");
	}
	
	public void SetStepSound(string sound){
		stepSound = sound;
	}

	public void SetStepTemporalSound(string sound){
		stepTemporalSound = sound;
	}

	public void PlayStepSound(){
		if(heroMerchantArt.activeInHierarchy){
			if(string.IsNullOrEmpty(stepTemporalSound)){
				MasterAudio.PlaySound (stepSound);
			} else {
				MasterAudio.PlaySound (stepTemporalSound);
			}
		}
	}

	public void PlaySwimmingSound(){
		if(characterAnimator.GetBool("Walk")) {
			MasterAudio.PlaySound ("will_swimming");
		}
	}

	public void PlayTallGrassSound(){
		if(characterAnimator.GetBool("Walk")) {
			MasterAudio.PlaySound ("will_step_town_highgrass");
		}
	}

	private void PlaySecondaryAttackReadySound(){
		MasterAudio.PlaySound ("will_attack_charged");
	}

	private void StopSecondaryAttackReadySound(){
		MasterAudio.StopAllOfSound ("will_attack_charged");
	}

	private void PlaySecondaryAttackChargingSound(){
		MasterAudio.PlaySound ("will_attack_charging");
	}

	private void StopSecondaryAttackChargingSound(){
		MasterAudio.StopAllOfSound ("will_attack_charging");
	}

	public void PlayMainWeaponAttackSound(){
		if(currentEquippedWeapon){
			currentEquippedWeapon.PlayMainAttackSound();
		}
	}

	public void StartSpearRunningSoundFromAnimation(){
	}

	public void StopSpearRunningSoundFromAnimation(){
	}

	public void StartSpearSecondaryFinishSoundFromAnimation(){
	}

	public void StartBigSwordSecondarySoundFromAnimation(){
		MasterAudio.PlaySound("big_sword_secondary_attack_swing");
	}
}
