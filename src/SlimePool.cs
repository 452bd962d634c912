/*
 * Runs a slime puddle that leaps in an arc to target, then becomes an active area for its lifetime
 * before fading out. Spawn starts the jump, a flip-style rotation of the sprite, a repeating
 * damage call, and a subscription to the linked enemy's death. When the jump lands, the callback
 * OnSpawn enables SlimeArea, plays particles, and schedules Fade after lifetime seconds. Death,
 * reached from the fade, the enemy's death or a disable, unsubscribes and hands the object to
 * onShouldBeDestroyed, for example a pool, or destroys it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class SlimePool : MonoBehaviour {
  [Header("Components")] public Animator animator;
  public SpriteRenderer render;
  public EnemyBehaviour enemyToAdvise;
  public ParticleSystem particlesWhenSpawned;
  public BoostEffect boostPrefab;
  [Header("Variables")] public bool affectsEnemies;
  public bool affectsPlayer = true;
  public bool affectsItems = true;
  public int spawnRadius = 100;
  public float damageTime = 3f;
  public float lifetime = 30f;
  public float damage = 3f;
  public bool spawnAtStart;
  public bool stopParticles = true;
  private Rect bounds = new Rect();
  private Vector2 boundOffset = Vector2.one * 16f;
  [HideInInspector] public Vector3 target;
  private GameObject player;
  private Tween _fadeTween;
  private List<ItemStack> currentAffectedItems = new();
  public Action<GameObject> onShouldBeDestroyed;
  public bool randomFlip;
  private Vector3 jumpEndPosition;
  private float jumpTime;
  private Action jumpCallback;

  private void Start() {
    if (spawnAtStart) Spawn();
    // SlimeArea stays disabled until the jump lands in OnSpawn.
    GetComponent<SlimeArea>().enabled = false;
  }

  private void OnEnable() {
    if (randomFlip && UnityEngine.Random.value > 0.5f)
      render.flipX = true;
    else
      render.flipX = false;

    render.color = new Color(render.color.r, render.color.g, render.color.b, 1);
    // A Death still pending from an earlier OnDisable is cancelled, so a puddle re-enabled within
    // 0.25 s is not removed.
    CancelInvoke(nameof(Death));
  }

  private void OnDisable() {
    Invoke(nameof(Death), .25f);
  }

  public void SpawnAfterTime(float time) {
    Invoke(nameof(Spawn), time);
  }

  public void Spawn() {
    currentAffectedItems.Clear();
    // The repeating call is by name, first after 0.1 s and then every damageTime seconds.
    InvokeRepeating("ApplyDamageToItems", .1f, damageTime);

    bool lookLeft = false;

    MakeJump(target, 60, .8f, OnSpawn, xEase: Ease.Linear);

    // The flag is true when the target lies to the right. The first tween then spins the sprite
    // from 90 degrees to 0, otherwise to 180, and a second tween starting at 0.4 s brings it back
    // to 0.
    lookLeft = target.x - transform.position.x > 0;

    render.transform.localEulerAngles = Vector3.forward * 90;
    DOTween
      .To(() => render.transform.localEulerAngles.z, value => { render.transform.localEulerAngles = Vector3.forward * value; }, lookLeft ? 0 : 180,
        .4f).SetEase(Ease.Linear).SetUpdate(false);
    DOTween
      .To(() => render.transform.localEulerAngles.z, value => { render.transform.localEulerAngles = Vector3.forward * value; }, 0,
        .4f).SetDelay(.4f)
      .SetEase(Ease.Linear).SetUpdate(false);

    if (bounds.Contains(HeroMerchant.Instance.transform.position)) {
      player = HeroMerchant.Instance.gameObject;
    }

    // Death also unsubscribes itself, so the puddle is removed along with the enemy that spawned
    // it.
    if (enemyToAdvise) enemyToAdvise.enemy.enemyStats.OnDeath += Death;
  }

  private void OnSpawn() {
    _fadeTween = DOVirtual.DelayedCall(lifetime, Fade);
    animator.SetTrigger("spawn");
    GetComponent<SlimeArea>().enabled = true;
    if (particlesWhenSpawned != null)
      particlesWhenSpawned.Play();
    render.sortingLayerName = "Background";
    render.sortingOrder = 5;
    render.color = new Color(render.color.r, render.color.g, render.color.b, 1);
  }

  private void GetBounds() {
    bounds.position = GetComponent<BoxCollider2D>().bounds.min - (Vector3)boundOffset;
    bounds.size = GetComponent<BoxCollider2D>().size + boundOffset * 2;
  }

  public void Fade() {
    // Death runs only after the 1.5 s fade completes.
    render.DOFade(0, 1.5f).OnComplete(Death).SetUpdate(false);
  }

  public void Death() {
    if (particlesWhenSpawned != null)
      particlesWhenSpawned.Stop();
    if (enemyToAdvise)
      enemyToAdvise.enemy.enemyStats.OnDeath -= Death;
    // Killing the lifetime tween stops Fade from firing later on an object that may already be
    // pooled.
    if (_fadeTween != null)
      _fadeTween.Kill();
    if (onShouldBeDestroyed != null)
      onShouldBeDestroyed(gameObject);
    else
      Destroy(gameObject);
  }

  public void VibrateFromAreaPuddle() {
  }

  public void OnTriggerEnter2D(Collider2D collision) {
    if (collision.CompareTag("Player"))
      player = collision.gameObject;
    else if (collision.CompareTag("Item") || collision.CompareTag("Shield") || collision.CompareTag("ShortSword") || collision.CompareTag("BigSword") ||
             collision.CompareTag("Spear") || collision.CompareTag("Gloves") || collision.CompareTag("Bow"))
      currentAffectedItems.Add(collision.gameObject.GetComponent<ItemStack>());
  }

  #region Jump

  public virtual void MakeJump(Vector3 endPosition, float height, float time, Action callback, Ease xEase = Ease.Linear) {
    jumpTime = time;
    jumpEndPosition = endPosition;
    jumpCallback = callback;
    // The rise and fall each take half the time, while x moves linearly over the whole time. With
    // y going from 0 to 40, height 60 and time 0.8, the peak is y=80 at 0.4 s, and the puddle
    // lands at y=40 at 0.8 s.
    transform.DOMoveY((endPosition.y + transform.position.y) / 2f + height, time * .5f).SetEase(Ease.OutQuad).OnComplete(ContinueJump)
      .SetUpdate(false);
    transform.DOMoveX(endPosition.x, time).SetEase(xEase).SetUpdate(false);
  }

  protected virtual void ContinueJump() {
    transform.DOMoveY(jumpEndPosition.y, jumpTime * .5f).SetEase(Ease.InQuad).OnComplete(EndJump).SetUpdate(false);
  }

  protected virtual void EndJump() {
    // The callback is stored by MakeJump; from Spawn it is OnSpawn.
    jumpCallback();
  }

  #endregion

  #region Setup

  private Vector3 GetRandomJumpPosition(float radius) {
    Vector3 target = Vector3.zero;
    float random = UnityEngine.Random.Range(0, 360);

    target = new Vector3(Mathf.Cos(random), Mathf.Sin(random), 0) * radius;

    return target;
  }

  #endregion
}
