/*
 * Drives a decorative breakable prop. It randomly mirrors its sprite, may start already broken,
 * and breaks once when a tagged body, weapon, projectile or item enters its trigger. Breaking
 * plays a sound, swaps in the broken sprite and plays the particles.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using System.Collections.Generic;

public class BreakableDetail : MonoBehaviour
{
    public Sprite breakSprite;
    public SpriteRenderer render;
    public List<ParticleSystem> particles;
    public BoxCollider2D trigger;
    public string breakableSound;

    /// <summary>
    /// Set by PlayBreakAnimation and read in OnEnable to restore the broken look.
    /// </summary>
    bool isBroken = false;
    /// <summary>
    /// Chance from 0 to 1 that the prop is broken in Start; 0 never breaks it, 1 always does.
    /// </summary>
    public float destroyAtStartProb;

    // Start is called before the first frame update
    void Start()
    {
        render.flipX = (UnityEngine.Random.Range(0f, 1f) > 0.5f) ? true : false;

        if (UnityEngine.Random.Range(0f, 1f) < destroyAtStartProb)
        {
            PlayBreakAnimation();
        }
    }

    private void OnEnable()
    {
        // A re-enabled broken prop runs its particles one second ahead with a restart, so the
        // debris shows as already settled.
        if (isBroken)
        {
            foreach (ParticleSystem p in particles)
            {
                if (p != null)
                    p.Simulate(1f, false, true);
            }
        }
    }

    void PlayBreakAnimation()
    {
        PlayBreakSound();

        isBroken = true;
        // The mirror state is saved and set again after the sprite swap, so the broken sprite
        // keeps the same orientation.
        bool wasFlipped = render.flipX;
        render.sprite = breakSprite;
        render.sortingLayerName = "LowerDefault";
        render.flipX = wasFlipped;
        foreach (ParticleSystem p in particles)
        {
            if (p != null)
                p.Play();
        }

        // Turning off the trigger stops later contacts from breaking the prop again.
        trigger.enabled = false;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player") ||
            collision.CompareTag("SoftEnemy") ||
            collision.CompareTag("HardEnemy") ||
            collision.CompareTag("EnemyProjectile") ||
            collision.CompareTag("Item") ||
            collision.CompareTag("Shield") ||
            collision.CompareTag("ShortSword") ||
            collision.CompareTag("BigSword") ||
            collision.CompareTag("Spear") ||
            collision.CompareTag("Gloves") ||
            collision.CompareTag("PlayerProjectile"))
        {
            PlayBreakAnimation();
        }
    }

    void PlayBreakSound()
    {
        MasterAudio.PlaySound(breakableSound);
    }
}
