/*
 * Plays a grass particle effect that follows the player inside this trigger and tells the hero's
 * controller, along with this object's tag, when the player enters and leaves.
 */
using UnityEngine;

public class TallGrass : MonoBehaviour
{
    public ParticleSystem grassEffectPrefab;

    ParticleSystem grassEffect;
    Transform target;
    HeroMerchant hero;

    public Vector3 offset = Vector2.up * 8;

    private void Awake()
    {
        // Spawned once, parented to the grass, and later moved to the player plus the offset.
        grassEffect = Instantiate(grassEffectPrefab.gameObject, transform.position, Quaternion.identity).GetComponent<ParticleSystem>();
        grassEffect.transform.SetParent(transform);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // The hero check ignores repeated enters while the player is already tracked; exit clears
        // it.
        if(collision.CompareTag("Player") && hero == null)
        {
            target = collision.transform;
            hero = collision.GetComponent<HeroMerchant>();
            hero.heroMerchantController.grassTag = gameObject.tag;
            hero.heroMerchantController.OnEnterGrass();
            grassEffect.transform.position = target.position + offset;
            grassEffect.Play();
        }
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            grassEffect.transform.position = target.position + offset;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.CompareTag("Player") && hero != null)
        {
            grassEffect.Stop();
            hero.heroMerchantController.OnExitGrass();
            hero = null;
        }
    }
}
