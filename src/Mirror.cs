/*
 * Shows a reflection of the hero while a Player-tagged collider is inside the mirror's trigger.
 * Each frame it copies the hero art's current sprite onto willReflection and places it at the
 * hero's position, shifted by offset.
 */
using UnityEngine;

public class Mirror : MonoBehaviour
{
    #region Instance Fields
    /// <summary>
    /// Despite its name, it holds the hero art's renderer, the source of the reflected sprite.
    /// </summary>
    SpriteRenderer mirrorRender;
    public SpriteRenderer willReflection;
    HeroMerchant heroMerchant;
    bool isWillInside;
    public float offset = -16;
    #endregion

    #region Methods
    private void Start()
    {
        heroMerchant = HeroMerchant.Instance;
        mirrorRender = heroMerchant.heroMerchantController.heroMerchantArt.GetComponentInChildren<SpriteRenderer>();
    }

    private void Update()
    {
        if (isWillInside)
        {
            willReflection.sprite = mirrorRender.sprite;
            // Vector3.down times offset moves y by -offset, so the default -16 puts the reflection
            // 16 units above the hero.
            willReflection.transform.position = heroMerchant.transform.position + Vector3.down * offset;
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            willReflection.gameObject.SetActive(true);
            isWillInside = true;
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            willReflection.gameObject.SetActive(false);
            isWillInside = false;
        }
    }
    #endregion
}
