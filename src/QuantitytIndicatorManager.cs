/*
 * Spawns floating damage and gold indicators as children of this object or of the damaged entity.
 * It keeps a list of them that is pruned whenever an indicator's floatingMove finishes. Damage
 * calls choose one of three prefabs: a sprite for invincible targets, a death sprite for infinite
 * damage, and numeric text otherwise. The money indicator returns its tween so callers can chain
 * on it.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

//Responsible for instantiate the prefabs of the scene.
public class QuantitytIndicatorManager : MonoBehaviour
{
    #region Singleton
    private static QuantitytIndicatorManager _instance;
    #endregion
    [HideInInspector]
    public List<GameObject> quantityIndicators;
    public GameObject floatingDamageIndicatorPrefab;
    public GameObject floatingDamageSriteIndicatorPrefab;
    public GameObject floatingDeathSpriteIndicatorPrefab;
    public GameObject moneyIndicatorPrefab;
    [Header("Font")]
    public Font fontBig;
    public Font fontSmall;

    public static QuantitytIndicatorManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // Falls back to a scene search until Start assigns this instance directly.
                _instance = FindObjectOfType<QuantitytIndicatorManager>();
            }
            return _instance;
        }
    }

    private void Start()
    {
        _instance = this;
    }

    public void InstantiateFloatingDamageIndicator(float damage, Vector3 position, float totalTargetHealth, float remainingHealth, GameObject damagedEntity, bool isInvencible = false, int size = 1 , bool parentEntity = false)
    {
        // Invincibility is checked first, so an invincible target with infinite damage still gets
        // the plain sprite, not the death sprite. The text path never receives infinite damage
        // from this method.
        if(isInvencible)
        {
            InstantiateFloatingDamageSpriteIndicator(damage, position, totalTargetHealth, remainingHealth, damagedEntity, isInvencible, size, parentEntity);
            
        }
        else if (damage == Mathf.Infinity)
        {
            InstantiateFloatingDamageSpriteIndicator(damage, position, totalTargetHealth, remainingHealth, damagedEntity, isInvencible, size, parentEntity, floatingDeathSpriteIndicatorPrefab);

        }
        else
        {
            InstantiateFloatingDamageTextIndicator(damage, position, totalTargetHealth, remainingHealth, damagedEntity, isInvencible, size, parentEntity);
        }
    }

    void InstantiateFloatingDamageSpriteIndicator(float damage, Vector3 position, float totalTargetHealth, float remainingHealth, GameObject damagedEntity, bool isInvencible = false, int size = 1, bool parentEntity = false, GameObject spritePrefab = null)
    {
        GameObject floatingDamageIndicatorInstance;

        if (spritePrefab != null) floatingDamageIndicatorInstance = Instantiate(spritePrefab, position, Quaternion.identity);
        else floatingDamageIndicatorInstance = Instantiate(floatingDamageSriteIndicatorPrefab, position, Quaternion.identity);

        if (parentEntity)
        {
            //Prefab cleaning on death event
            if(damage == Mathf.Infinity && damagedEntity != null)
            {
                var indicatorsInDamaged = damagedEntity.GetComponentsInChildren<FloatingDamageIndicator>();
                foreach (FloatingDamageIndicator item in indicatorsInDamaged)
                {
                    item.DestroyNow();
                }
                RemoveDestroyedDamageIndicatorFromList();
            }

            // worldPositionStays is true, so the spawn point is kept when re-parenting. The z is
            // then forced to 2 below.
            floatingDamageIndicatorInstance.transform.SetParent(damagedEntity.transform, true);
        }
        else
            floatingDamageIndicatorInstance.transform.SetParent(this.gameObject.transform, true);

        position.z = 2;
        floatingDamageIndicatorInstance.transform.position = position;
        floatingDamageIndicatorInstance.GetComponent<RectTransform>().localScale = Vector3.one;

        FloatingDamageSpriteIndicator floatingDamageIndicator = floatingDamageIndicatorInstance.GetComponent<FloatingDamageSpriteIndicator>();

        if (size > 1) floatingDamageIndicator.SetIndicatorSize(true);
        else floatingDamageIndicator.SetIndicatorSize(false);

        int damageInt = 0;

        if (damage >= 1)
            damageInt = Mathf.RoundToInt(damage);
        else if (damage > 0.0001f)
            damageInt = 1;

        if (damage == Mathf.Infinity)
        {
            // Passing the total as both values gives infinite damage the same color as a hit
            // against full health.
            floatingDamageIndicator.SetDamageColor(totalTargetHealth, totalTargetHealth);
        }
        else
        {
            floatingDamageIndicator.SetDamageColor(totalTargetHealth, remainingHealth);
        }

        floatingDamageIndicator.damagedEntity = damagedEntity;
        floatingDamageIndicator.StartTween();
        quantityIndicators.Add(floatingDamageIndicatorInstance);
        floatingDamageIndicator.floatingMove.OnComplete(RemoveDestroyedDamageIndicatorFromList);
    }

    void InstantiateFloatingDamageTextIndicator(float damage, Vector3 position, float totalTargetHealth, float remainingHealth, GameObject damagedEntity, bool isInvencible = false, int size = 1, bool parentEntity = false)
    {
        GameObject floatingDamageIndicatorInstance = Instantiate(floatingDamageIndicatorPrefab, position, Quaternion.identity);

        if (parentEntity)
            floatingDamageIndicatorInstance.transform.SetParent(damagedEntity.transform, true);
        else
            floatingDamageIndicatorInstance.transform.SetParent(this.gameObject.transform, true);

        position.z = 2;
        floatingDamageIndicatorInstance.transform.position = position;
        floatingDamageIndicatorInstance.GetComponent<RectTransform>().localScale = Vector3.one;

        FloatingDamageIndicator floatingDamageIndicator = floatingDamageIndicatorInstance.GetComponent<FloatingDamageIndicator>();

        if (size > 1)
        {
            floatingDamageIndicator.SetTextFont(fontBig);
            // The prefab's text size is scaled by size, so size 3 gives three times the base size.
            // Sizes of 1 or less use the small font at the prefab's size.
            floatingDamageIndicator.SetTextSize(floatingDamageIndicator.GetTextSize() * size);
        }
        else
            floatingDamageIndicator.SetTextFont(fontSmall);
        

        int damageInt = 0;

        // Damage of 1 or more rounds to the nearest integer, so 2.4 shows 2. Values above 0.0001
        // but under 1 show as 1, so 0.3 shows 1. Zero, tiny and negative values show 0.
        if (damage >= 1)
            damageInt = Mathf.RoundToInt(damage);
        else if (damage > 0.0001f)
            damageInt = 1;

        floatingDamageIndicator.SetText(damageInt.ToString());
        floatingDamageIndicator.SetDamageColor(totalTargetHealth, remainingHealth);
        floatingDamageIndicator.damagedEntity = damagedEntity;
        floatingDamageIndicator.StartTween();
        quantityIndicators.Add(floatingDamageIndicatorInstance);
        floatingDamageIndicator.floatingMove.OnComplete(RemoveDestroyedDamageIndicatorFromList);
    }

    public Tweener InstantiateMoneyIndicator(float gold, Vector3 position, Vector3 destinyPosition)
    {
        GameObject moneyIndicatorInstance = Instantiate(moneyIndicatorPrefab, position, Quaternion.identity);
        // The position is set again after parenting so the indicator sits at the given world
        // point.
        moneyIndicatorInstance.transform.SetParent(this.gameObject.transform);
        moneyIndicatorInstance.transform.position = position;
        moneyIndicatorInstance.GetComponent<RectTransform>().localScale = Vector3.one;
        moneyIndicatorInstance.GetComponent<FloatingGoldIndicator>().SetText(gold.ToString());
        moneyIndicatorInstance.GetComponent<FloatingGoldIndicator>().SetTextColor(Color.yellow);
        moneyIndicatorInstance.GetComponent<FloatingGoldIndicator>().SetDestinyPosition(destinyPosition);
        // The returned tween lets callers attach their own completion steps. The list is still
        // pruned through floatingMove's OnComplete.
        Tweener floteActualPosTween = moneyIndicatorInstance.GetComponent<FloatingGoldIndicator>().StartTween();
        quantityIndicators.Add(moneyIndicatorInstance);
        moneyIndicatorInstance.GetComponent<FloatingGoldIndicator>().floatingMove.OnComplete(RemoveDestroyedDamageIndicatorFromList);
        return floteActualPosTween;
    }

    public void RemoveDestroyedDamageIndicatorFromList()
    {
        quantityIndicators.RemoveAll(
                item => {
                    // Unity's overloaded equality makes destroyed GameObjects compare equal to
                    // null, so they are removed along with real null entries.
                    return item == null;
                }
            );
    }
}
