/*
 * Moves a pooled arrow along one axis with a tween and returns it to the pool when the tween ends
 * or when it touches a boundary, the player or a shield. Special arrows also drift toward the hero
 * on the other axis in FixedUpdate. Player contact reports damage through the master enemy's
 * DealDamage.
 */
using DG.Tweening;
using UnityEngine;

public class EvilWillArrowBehaviour : MonoBehaviour
{
	private Vector2 direction;
	public int speed = 200;
	public int pursueSpeed = 20;
	public int approximationMargin = 5;
	
	private bool special = false;
	private EvilWillBehaviour masterEnemy;

	public void SetDirection(Vector2 dir, bool special, EvilWillBehaviour masterEnemy)
	{
		direction = dir;

		if (direction.x != 0)
		{
			// Travels 2000 units along the axis in a time equal to the hero's distance divided by
			// speed. For example, a hero 400 away at speed 200 gives 2 s for the whole 2000 units.
			// Any non-zero x counts as horizontal.
			transform.DOMoveX(transform.position.x + (dir.x * 2000), Vector2.Distance(HeroMerchant.Instance.transform.position, this.transform.position) / speed).OnComplete(DestinyReached);
		}
		else
		{
			transform.DOMoveY(transform.position.y + (dir.y * 2000), Vector2.Distance(HeroMerchant.Instance.transform.position, this.transform.position) / speed).OnComplete(DestinyReached);
		}
		
		// Only the four unit directions set a rotation; any other direction keeps the current one.
		if (direction == Vector2.up)
		{
			transform.rotation = Quaternion.Euler(0,0,180);
		}
		else if (direction == Vector2.right)
		{
			transform.rotation = Quaternion.Euler(0,0,90);
		}
		else if (direction == Vector2.left)
		{
			transform.rotation = Quaternion.Euler(0,0,-90);
		}
		else if (direction == Vector2.down)
		{
			transform.rotation = Quaternion.Euler(0,0,0);
		}

		this.special = special;
		this.masterEnemy = masterEnemy;
	}

	public void FixedUpdate()
	{
		if (special)
		{
			// Drifts at pursueSpeed units per second across the flight axis until it is within
			// approximationMargin of the hero on that axis.
			if (direction.x != 0 && Mathf.Abs(HeroMerchant.Instance.transform.position.y - transform.position.y) > approximationMargin)
			{
				if (HeroMerchant.Instance.transform.position.y > transform.position.y)
				{
					transform.Translate(0, pursueSpeed * Time.fixedDeltaTime, 0);
				}
				else
				{
					transform.Translate(0, -pursueSpeed * Time.fixedDeltaTime, 0);
				}
			}
			else if (direction.y != 0)
			{
				if (Mathf.Abs(HeroMerchant.Instance.transform.position.x - transform.position.x) > approximationMargin)
				{
					if (HeroMerchant.Instance.transform.position.x > transform.position.x)
					{
						transform.Translate(pursueSpeed * Time.fixedDeltaTime, 0, 0);
					}
					else
					{
						transform.Translate(-pursueSpeed * Time.fixedDeltaTime, 0, 0);
					}
				}
			}
		}
	}

	public void DestinyReached()
	{
		// Kills the tween before pooling so it does not keep moving the reused arrow.
		transform.DOKill();
		DungeonManager.Instance.poolManager.ReturnObject(this.gameObject);
	}
	
	public void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.gameObject.CompareTag("LevelBoundary") || collision.gameObject.CompareTag("Player") || collision.gameObject.CompareTag("Shield"))
		{
			if (collision.gameObject.CompareTag("Player"))
			{
				// masterEnemy comes from SetDirection, which has to run before any contact.
				masterEnemy.DealDamage();
			}
			transform.DOKill();
			DungeonManager.Instance.poolManager.ReturnObject(this.gameObject);
		}
	}
}
