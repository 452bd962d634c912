/*
 * Moves this object in a two-phase dash while space is held. For boostDuration seconds it travels
 * straight at boostSpeed, along the direction toward willTransform taken at the moment of the
 * press. After that it plays the explosion particle once, picks the room corner farthest from
 * itself, and weaves toward that corner at afterBoostSped with Perlin-noise wobble. It stops
 * within boostStopDistance of the corner. Pressing space resets the timer and phase flags, and
 * releasing it stops the particle. The room is the rectangle from minX to maxX and minY to maxY,
 * shrunk by pointMargin.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using EvsaLin;
using UnityEngine;

public class MelvalioTest : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Space))
		{
			this.explosionParticle.Stop();
			// Fixed at press time, so the straight phase ignores any later movement of
			// willTransform.
			this.originalBoostDirection = (this.willTransform.position - base.transform.position).normalized;
			this.timeSpentInBoost = 0f;
			this.particleTrigger = false;
			this.useFarPoint = false;
		}
		if (Input.GetKey(KeyCode.Space))
		{
			this.BoostMovement();
			this.timeSpentInBoost += Time.deltaTime;
		}
		if (Input.GetKeyUp(KeyCode.Space))
		{
			this.explosionParticle.Stop();
		}
		this.FarthestPointInRoom();
	}

	public Vector3 FarthestPointInRoom()
	{
		// The integer Random.Range gives -10 to 9, so a pointMargin of 32 insets the corners by 22
		// to 41 units.
		float margin = this.pointMargin + UnityEngine.Random.Range(-10, 10);
		List<Vector3> corners = new List<Vector3>
		{
			new Vector3(this.minX + margin, this.minY + margin, 0f),
			new Vector3(this.maxX - margin, this.minY + margin, 0f),
			new Vector3(this.maxX - margin, this.maxY - margin, 0f),
			new Vector3(this.minX + margin, this.maxY - margin, 0f)
		};
		Vector3 farthestCorner = corners[0];
		// Starting at 0 lets the first corner at any positive distance win, and a tie keeps the
		// earlier corner.
		float farthestDistance = 0f;
		foreach (Vector3 corner in corners)
		{
			if (Vector3.Distance(base.transform.position, corner) > farthestDistance)
			{
				farthestDistance = Vector3.Distance(base.transform.position, corner);
				farthestCorner = corner;
			}
			if (this.debug)
			{
				Debug.DrawLine(base.transform.position, corner, Color.blue);
			}
		}
		return farthestCorner;
	}

	private void BoostMovement()
	{
		Vector3 target = this.willTransform.position;
		Vector3 position = base.transform.position;
		if (this.useFarPoint)
		{
			target = this.crashPosition;
		}
		Vector3 direction = (target - position).normalized;
		// Perpendicular in the XY plane. The two side points sit amplitude units on either side of
		// the target.
		Vector3 perpendicular = new Vector3(direction.y, -direction.x);
		Vector3 sidePoint = target + perpendicular * this.amplitude;
		Vector3 otherSidePoint = target + perpendicular * -this.amplitude;
		// t is 0 within 16 units and 1 at waveDistanceLerp or beyond. With 512, a distance of 264
		// gives t = 248/496 = 0.5, so the aim falls on the target itself.
		float t = Mathf.InverseLerp(16f, this.waveDistanceLerp, Vector3.Distance(target, position));
		float speed = this.afterBoostSped;
		if (this.timeSpentInBoost < this.boostDuration)
		{
			speed = this.boostSpeed;
			// finalPosition stays 10 units ahead along the press-time direction, so the heading
			// does not change in this phase.
			this.finalPosition = position + this.originalBoostDirection * 10f;
			this.boostLerpedDir = (this.finalPosition - base.transform.position).normalized;
		}
		else
		{
			// particleTrigger makes this run only on the first frame after boostDuration, so the
			// crash corner is chosen once per press.
			if (!this.particleTrigger)
			{
				this.explosionParticle.Play();
				this.crashPosition = this.FarthestPointInRoom();
				this.useFarPoint = true;
			}
			this.particleTrigger = true;
			this.finalPosition = Vector3.Lerp(sidePoint, otherSidePoint, t);
		}
		if (this.debug)
		{
			Debug.DrawLine(target, sidePoint);
			Debug.DrawLine(target, otherSidePoint);
			Debug.DrawLine(target, position);
			Debug.DrawLine(position, this.finalPosition, Color.red);
		}
		this.MoveTowardsWillBoost(speed);
	}

	public void MoveTowardsWillBoost(float speed)
	{
		// The stop test needs useFarPoint, because crashPosition still holds an old value before
		// the weave phase.
		if (Vector3.Distance(base.transform.position, this.crashPosition) < this.boostStopDistance && this.useFarPoint)
		{
			this.explosionParticle.Stop();
			return;
		}
		Vector3 position = base.transform.position;
		Vector3 toTarget = this.finalPosition - position;
		if (this.timeSpentInBoost > this.boostDuration)
		{
			// PerlinNoise minus 0.5 lies in about -0.5 to 0.5. The heading therefore swings up to
			// about half of varianceAmmount either side of the direction to finalPosition.
			this.boostLerpedDir = Extensions.GetVectorFromAngle(Extensions.GetAngleFromVector(Vector3.right, toTarget) + this.varianceAmmount * (Mathf.PerlinNoise(Time.realtimeSinceStartup * this.varianceSpeed, 0f) - 0.5f), false);
		}
		// Speed is in units per second, scaled by the frame time.
		position += speed * this.boostLerpedDir.normalized * Time.deltaTime;
		base.transform.position = position;
	}

	public float cycleTime = 1f;

	public float amplitude = 24f;

	public Transform willTransform;

	public Transform targetTransform;

	private float waveTimeLerp;

	private Vector3 topPosition = default(Vector3);

	private Vector3 botPosition = default(Vector3);

	private Vector3 finalPosition = default(Vector3);

	public bool debug;

	public float afterBoostSped = 400f;

	public float boostSpeed = 500f;

	public float boostDuration = 0.5f;

	public float stopTime = 1f;

	private float timeSpentInBoost;

	private Vector3 originalBoostDirection = default(Vector3);

	private Vector3 boostLerpedDir = default(Vector3);

	public float waveDistanceLerp = 512f;

	public float varianceSpeed = 3f;

	public float varianceAmmount = 220f;

	public float boostStopDistance = 25f;

	public ParticleSystem explosionParticle;

	public bool particleTrigger;

	private Vector3 crashPosition = default(Vector3);

	private bool useFarPoint;

	/// <summary>
	/// Room bounds used by FarthestPointInRoom. The min values should be smaller than the max
	/// values by more than twice the margin.
	/// </summary>
	public float maxX;

	public float minX;

	public float maxY;

	public float minY;

	public float pointMargin;
}
