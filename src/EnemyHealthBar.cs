/*
 * Draws a hidden health bar above an enemy. The bar appears briefly when the enemy's health drops,
 * then fades out. Init subscribes to the enemy's health event and places the bar. It also picks an
 * icon and a number of level dots from the dungeon level and champion status. Each health change
 * updates the slider, lets a damage strip catch up after a delay, and restarts the fade-out timer.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class EnemyHealthBar : MonoBehaviour
{
    private Enemy _enemy;

    private float _maxHealth;
    private float _health;

    [Header("UI")]
    public CanvasGroup group;
    public Slider slider;
    public Image sliderImage;
    public Image sliderDamage;
    public Image image;
    public List<Image> levelDots;

    [Header("Enemy icons")]
    public List<Sprite> normalEnemySprites;
    public List<Sprite> championEnemySprites;

    public float yOffset;

    public void Init(Enemy enemy)
    {
        _enemy = enemy;
        _enemy.enemyStats.OnHealthChanged += OnHealthChanged;

        _maxHealth = _enemy.enemyStats.maxHealth;
        _health = _maxHealth;

        var spriteRenderer = enemy.enemySprite;
        // Places the bar above the sprite: a 40-unit-tall sprite with yOffset 0 gives y = 16 + 6 =
        // 22; without a sprite the bar sits at 24 plus yOffset.
        transform.localPosition = new Vector3(0,
            spriteRenderer != null ? 0.4f * spriteRenderer.bounds.size.y + 6f + yOffset : 24f + yOffset);
        group.alpha = 0;


        slider.maxValue = _maxHealth;
        slider.interactable = false;
        slider.value = _health;


        /* Set enemy sprites */
        var spritesLevel = !_enemy.enemyStats.isChampion ? normalEnemySprites : championEnemySprites;
        // The dungeon level indexes the icon list, clamped to its last entry: level 5 with three
        // sprites uses index 2.
        var spriteLevel = DungeonManager.Instance.level < spritesLevel.Count
            ? DungeonManager.Instance.level
            : spritesLevel.Count - 1;
        image.sprite = spritesLevel[spriteLevel];




        // Dots shown are level + 1, plus one for a champion, capped at the dot count; a level 0
        // champion shows two.
        var currentDotLevel =
            Mathf.Min(DungeonManager.Instance.level + 1 + (_enemy.enemyStats.isChampion ? 1 : 0), levelDots.Count);
        for (int i = 0; i < levelDots.Count; i++)
        {
            levelDots[i].enabled = !(i >= currentDotLevel);
        }
    }

    private void OnHealthChanged(float health)
    {
        _maxHealth = _enemy.enemyStats.maxHealth;
        _health = Mathf.Max(0f, health);

        // The bar shows only while the enemy is alive; CurrentHealth above the reported value
        // counts as a decrease.
        if (_enemy.enemyStats.CurrentHealth > 0)
            ShowHealthBar(_enemy.enemyStats.CurrentHealth > health);
    }

    private Tweener animPos, animScale;
    private Tweener fade;


    private void ShowHealthBar(bool isDecrease)
    {
        if (!(isDecrease || _enemy.showHealthBarAtStart)) return; // Ignore increasing health bar

        // Counter-rotates against the enemy's rotation so the bar stays level.
        transform.localEulerAngles = -_enemy.transform.eulerAngles;
        // Killing the pending fade stops an earlier hide from fading out the bar just shown.
        fade?.Kill();
        slider.maxValue = _maxHealth;
        slider.value = _health;
        // The damage strip shrinks to the new health ratio after a 0.5-second delay, so the lost
        // part stays visible briefly.
        sliderDamage.rectTransform.DOLocalMove(sliderImage.rectTransform.localPosition, 0.5f).SetDelay(0.5f);
        sliderDamage.rectTransform.DOScaleX(_health / _maxHealth, 0.5f).SetDelay(0.5f);
        group.alpha = 1f;
        HideHealthBar(isDecrease);
    }

    private void HideHealthBar(bool isDecrease)
    {
        // Fades out over 0.25 seconds, starting 0.75 seconds after a decrease or 2.65 seconds
        // otherwise.
        fade = DOTween.To(() => group.alpha, (value) => group.alpha = value, 0f, 0.25f).SetDelay(!isDecrease ? 2.65f : 0.75f);
    }
}
