using System;
using System.Collections.Generic;
using DG.Tweening;
using EvsaLin;
using UnityEngine;

/// <summary>
/// Test dash: holding Space boosts toward willTransform, then curves away to the farthest room
/// corner and stops near it.
/// </summary>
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
			// The boost direction is fixed at the moment of the press and then used for the whole
			// timed burst.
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
		// Runs every frame only so the corner lines are drawn when debug is on; the result is
		// thrown away.
		this.FarthestPointInRoom();
	}

	public Vector3 FarthestPointInRoom()
	{
		// The margin is jittered by an integer from -10 to 9, since the int overload of Range
		// excludes its upper bound, so the chosen corner moves slightly on each call.
		float num = this.pointMargin + UnityEngine.Random.Range(-10, 10);
		List<Vector3> list = new List<Vector3>
		{
			new Vector3(this.minX + num, this.minY + num, 0f),
			new Vector3(this.maxX - num, this.minY + num, 0f),
			new Vector3(this.maxX - num, this.maxY - num, 0f),
			new Vector3(this.minX + num, this.maxY - num, 0f)
		};
		Vector3 vector = list[0];
		float num2 = 0f;
		foreach (Vector3 vector2 in list)
		{
			if (Vector3.Distance(base.transform.position, vector2) > num2)
			{
				num2 = Vector3.Distance(base.transform.position, vector2);
				vector = vector2;
			}
			if (this.debug)
			{
				Debug.DrawLine(base.transform.position, vector2, Color.blue);
			}
		}
		return vector;
	}

	private void BoostMovement()
	{
		Vector3 vector = this.willTransform.position;
		Vector3 position = base.transform.position;
		if (this.useFarPoint)
		{
			vector = this.crashPosition;
		}
		Vector3 vector2 = (vector - position).normalized;
		// Perpendicular to the direction of travel, used to place two points on either side of the
		// target.
		Vector3 vector3 = new Vector3(vector2.y, -vector2.x);
		Vector3 a = vector + vector3 * this.amplitude;
		Vector3 b = vector + vector3 * -this.amplitude;
		// t runs from 0 at a distance of 16 to 1 at waveDistanceLerp (512 by default), so the aim
		// slides from one side point to the other as the gap changes.
		float t = Mathf.InverseLerp(16f, this.waveDistanceLerp, Vector3.Distance(vector, position));
		float d = this.afterBoostSped;
		// Within boostDuration (0.5 s) the hero moves straight along the original direction at
		// boostSpeed; after that it moves at afterBoostSped.
		if (this.timeSpentInBoost < this.boostDuration)
		{
			d = this.boostSpeed;
			this.finalPosition = position + this.originalBoostDirection * 10f;
			this.boostLerpedDir = (this.finalPosition - base.transform.position).normalized;
		}
		else
		{
			// The crash corner is picked only once per press, on the first frame after the boost
			// ends.
			if (!this.particleTrigger)
			{
				this.explosionParticle.Play();
				this.crashPosition = this.FarthestPointInRoom();
				this.useFarPoint = true;
			}
			this.particleTrigger = true;
			this.finalPosition = Vector3.Lerp(a, b, t);
		}
		if (this.debug)
		{
			Debug.DrawLine(vector, a);
			Debug.DrawLine(vector, b);
			Debug.DrawLine(vector, position);
			Debug.DrawLine(position, this.finalPosition, Color.red);
		}
		this.MoveTowardsWillBoost(d);
	}

	public void MoveTowardsWillBoost(float speed)
	{
		// Movement stops within boostStopDistance of the crash corner, but only once the far point
		// is in use.
		if (Vector3.Distance(base.transform.position, this.crashPosition) < this.boostStopDistance && this.useFarPoint)
		{
			this.explosionParticle.Stop();
			return;
		}
		Vector3 vector = base.transform.position;
		Vector3 vector2 = this.finalPosition - vector;
		if (this.timeSpentInBoost > this.boostDuration)
		{
			// After the boost, the heading is the angle to the target plus Perlin noise centred on
			// zero, so it sways by up to half of varianceAmmount on either side.
			this.boostLerpedDir = Extensions.GetVectorFromAngle(Extensions.GetAngleFromVector(Vector3.right, vector2) + this.varianceAmmount * (Mathf.PerlinNoise(Time.realtimeSinceStartup * this.varianceSpeed, 0f) - 0.5f), false);
		}
		vector += speed * this.boostLerpedDir.normalized * Time.deltaTime;
		base.transform.position = vector;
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

	public float maxX;

	public float minX;

	public float maxY;

	public float minY;

	public float pointMargin;
}
