/*
 * Relays a weapon hitbox's contacts to its Weapon as main or secondary hits, and re-sends them
 * while contact lasts. Start falls back to a Weapon in the parents when SetWeapon was not called
 * first. Enter events record the touched object. Update adds time and, every attackTickTime
 * seconds, replays OnTriggerEnter2D on it. Exit and disable clear the tracked state.
 */
using UnityEngine;

public class WeaponCollisionDetection : MonoBehaviour
{
	public enum WeaponAttackType { MAINATTACK,SECONDARYATTACK }

	public WeaponAttackType weaponAttackType;

    /// <summary>
    /// Only one object is tracked: a new enter replaces it, and any exit clears it, even if another
    /// object is still touching.
    /// </summary>
    private bool colliding = false;
    private float currentAttackCollidedTime = 0;
    private GameObject collidingObject;

    [HideInInspector]
    public Weapon _weapon;


	void Start ()
	{
		if (!_weapon) {
			_weapon = transform.GetComponentInParent<Weapon>();
		}
	}

    public void SetWeapon (Weapon weapon)
    {
        _weapon = weapon;
    }

	void OnDisable ()
	{
		colliding = false;
		collidingObject = null;
		currentAttackCollidedTime = 0;
	}

	public void OnTriggerEnter2D (Collider2D other)
    {
        colliding = true;
        collidingObject = other.gameObject;
        if (weaponAttackType == WeaponAttackType.MAINATTACK)
        {
            _weapon.SendMainAttackHit (other.gameObject);
        }
        else if (weaponAttackType == WeaponAttackType.SECONDARYATTACK)
        {
			EnemyBehaviour enemyBehaviour = other.GetComponent<EnemyBehaviour>();
			// Secondary trigger hits skip breakable objects only for Bow weapons. The collision
			// path below has no such filter.
			if (!(enemyBehaviour is BreakableObjectBehaviour) || _weapon.weaponMaster.weaponType != WeaponEquipmentMaster.WeaponType.Bow)
			{
				_weapon.SendSecondaryAttackHit(other.gameObject);
			}
        }
    }

	public void OnCollisionEnter2D(Collision2D other)
	{
		colliding = true;
		collidingObject = other.gameObject;
		if (weaponAttackType == WeaponAttackType.MAINATTACK)
		{
			_weapon.SendMainAttackHit(other.gameObject);
		}
		else if (weaponAttackType == WeaponAttackType.SECONDARYATTACK)
		{
			_weapon.SendSecondaryAttackHit(other.gameObject);
		}
	}

    public void OnCollisionExit2D (Collision2D collision)
    {
        colliding = false;
        collidingObject = null;
        currentAttackCollidedTime = 0;

    }

    public void OnTriggerExit2D(Collider2D collision)
    {
        colliding = false;
        collidingObject = null;
        currentAttackCollidedTime = 0;

    }

    public void Update ()
    {
        if (colliding == true && collidingObject != null) {
            currentAttackCollidedTime += Time.deltaTime;
            // With an attackTickTime of 0.5, a held contact is re-sent about every half second.
            if (currentAttackCollidedTime >= Constants.GetFloat("attackTickTime"))
            {
                // The replay goes through the trigger handler even if contact began as a
                // collision. It uses the first Collider2D on the object or its children.
                OnTriggerEnter2D(collidingObject.GetComponentInChildren<Collider2D>());
                currentAttackCollidedTime = 0;
            }
        }
    }

}
