/*
 * Arrow variant that explodes on any hit against boundaries, chests, rocks, untagged objects or
 * enemies, whether through a collision or a trigger. On a hit it starts the base crash teardown
 * and moves explosionDamageArea 7 units below the arrow. It deals direct damage to a struck Enemy,
 * then damages every Enemy found within explosionRadius tiles with a Trick hit worth a percentage
 * of the owner's strength. Afterwards the crash animation plays, the art's rotation is reset and
 * the flight tween is paused.
 */
using UnityEngine;
using DG.Tweening;

public class ExplosiveArrow : BowArrow {
    [Range(0, 100f)]
    public float explosionPercentOfAttack;
    public ParticleSystem explosionParticles;
    private GameObject explosionAreaEffect;
    public GameObject explosionDamageArea;
    [Range(0, 32)]
    public int explosionRadius = 3;

    public override void OnCollisionEnter2D(Collision2D other) {
        if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("Chest") || other.gameObject.CompareTag("Untagged") || other.gameObject.CompareTag("Rock") || other.gameObject.CompareTag("SoftEnemy") || other.gameObject.CompareTag("HardEnemy")) {
            DarkTonic.MasterAudio.MasterAudio.PlaySound("bow_arrow_hits_wall");
            // Destroy inside DestroyAfterTime is delayed, so the blast code below still runs on
            // this object.
            DestroyAfterTime(timeToDestroyAfterCrash);

            // Every direction places the damage area 7 units below the impact point.
            switch (projectileOwner.heroMerchantController.heroDirection) {
                case HeroMerchantController.Direction.Left:
                    explosionDamageArea.transform.position = transform.position + new Vector3(0, -7);
                    break;
                case HeroMerchantController.Direction.Right:
                    explosionDamageArea.transform.position = transform.position + new Vector3(0, -7);
                    break;
                case HeroMerchantController.Direction.Back:
                    explosionDamageArea.transform.position = transform.position + new Vector3(0, -7);
                    break;
                case HeroMerchantController.Direction.Front:
                    explosionDamageArea.transform.position = transform.position + new Vector3(0, -7);
                    break;
                default:
                    break;
            }
            if (other.gameObject.GetComponent<Enemy>() != null) {
                // The struck enemy takes the arrow's normal hit through DealDamage, which respects
                // alreadyHit, and can be hit again by the blast below.
                DealDamage(other.gameObject);
            }

            var hits = new Collider2D[20];
            // At most 20 colliders are collected and any beyond that are ignored; unused slots
            // stay null, which is why each entry is null-checked.
            Physics2D.OverlapCircleNonAlloc(explosionDamageArea.transform.position, explosionRadius * Constants.GetFloat("tileSize"),hits);
            if(hits.Length > 0) {
                Enemy en;
                foreach(Collider2D col in hits) {
                    if(col == null) {
                        continue;
                    }
                    en = col.GetComponent<Enemy>();
                    if(en != null) {
                        en.DealDamageToEnemy((float)(projectileOwner).heroMerchantStats.strength.Value * explosionPercentOfAttack / 100f, null, Enemy.EnemyDamageReceivedType.Trick);
                    } else if(col.GetComponent<EnemyDamageReceiver>() != null) {
                        col.GetComponent<EnemyDamageReceiver>().DealDamageToEnemy((float)(projectileOwner).heroMerchantStats.strength.Value * explosionPercentOfAttack / 100f, Enemy.EnemyDamageReceivedType.Trick);
                    }
                }
            }

            DOVirtual.DelayedCall(0.025f, DestroyExplosionArea);

            projectileAnimator.SetTrigger("ProjectileCrashed");
            projectileArt.transform.eulerAngles = Vector3.zero;
            flyingMove.Pause();
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
        }
    }
    
    /// <summary>
    /// Runs the same sequence as OnCollisionEnter2D for arrows whose colliders are triggers.
    /// </summary>
    public override void OnTriggerEnter2D(Collider2D other) {
        if (other.gameObject.CompareTag("LevelBoundary") || other.gameObject.CompareTag("Chest") || other.gameObject.CompareTag("Untagged") || other.gameObject.CompareTag("Rock") || other.gameObject.CompareTag("SoftEnemy") || other.gameObject.CompareTag("HardEnemy")) {
            DarkTonic.MasterAudio.MasterAudio.PlaySound("bow_arrow_hits_wall");
            DestroyAfterTime(timeToDestroyAfterCrash);
            switch (projectileOwner.heroMerchantController.heroDirection) {
                case HeroMerchantController.Direction.Left:
                    explosionDamageArea.transform.position = transform.position + new Vector3(0, -7);
                    break;
                case HeroMerchantController.Direction.Right:
                    explosionDamageArea.transform.position = transform.position + new Vector3(0, -7);
                    break;
                case HeroMerchantController.Direction.Back:
                    explosionDamageArea.transform.position = transform.position + new Vector3(0, -7);
                    break;
                case HeroMerchantController.Direction.Front:
                    explosionDamageArea.transform.position = transform.position + new Vector3(0, -7);
                    break;
                default:
                    break;
            }
            if (other.gameObject.GetComponent<Enemy>() != null) {
                DealDamage(other.gameObject);
            }

            var hits = new Collider2D[20];
            Physics2D.OverlapCircleNonAlloc(explosionDamageArea.transform.position, explosionRadius * Constants.GetFloat("tileSize"), hits);
            if (hits.Length > 0) {
                Enemy en;
                foreach (Collider2D col in hits) {
                    if(col != null) {
                        en = col.GetComponent<Enemy>();
                        if (en != null) {
                            en.DealDamageToEnemy((float)(projectileOwner).heroMerchantStats.strength.Value * explosionPercentOfAttack / 100f, null, Enemy.EnemyDamageReceivedType.Trick);
                        }
                    }
                }
            }
            DOVirtual.DelayedCall(0.025f, DestroyExplosionArea);

            projectileAnimator.SetTrigger("ProjectileCrashed");
            projectileArt.transform.eulerAngles = Vector3.zero;
            flyingMove.Pause();
            gameObject.GetComponent<BoxCollider2D>().isTrigger = true;
        }
    }

    public void DestroyExplosionArea() {
    }

    /// <summary>
    /// Moves the arrow itself to pos before spawning; the spawned effect is parented to the arrow,
    /// so it is destroyed along with it.
    /// </summary>
    public void InstantiateExplosionVisualEffect(Vector3 pos) {
        transform.position = pos;
        if (explosionAreaEffect != null) {
            GameObject go = Instantiate(explosionAreaEffect, pos, Quaternion.identity);
            go.GetComponent<ParticleSystem>().Play();
            go.transform.parent = transform;
        }
    }

    public void PlayExplosionParticles() {
        explosionParticles.Play();
    }
}
