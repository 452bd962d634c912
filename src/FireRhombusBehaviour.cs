/*
 * Drives a flying mini-boss that drifts in eight directions and alternates between a fireball
 * volley and a spinning beam. ChooseAndApplyAction counts attackTimer down while the boss is not
 * attacking. AttackPlayer then sets an animator bool, and animation events call ShotAttack or
 * BeamAttack, whose coroutines end in FinishAttack and return the state to Idle. attackControl
 * blocks a second coroutine until 1.5 s after FinishAttack. The corrupted variant also teleports
 * near the hero between volleys by tweening shader world bounds through SetPortalBounds, and the
 * class tracks a no-hit achievement and the boss health bar.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using EvsaLin.Platforms;

public class FireRhombusBehaviour : EnemyBehaviour
{
	public Transform shootsLocation;
	public GameObject fireballPrefab;
	public EnergyBeam energyBeam;
	/// <summary>
	/// Seconds until the first attack; after each attack it is reset to a random 3 to 3.5 s.
	/// </summary>
	private float attackTimer = 1f;
	/// <summary>
	/// Diagonal entries have length about 1.41, but MoveEnemy clamps the velocity, so every
	/// direction moves at the same speed.
	/// </summary>
	private List<Vector3> posibleMoves = new List<Vector3> { Vector3.right, Vector3.up, -Vector3.right, -Vector3.up, new Vector3(1, 1, 0), new Vector3(-1, 1, 0), new Vector3(1, -1, 0), new Vector3(-1, -1, 0) };
	private Vector2 currentDirection;
	private Rigidbody2D body;
	/// <summary>
	/// Length of the raycast ahead of the boss; a boundary hit within it reverses the direction.
	/// </summary>
	private float checkObstacleDistance = 60;
	private LayerMask movemmentMask;
	private LayerMask enemyMask;
	private LayerMask shootMask;
	/// <summary>
	/// Set only for the shot attack, so the boss keeps drifting while firing; during the beam,
	/// WhileAttacking holds it still.
	/// </summary>
	bool shouldMoveAttacking = false;
	bool attackControl = false;

	public bool isCorrupted = false;

	public Transform beamTransform;

	//ART STUFF
	[Header("Art stuff")]
	public Transform bodyArt;
	public Transform shadow;
	public GameObject topPiece;
	public float falltime = 0.3f;
	public float fallDistance = -5;
	private Tween hoverTween;
	private Tween shadowTween;
	public GameObject fireballArt;
	public ParticleSystem slamParticles;
	public GameObject clothGO;
	public AnimationCurve fallCurve;
	public GameObject beamEndParticles;
	public GameObject teleportWarningPrefab;
	public ParticleSystem portalEndParticles;
	public ParticleSystem lavaParticles;

	private Sounds_FireRhombus sounds_FireRhombus = null;

	/// <summary>
	/// Cleared and unsubscribed the first time HeroMerchant.OnDealedDamage fires, so the flag can
	/// only go from true to false.
	/// </summary>
	bool perfectMiniBoss = true;
	/// <summary>
	/// Count consecutive attacks of each kind; once one reaches 2, AttackPlayer forces the other
	/// kind.
	/// </summary>
	int beamAttackCounter = 0;
	int shotAttackCounter = 0;

	private void OnHeroDamaged(float damage, Enemy enemy)
	{
		HeroMerchant.OnDealedDamage -= OnHeroDamaged;
		perfectMiniBoss = false;
	}

	private void OnHeroDie()
    {
		HeroMerchant.OnDie -= OnHeroDie;
		HUDManager.Instance.DisableBossHealthBar();
	}

    /// <summary>
    /// The movement mask holds the two boundary layers, and shootMask adds RisenObstacle to it.
    /// </summary>
    void Start()
	{

		body = GetComponent<Rigidbody2D>();
		movemmentMask = (1 << LayerMask.NameToLayer("LevelBoundary")) | (1 << LayerMask.NameToLayer("EnemyBoundary"));
		enemyMask = (1 << LayerMask.NameToLayer("Default"));
		shootMask = movemmentMask | (1 << LayerMask.NameToLayer("RisenObstacle"));
		HoverTween();

		perfectMiniBoss = true;
		HeroMerchant.OnDealedDamage += OnHeroDamaged;
		HeroMerchant.OnDie += OnHeroDie;
	}

	/// <summary>
	/// Returns early if the hover is already playing, so repeated calls don't stack tweens.
	/// Otherwise it snaps the art to zero and yoyos it 15 units up and back each second, while the
	/// shadow scales between 1 and 0.8 in step.
	/// </summary>
	void HoverTween()
	{
		if (hoverTween != null && hoverTween.IsPlaying())
			return;

		bodyArt.localPosition = Vector3.zero;
		hoverTween = bodyArt.DOLocalMoveY(15, 1).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad).SetUpdate(false);
		if (shadowTween != null)
			shadowTween.Kill();
		shadow.localScale = Vector3.one;
		shadowTween = shadow.DOScale(0.8f, 1).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad).SetUpdate(false);
	}

	/// <summary>
	/// sounds_FireRhombus may be absent, which is why every sound call later checks it for null.
	/// </summary>
	public override void Init()
	{
		base.Init();
		ResetPortalBounds();
		sounds_FireRhombus = GetComponent<Sounds_FireRhombus>();
		beamTransform.GetComponent<SpriteRenderer>().enabled = false;
		beamTransform.GetComponent<Collider2D>().enabled = false;
		beamTransform.GetComponentInChildren<ParticleSystem>().Stop();
		enemy.IsMiniBoss = true;
	}

	/// <summary>
	/// The health subscription made here is removed in OnDeath.
	/// </summary>
	public override void StartTargetingPlayer()
	{

		base.StartTargetingPlayer();
		enemy.enemyStats.OnHealthChanged += UpdateBossHealthBar;
		HUDManager.Instance.SetMaxBossHealth(enemy.enemyStats.maxHealth);
		HUDManager.Instance.EnableBossHealthBar();
		HUDManager.Instance.SetBossHealth(enemy.enemyStats.CurrentHealth);

		GUIManager.Instance.ShowDungeonWelcomeScroll(DungeonManager.Instance.culture, 2, true, true, isCorrupted);
	}

	public void UpdateBossHealthBar(float currentHealth)
	{
		HUDManager.Instance.SetBossHealth(currentHealth);
	}

	public override void EnemyRoom_OnRoomEnter()
	{
		base.EnemyRoom_OnRoomEnter();

		enemyState = EnemyState.Idle;
	}

	/// <summary>
	/// The achievement unlocks only if perfectMiniBoss was never cleared during the fight.
	/// </summary>
	protected override void OnDeath()
	{
		HeroMerchant.OnDealedDamage -= OnHeroDamaged;

		if (perfectMiniBoss)
			Platform.Achievements.UnlockAchievement("HEXA_PERFECT");

		enemy.enemyStats.OnHealthChanged -= UpdateBossHealthBar;

		if (isCorrupted)
		{
			HeroStatistics.Instance.RegisterHexaCorruptedDeath();
		}
		else
		{
			HeroStatistics.Instance.RegisterHexaDeath();
		}
		HUDManager.Instance.DisableBossHealthBar();
		base.OnDeath();
	}

	void OnDestroy()
	{
		GUIManager.Instance.HideDungeonWelcomeScrollOnBossDeath(0);
		HUDManager.Instance.DisableBossHealthBarAndName();
	}

	/// <summary>
	/// The timer advances only outside attacks. For example, after a reset to 3.2 s the boss moves
	/// on every call until about 3.2 s of frame time has passed, then attacks.
	/// </summary>
	public override void ChooseAndApplyAction()
	{
		if (enemyState != EnemyState.Attacking)
		{
			attackTimer -= Time.deltaTime;
			if (attackTimer <= 0)
			{
				attackTimer = Random.Range(3f, 3.5f);
				AttackPlayer();
			}
			else
			{
				MoveEnemy();
			}
		}
		else
		{
			WhileAttacking();
		}
	}
	void WhileAttacking()
	{
		if (shouldMoveAttacking)
		{
			MoveEnemy();
		}
		else
		{
			body.velocity = Vector2.zero;
		}
	}

	/// <summary>
	/// An Idle boss first picks a new direction and restarts the ChooseDirection chain. Switching
	/// to PursuingPlayer stops later calls from picking again until FinishAttack sets Idle.
	/// </summary>
	public override void MoveEnemy()
	{
		if (enemyState == EnemyState.Idle)
		{
			ChooseDirection();
		}
		if (enemyState != EnemyState.Attacking)
		{
			enemyState = EnemyState.PursuingPlayer;
		}

		// A boundary within 60 units ahead flips the direction. For example, (1,1) becomes
		// (-1,-1).
		if (Physics2D.Raycast(transform.position, currentDirection, checkObstacleDistance, movemmentMask).collider != null)
		{
			currentDirection = -currentDirection;
		}
		Vector2 direction = Vector2.zero;
		currentDirection += direction * 0;
		// Clamping to length 1 turns (1,1) into about (0.71,0.71), so the speed is always
		// enemyStats.speed times 2.
		body.velocity = Vector2.ClampMagnitude(currentDirection, 1) * enemy.enemyStats.speed * 2;
	}

	/// <summary>
	/// Cancelling first keeps a single pending call. The integer Random.Range excludes its upper
	/// bound, so the next change comes after 3 or 4 seconds.
	/// </summary>
	private void ChooseDirection()
	{
		CancelInvoke("ChooseDirection");
		int max = posibleMoves.Count - 1;
		currentDirection = posibleMoves[Random.Range(0, max)];
		Invoke("ChooseDirection", Random.Range(3, 5));
	}

	/// <summary>
	/// attackPick is 0 to 99, so values 51 to 99 lean to the shot. The counters then override the
	/// roll: after two shots in a row, a shot roll still yields a beam and resets shotAttackCounter
	/// to 0.
	/// </summary>
	public override void AttackPlayer()
	{
		enemyState = EnemyState.Attacking;
		int attackPick = Random.Range(0, 100);
		if (attackPick > 50)
		{
			if (shotAttackCounter < 2)
			{
				shotAttackCounter++;
				beamAttackCounter = 0;
				shouldMoveAttacking = true;
				enemyAnimator.SetBool("attackShot", true);
			}
			else
			{
				beamAttackCounter++;
				shotAttackCounter = 0;
				enemyAnimator.SetBool("attackBeam", true);
				// Killing the hover frees bodyArt and the shadow for the fall in
				// ResetHoverPosition; ResetTransformAndScale restarts the hover afterwards.
				hoverTween.Kill();
				shadowTween.Kill();
			}
		}
		else
		{
			if (beamAttackCounter < 2)
			{
				beamAttackCounter++;
				shotAttackCounter = 0;
				enemyAnimator.SetBool("attackBeam", true);
				hoverTween.Kill();
				shadowTween.Kill();
			}
			else
			{
				shotAttackCounter++;
				beamAttackCounter = 0;
				shouldMoveAttacking = true;
				enemyAnimator.SetBool("attackShot", true);
			}
		}

		// Stops direction changes during the attack, so a drifting shot attack keeps its current
		// heading.
		CancelInvoke("ChooseDirection");
	}

	/// <summary>
	/// A half-size of 6000 around the boss gives the shader a window that in practice does not clip
	/// anything.
	/// </summary>
	void ResetPortalBounds()
    {
		SetPortalBounds(6000);
	}

	/// <summary>
	/// Writes a square of half-size _size centred on the current position into each material's
	/// min/max world bounds. Because it is also a DOTween setter, 60 to 0 shrinks the boss out of
	/// view and 0 to 100 grows it back.
	/// </summary>
	void SetPortalBounds(float _size)
    {
        foreach(var spriteRenderer in aditionalSpriteRenderer)
        {
			spriteRenderer.material.SetFloat("_MinWorldPosX", transform.position.x - _size);
			spriteRenderer.material.SetFloat("_MinWorldPosY", transform.position.y - _size);
			spriteRenderer.material.SetFloat("_MaxWorldPosX", transform.position.x + _size);
			spriteRenderer.material.SetFloat("_MaxWorldPosY", transform.position.y + _size);
		}

		enemy.enemySprite.material.SetFloat("_MinWorldPosX", transform.position.x - _size);
		enemy.enemySprite.material.SetFloat("_MinWorldPosY", transform.position.y - _size);
		enemy.enemySprite.material.SetFloat("_MaxWorldPosX", transform.position.x + _size);
		enemy.enemySprite.material.SetFloat("_MaxWorldPosY", transform.position.y + _size);
	}

	//ANIMATION EVENTS
	public void ResetHoverPosition()
	{
		// Animation event that drops the art to fallDistance along fallCurve and shakes the screen
		// on landing, while the shadow grows to 1.2.
		bodyArt.DOLocalMoveY(fallDistance, falltime).SetEase(fallCurve).SetUpdate(false).OnComplete(() => ScreenShake());
		shadow.DOScale(1.2f, falltime).SetUpdate(false).SetEase(fallCurve);
	}
	public void ResetTransformAndScale()
	{
		bodyArt.DOLocalMoveY(0, 0.2f).SetEase(Ease.Linear);
		// After 0.2 s the hover loop restarts from the shadow tween's completion.
		shadow.DOScale(1, 0.2f).SetEase(Ease.Linear).OnComplete(() => HoverTween());
	}

	public void ScreenShake()
	{
		DoScreenShakeFromEnemyAnimation();
	}

	/// <summary>
	/// attackControl ignores repeated animation events until ResetAttackControl runs.
	/// </summary>
	public void ShotAttack()
	{
		if (!attackControl)
		{
			attackControl = true;
			print("Shoot Attack");
			StartCoroutine(ShootAttackLogic());
		}
	}

	/// <summary>
	/// Fires four bursts of three fireballs 0.2 s apart, with a 1 s pause or a teleport between
	/// bursts. Emission restarts at 24 and scale at 1, and each shot takes away 2 and 0.08, so
	/// after twelve shots emission is 0 and scale is 0.04.
	/// </summary>
	IEnumerator ShootAttackLogic()
	{
		var emision = fireballArt.GetComponentInChildren<ParticleSystem>().emission;
		emision.rateOverTime = 24;
		fireballArt.SetActive(true); fireballArt.transform.localScale = Vector3.one;
		enemyAnimator.SetBool("attackShot", true);
		lavaParticles.Play();

		yield return new WaitForSeconds(0.2f);
		ShootFireball();
		yield return new WaitForSeconds(0.2f);
		ShootFireball();
		yield return new WaitForSeconds(0.2f);
		ShootFireball();
        if (isCorrupted)
        {
			// Offsets the hero's position by a whole number from -16 to 15 on each axis. The tile
			// round trip then snaps that point to a tile position, offset by the room's position.
			Vector3 tpDestination = heroMerchantTransform.position + new Vector3(Random.Range(-16, 16), Random.Range(-16, 16));
			tpDestination = (Vector3)enemy.enemyRoom.TranslateTileToPosition(enemy.enemyRoom.TranslatePositionToTile(tpDestination)) + enemy.enemyRoom.transform.position;
			GameObject tpWarning = Instantiate(teleportWarningPrefab, transform.position, Quaternion.identity);
			// The warning flies to the destination over 0.4 s while the bounds shrink 60 to 0.
			// After 0.5 s the boss jumps there, its bounds grow 0 to 100, and on completion they
			// are reset to 6000.
			DOTween.To(SetPortalBounds, 60, 0, .4f).SetEase(Ease.Linear).SetUpdate(false);
			tpWarning.transform.DOMove(tpDestination, 0.4f);
			tpWarning.SetActive(true);
			tpWarning.transform.localScale = Vector3.zero;
			tpWarning.transform.DOScale(1.2f, 0.4f);
			portalEndParticles.Play();
            if (sounds_FireRhombus != null)
                sounds_FireRhombus.PlayFireRhombusHide();
			fireballArt.SetActive(false);

			yield return new WaitForSeconds(0.5f);
			fireballArt.SetActive(true);
            if (sounds_FireRhombus != null)
                sounds_FireRhombus.PlayFireRhombusAppear();
			transform.position = tpDestination;
			DOTween.To(SetPortalBounds, 0, 100, .2f).SetEase(Ease.Linear).SetUpdate(false).OnComplete(()=> ResetPortalBounds());



			yield return new WaitForSeconds(0.5f);
		}
		else
		{
			yield return new WaitForSeconds(1);
		}
		// Second burst, fired from the new position when corrupted.
		ShootFireball();
		yield return new WaitForSeconds(0.2f);
		ShootFireball();
		yield return new WaitForSeconds(0.2f);
		ShootFireball();
        if (isCorrupted)
        {
			Vector3 tpDestination = heroMerchantTransform.position + new Vector3(Random.Range(-16, 16), Random.Range(-16, 16));
			tpDestination = (Vector3)enemy.enemyRoom.TranslateTileToPosition(enemy.enemyRoom.TranslatePositionToTile(tpDestination)) + enemy.enemyRoom.transform.position;
			GameObject tpWarning = Instantiate(teleportWarningPrefab, transform.position, Quaternion.identity);
			DOTween.To(SetPortalBounds, 60, 0, .4f).SetEase(Ease.Linear).SetUpdate(false);
			tpWarning.transform.DOMove(tpDestination, 0.4f);
			tpWarning.SetActive(true);
			tpWarning.transform.localScale = Vector3.zero;
			tpWarning.transform.DOScale(1.2f, 0.4f);
			portalEndParticles.Play();
            if (sounds_FireRhombus != null)
                sounds_FireRhombus.PlayFireRhombusHide();
            fireballArt.SetActive(false);
			yield return new WaitForSeconds(0.5f);
			fireballArt.SetActive(true);
            if (sounds_FireRhombus != null)
                sounds_FireRhombus.PlayFireRhombusAppear();
			transform.position = tpDestination;
			DOTween.To(SetPortalBounds, 0, 100, .2f).SetEase(Ease.Linear).SetUpdate(false).OnComplete(() => ResetPortalBounds());


			yield return new WaitForSeconds(0.5f);
		}
		else
		{
			yield return new WaitForSeconds(1);
		}
		ShootFireball();
		yield return new WaitForSeconds(0.2f);
		ShootFireball();
		yield return new WaitForSeconds(0.2f);
		ShootFireball();
        if (isCorrupted)
        {
			Vector3 tpDestination = heroMerchantTransform.position + new Vector3(Random.Range(-16, 16), Random.Range(-16, 16));
			tpDestination = (Vector3)enemy.enemyRoom.TranslateTileToPosition(enemy.enemyRoom.TranslatePositionToTile(tpDestination)) + enemy.enemyRoom.transform.position;
			GameObject tpWarning = Instantiate(teleportWarningPrefab, transform.position, Quaternion.identity);
			DOTween.To(SetPortalBounds, 60, 0, .4f).SetEase(Ease.Linear).SetUpdate(false);
			tpWarning.transform.DOMove(tpDestination, 0.4f);
			tpWarning.SetActive(true);
			tpWarning.transform.localScale = Vector3.zero;
			tpWarning.transform.DOScale(1.2f, 0.4f);
			portalEndParticles.Play();
			if (sounds_FireRhombus != null)
				sounds_FireRhombus.PlayFireRhombusHide();
            fireballArt.SetActive(false);
			yield return new WaitForSeconds(0.5f);
			if (sounds_FireRhombus != null)
				sounds_FireRhombus.PlayFireRhombusAppear();
			fireballArt.SetActive(true);
			transform.position = tpDestination;
			DOTween.To(SetPortalBounds, 0, 100, .2f).SetEase(Ease.Linear).SetUpdate(false).OnComplete(() => ResetPortalBounds());

			yield return new WaitForSeconds(0.5f);
		}
		else
		{
			yield return new WaitForSeconds(1);
		}
		ShootFireball();
		yield return new WaitForSeconds(0.2f);
		ShootFireball();
		yield return new WaitForSeconds(0.2f);
		ShootFireball();

		FinishAttack();
	}

	/// <summary>
	/// The direction is fixed at spawn. The fireball is rotated so its up axis faces the hero, then
	/// tweened 512 units along that line over 2 s, so it does not home.
	/// </summary>
	void ShootFireball()
	{
		DoFireShotAttackVibrationFromAnimation();
		fireballArt.transform.localScale = fireballArt.transform.localScale - new Vector3(0.08f, 0.08f, 0.08f);
		Vector3 pos = heroMerchantTransform.position - shootsLocation.position;
		GameObject newFireball = Instantiate(fireballPrefab, shootsLocation.position, Quaternion.identity);
		var emision = fireballArt.GetComponentInChildren<ParticleSystem>().emission;
		// The drop of 2 per shot matches the twelve shots fired from the reset value of 24 in
		// ShootAttackLogic.
		emision.rateOverTime = emision.rateOverTime.constant - 2;
		newFireball.SetActive(true);
		newFireball.transform.eulerAngles = new Vector3(0, 0,
			Angle(Vector2.up, (heroMerchantTransform.position - shootsLocation.position).normalized ));
		newFireball.transform.DOMove((pos.normalized * 512) + shootsLocation.position, 2).SetUpdate(false);
		Debug.DrawRay(shootsLocation.position, pos, Color.red, 0.2f);
	}
	/// <summary>
	/// Turns the unsigned 0 to 180 angle into 0 to 360 using the sign of the cross product. For me
	/// = up and other = right, the angle is 90 and the cross z is +1, so it returns 270, which
	/// rotates up onto right.
	/// </summary>
	public static float Angle(Vector2 me, Vector2 other)
	{
		float angle = Vector2.Angle(other, me);
		if (Vector3.Cross(other, me).z > 0) angle = 360 - angle;
		return angle;
	}
	public void BeamAttack()
	{
		if (!attackControl)
		{
			attackControl = true;
			StartCoroutine(BeamAttackLogic());
		}
	}

	/// <summary>
	/// Turns the beam from an angle facing the hero (+90) through 1080 degrees, which is three full
	/// turns in 5 s at a linear 216 degrees per second. The tween's completion calls FinishAttack,
	/// and topPiece hides 0.35 s later.
	/// </summary>
	IEnumerator BeamAttackLogic()
	{
		topPiece.SetActive(true);
		beamEndParticles.SetActive(true);
		lavaParticles.Play();
		int startAngle = 0;
		int endAngle = 1080;
		startAngle = (int)Extensions.GetAngleFromVector(transform.right, heroMerchantTransform.position - transform.position) + 90;

		endAngle += startAngle;


		beamTransform.gameObject.SetActive(true);
		beamTransform.GetComponent<SpriteRenderer>().enabled = true;
		beamTransform.GetComponent<Collider2D>().enabled = true;
		beamTransform.GetComponentInChildren<ParticleSystem>().Play();
		beamTransform.GetComponent<FireRhombusBeam>().angle = startAngle;

		// The getter and setter look up FireRhombusBeam on each access, so the tween drives
		// whatever component is on beamTransform.
		DOTween.To(() => beamTransform.GetComponent<FireRhombusBeam>().angle,
			f => beamTransform.GetComponent<FireRhombusBeam>().angle = f, endAngle, 5).SetEase(Ease.Linear).SetUpdate(false).SetTarget(this).OnComplete(() => FinishAttack());

		yield return new WaitForSeconds(5.35f);

		topPiece.SetActive(false);
	}
	/// <summary>
	/// Fades the cloth to fully transparent black; FinishAttack tests for exactly that colour to
	/// decide whether to reset the cloth.
	/// </summary>
	public void DeactivateCloth()
	{
		clothGO.GetComponent<SpriteRenderer>().DOColor(new Color(0, 0, 0, 0), 0.25f).SetUpdate(false);
		slamParticles.Play();
	}

	/// <summary>
	/// Shared end of both attacks. It hides beam and fireball art, returns to Idle, clears both
	/// animator bools and restores the hover. attackControl stays set for another 1.5 s.
	/// </summary>
	void FinishAttack()
	{
		beamTransform.GetComponent<SpriteRenderer>().enabled = false;
		beamTransform.GetComponent<Collider2D>().enabled = false;
		beamTransform.GetComponentInChildren<ParticleSystem>().Stop();
		beamEndParticles.SetActive(false);
		fireballArt.SetActive(false);
		shouldMoveAttacking = false;
		energyBeam.EndBeamAttack(); ;
		enemyState = EnemyState.Idle;
		enemyAnimator.SetBool("attackBeam", false);
		enemyAnimator.SetBool("attackShot", false);
		ResetTransformAndScale();
		shadow.GetComponent<SpriteRenderer>().color = Color.white;
		// The cloth resets only if the DeactivateCloth fade has fully completed, since the
		// comparison is exact.
		if (clothGO.GetComponent<SpriteRenderer>().color == new Color(0, 0, 0, 0))
		{
			clothGO.GetComponent<Animator>().SetTrigger("Reset");
			clothGO.GetComponent<SpriteRenderer>().color = Color.white;
		}
		Invoke("ResetAttackControl", 1.5f);
	}
	void ResetAttackControl()
	{
		attackControl = false;
	}
	/// <summary>
	/// Intensity and duration are read from Constants by key on each call.
	/// </summary>
	public void DoBeamAttackVibrationFromAnimation()
	{
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("hexaBeamAttackVibrationIntensity"), Constants.GetFloat("hexaBeamAttackVibrationDuration"));
	}
	public void DoFireShotAttackVibrationFromAnimation()
	{
		HeroMerchant.Instance.heroMerchantController.VibrateForTime(Constants.GetFloat("hexaFireShotAttackVibrationIntensity"), Constants.GetFloat("hexaFireShootAttackVibrationDuration"));
	}
}
