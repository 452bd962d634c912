/*
 * Drives a single orthographic camera: it follows a target or tweens and teleports to points,
 * keeps the camera center inside a rectangular area, shakes the camera, toggles night filters with
 * the time of day and runs a pixelation transition. Awake publishes the instance. Start needs
 * _camera set; it subscribes to the time and dungeon-load events and caches the view extents,
 * which LateUpdate refreshes each frame before following. SetArea turns world bounds into allowed
 * camera-center bounds, and ClampPosition applies them in following, MoveTo when asked, teleports
 * and area updates. Moves are DOTween tweens on this object's transform that end by rounding to
 * whole units.
 */
using System;
using System.Collections;
using DG.Tweening;
using DarkTonic.MasterAudio;
using UnityEngine;

public class CameraManager : MonoBehaviour
{
	Vector2 heroMerchantDirection;
	public GameObject followTarget;
	public bool followForwardPlayer;
	bool followPlayer = false;
	bool followPlayerInDungeonEntrace = false;
	bool followPlayerInTown = false;
	bool followPlayerInArea = false;
	bool followPlayerInBossRoom = false;
	public Vector2 focusAreaSize;
	FocusArea focusArea;
	public Camera _AntiNightCamera;
	public Camera _camera;
	public Camera _GUICamera;
	/// <summary>
	/// Full view height in world units (twice orthographicSize), not the half-height; horizExent is
	/// that height scaled by the screen aspect ratio. Both stay 0 until Start runs.
	/// </summary>
	public float vertExtent { get; private set; }
	public float horizExent { get; private set; }
	static CameraManager _instance;
	public static CameraManager Instance
	{
		get
		{
			return _instance;
		}

		set
		{
			_instance = value;
		}
	}

	Vector3 lastTargetPosition;
	public float heromerchantSpeed = 2f;
	public Vector2 targetViewportSizeInPixels = new Vector2(480, 320);
	public float pixelsPerUnit = 1f;

	Transform FOLLOW_PLAYER_BOSSROOM_BOSS;

	[HideInInspector]
	public MorningNightFilter nightFilter;

	Hashtable moveOptions;
	float nextActionTime;
	float callPeriod = 0.1f;

	void Awake()
	{
		Instance = this;
	}
	protected void Start()
	{
		if (!_camera)
		{
			Debug.LogWarning("No camera for pixel perfect cam to use");
		}
		else
		{
			_camera.orthographic = true;
			RoundCameraPosition();
		}
		
		nightFilter = _camera.GetComponent<MorningNightFilter>();
		TimeManagerV2.Instance.OnDayTimeChange += TimeManagerV2_OnDayTimeChange;
		GameManager.Instance.OnDungeonLoaded += GameManager_OnDungeonLoaded;
		vertExtent = _camera.orthographicSize * 2;
		horizExent = vertExtent * Screen.width / Screen.height;
		RefreshDayTime();
	}

	Transform _heroTransform;
	/// <summary>
	/// Caches the hero's transform once HeroMerchant.Instance exists; until then it returns this
	/// camera's own transform without caching, so later reads retry the lookup.
	/// </summary>
	Transform heroTransform
	{
		get
		{
			if (_heroTransform == null)
			{
				if (HeroMerchant.Instance)
				{
					_heroTransform = HeroMerchant.Instance.transform;
				}
				else
				{
					return transform;
				}
			}
			return _heroTransform;
		}
	}

	/// <summary>
	/// Extents are recomputed every frame so zoom or resolution changes reach SetArea and
	/// following; following runs in LateUpdate so it sees targets after their Update moves.
	/// </summary>
	public void LateUpdate()
	{
		vertExtent = _camera.orthographicSize * 2;
		horizExent = vertExtent * Screen.width / Screen.height;
		if (followingTarget)
		{
			FollowTarget();
		}
	}

	Transform target;
	Transform secondaryTarget;
	float weight;
	bool followingTarget = false;
	/// <summary>
	/// A null argument means the hero, or this transform if there is none. The focus window is
	/// built only when the target has a BoxCollider2D at this moment; FollowTarget then tracks the
	/// window center instead of the raw position.
	/// </summary>
	public void SetFollowTarget(Transform _target = null)
	{
		if (_target == null)
			_target = heroTransform;

		target = _target;
		followingTarget = true;

		if (target != null && target.GetComponent<BoxCollider2D>() != null)
		{
			focusArea = new FocusArea(target.GetComponent<BoxCollider2D>().bounds, focusAreaSize);
		}
	}
	float secondaryArea;
	/// <summary>
	/// Blends a second transform into the followed point; see FollowTarget for how secondaryArea
	/// sets the mix. It does not set or change the primary target.
	/// </summary>
	public void SetSecondaryFollowTarget(Transform _target, float _seconddaryWeight = .5f, float _secondaryArea = 0f)
	{
		secondaryTarget = _target;
		weight = 1f - _seconddaryWeight;
		secondaryArea = _secondaryArea;
		followingTarget = true;
	}
	public void StopFollowingTarget()
	{
		followingTarget = false;
		target = null;
		secondaryTarget = null;
	}

	/// <summary>
	/// Stores allowed camera-center bounds by insetting each edge by half the view, truncated to
	/// int. With orthographicSize 160 on a 16:9 screen (vertExtent 320, horizExent about 568.9),
	/// SetTownArea's minX -1060 becomes (int)(-775.6) = -775 and maxX 242 becomes (int)(-42.4) =
	/// -42. If the area is smaller than the view, min exceeds max, which ClampPosition handles by
	/// centering.
	/// </summary>
	public void SetArea(float minX, float maxX, float minY, float maxY, bool updatePosition = true)
	{
		AreaMinX = (int)(minX + horizExent * 0.5f);
		AreaMaxX = (int)(maxX - horizExent * 0.5f);
		AreaMinY = (int)(minY + vertExtent * 0.5f);
		AreaMaxY = (int)(maxY - vertExtent * 0.5f);

		if (updatePosition)
			UpdateAreaPosition();
	}

	/// <summary>
	/// Same inset as above, with position taken as the center of a region of the given size.
	/// </summary>
	public void SetArea(Vector2 position, Vector2 size, bool updatePosition = true)
	{
		AreaMinX = (int)(position.x - size.x * 0.5f + horizExent * 0.5f);
		AreaMaxX = (int)(position.x + size.x * 0.5f - horizExent * 0.5f);
		AreaMinY = (int)(position.y - size.y * 0.5f + vertExtent * 0.5f);
		AreaMaxY = (int)(position.y + size.y * 0.5f - vertExtent * 0.5f);
		if (updatePosition)
			UpdateAreaPosition();
	}

	/// <summary>
	/// Uses area.position as the region's center, like the Vector2 overload, rather than as the
	/// Rect's min corner.
	/// </summary>
	public void SetArea(Rect area, bool updatePosition = true)
	{
		AreaMinX = (int)(area.position.x - area.size.x * 0.5f + horizExent * 0.5f);
		AreaMaxX = (int)(area.position.x + area.size.x * 0.5f - horizExent * 0.5f);
		AreaMinY = (int)(area.position.y - area.size.y * 0.5f + vertExtent * 0.5f);
		AreaMaxY = (int)(area.position.y + area.size.y * 0.5f - vertExtent * 0.5f);
		if (updatePosition)
			UpdateAreaPosition();
	}

	internal void SetTownArea()
	{
		SetArea(-1060f, 242, -988f, 75, true);
	}

	internal void SetDungeonEntrancesArea()
	{
		SetArea(1566f, 2435f, -512, 512, true);
	}

	/// <summary>
	/// Snaps the camera into the new bounds at once, killing any running move.
	/// </summary>
	void UpdateAreaPosition()
	{
		Vector3 pos = transform.position;

		ClampPosition(ref pos);

		TeleportCameraToPoint(pos, true);
	}

	/// <summary>
	/// Called every LateUpdate while following; each frame it starts a fresh 0.2 s clamped tween
	/// toward the goal and keeps followingTarget true.
	/// </summary>
	void FollowTarget()
	{
		if (target != null)
		{
			Vector3 positionToFollow;
			if (target.GetComponent<BoxCollider2D>() != null)
			{
				focusArea.Update(target.GetComponent<BoxCollider2D>().bounds);
				positionToFollow = focusArea.center;
			}
			else
			{
				positionToFollow = target.position;
			}

			if (secondaryTarget != null)
			{
				// dx is the distance between the targets over secondaryArea, capped at 1. With
				// secondaryArea 60 and the targets 30 apart, dx is 0.5 and the camera aims at
				// their midpoint; at 60 or more apart it aims at the primary alone. secondaryArea
				// 0 forces dx to 1, so the secondary target has no effect.
				float dx = Mathf.Clamp01(secondaryArea > 0 ? Mathf.Clamp01(Vector3.Distance(target.position, secondaryTarget.position) / secondaryArea) : 1f);
				positionToFollow = dx * positionToFollow + (1 - dx) * secondaryTarget.position;
			}
			positionToFollow.z = transform.position.z;

			ClampPosition(ref positionToFollow);
			MoveTo(positionToFollow, 0.2f, false, true, true);
		}
	}
	public void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(1, 0, 0, .5f);
		Gizmos.DrawCube(focusArea.center, focusAreaSize);
	}

	[HideInInspector]
	public float cameraSpeed = 4f;

	/// <summary>
	/// Tweens to the transform's current position only; later movement of that transform is not
	/// followed.
	/// </summary>
	public void MoveCamera(Transform _target, Action callback = null, bool clamp = true)
	{
		Vector2 position = _target.position;
		MoveCamera(position, callback, clamp);
	}

	/// <summary>
	/// Stops following, kills running tweens and moves over 0.5 s. On completion the current
	/// dungeon room is initialized if needed and its door colliders enabled before the callback
	/// runs. clamp defaults to false here but true in the Transform overload.
	/// </summary>
	public void MoveCamera(Vector2 position, Action callback = null, bool clamp = false)
	{
		if (_camera)
		{
			followingTarget = false;
			MoveTo(position, .5f, true, false, clamp).OnComplete(() =>
			{
				FinishedRoomTransitionMovement();

				if (callback != null)
				{
					callback();
				}
			});
		}
	}

	/// <summary>
	/// Initializes the current dungeon room on first arrival and re-enables its door colliders;
	/// does nothing outside a dungeon.
	/// </summary>
	public void FinishedRoomTransitionMovement()
	{
		if (DungeonManager.Instance)
		{
			if (!DungeonManager.Instance.currentDungeonRoom.IsRoomAlreadyInitialized())
			{
				DungeonManager.Instance.currentDungeonRoom.InitializeRoom();
			}
			DungeonManager.Instance.currentDungeonRoom.EnableRoomDoorsColliders();
		}
	}

	/// <summary>
	/// Sets followingTarget from its argument, so any call except from FollowTarget stops
	/// following. z is forced to -10. Returns null with no tween when this component is disabled or
	/// time is paused; otherwise the tween runs on scaled time and rounds the position to whole
	/// units when it completes.
	/// </summary>
	public Tweener MoveTo(Vector3 position, float duration, bool kill = false, bool _followingTarget = false, bool clamp = true)
	{
		followingTarget = _followingTarget;
		if (followForwardPlayer)
		{
		}

		position.z = -10;

		if (clamp)
			ClampPosition(ref position);

		if (kill)
			transform.DOKill();

		if (!enabled || Time.timeScale == 0)
			return null;

			return transform.DOMove(position, duration, false).SetUpdate(false).OnComplete(() =>
			{
				RoundCameraPosition();
			});
	}

	/// <summary>
	/// Allowed camera-center bounds; the ±9999 defaults leave the camera effectively unclamped
	/// until SetArea is called.
	/// </summary>
	int AreaMinX = -9999;
	int AreaMaxX = 9999;

	int AreaMinY = -9999;
	int AreaMaxY = 9999;

	/// <summary>
	/// Per axis, a positive span rounds the coordinate to a whole unit and clamps it; a zero or
	/// negative span, where the area is narrower than the view, pins it to the midpoint, e.g.
	/// AreaMinX 10 and AreaMaxX 5 give x = 7.5.
	/// </summary>
	void ClampPosition(ref Vector3 pos)
	{
		if (AreaMaxX - AreaMinX > 0)
		{
			pos.x = Mathf.Clamp(Mathf.Round(pos.x), AreaMinX, AreaMaxX);
		}
		else
		{
			pos.x = (AreaMinX + AreaMaxX) * 0.5f;
		}


		if (AreaMaxY - AreaMinY > 0)
		{
			pos.y = Mathf.Clamp(Mathf.Round(pos.y), AreaMinY, AreaMaxY);
		}
		else
		{
			pos.y = (AreaMinY + AreaMaxY) * 0.5f;
		}
	}

	public void RoundCameraPosition()
	{
		Vector3 roundedPosition = new Vector3(RoundToNearestPixel(transform.position.x), RoundToNearestPixel(transform.position.y), transform.position.z);

		transform.position = roundedPosition;
	}

	/// <summary>
	/// Rounds to whole world units; pixelsPerUnit is not consulted.
	/// </summary>
	public float RoundToNearestPixel(float unityUnits)
	{
		return Mathf.RoundToInt(unityUnits);
	}

	public void TeleportCameraToPoint(GameObject point, bool clamp = true)
	{
		TeleportCameraToPoint(point.transform.position, clamp);
	}

	/// <summary>
	/// Jumps without tweening: rounds to whole units, forces z to -10 and optionally clamps. Tweens
	/// on the transform are killed first so an unfinished move cannot pull the camera back. The
	/// result is kept in lastTargetPosition.
	/// </summary>
	public void TeleportCameraToPoint(Vector3 position, bool clamp = true)
	{
		lastTargetPosition = new Vector3(position.x, position.y, transform.position.z);
		lastTargetPosition.x = Mathf.RoundToInt(lastTargetPosition.x);
		lastTargetPosition.y = Mathf.RoundToInt(lastTargetPosition.y);
		lastTargetPosition.z = -10;

		if (clamp)
			ClampPosition(ref lastTargetPosition);

		DOTween.Kill(transform);
		transform.position = lastTargetPosition;
	}

	Tweener _rumbleTweener;
	/// <summary>
	/// strength is scaled by the Screenshake option over 2, so the default of 4 doubles it
	/// (strength 3 becomes 6). Removing the previous shake's completion callback keeps it from
	/// zeroing the offset or clearing _rumbleTweener while the new shake runs. The shake moves
	/// _camera's transform, not the one move tweens drive, and resets its localPosition to zero
	/// when done.
	/// </summary>
	public Tweener Rumble(float duration, float strength, Vector3 direction, int vibrato = 0)
	{
		strength *= (float)OptionsManager.Get("GAME", "Screenshake", 4d) / 2f;

		if (_rumbleTweener != null)
		{
			_rumbleTweener.OnComplete(null);
		}

		_rumbleTweener = _camera.transform.DOShakePosition(duration, strength * new Vector3(direction.x, direction.y, 0), vibrato, 0, false, true).SetUpdate(false);
		_rumbleTweener.OnComplete(() =>
		{
			_camera.transform.localPosition = Vector3.zero;
			_rumbleTweener = null;
		});
		return _rumbleTweener;
	}

	private void GameManager_OnDungeonLoaded(bool isTutorial)
	{
		// Dungeons with a known culture use the morning filter and no anti-night camera.
		if (DungeonManager.Instance != null && DungeonManager.Instance.culture != ItemMaster.Culture.Unknown)
		{
			nightFilter.currentDayTime = DayTime.Morning;
			_AntiNightCamera.gameObject.SetActive(false);
		}
	}

	public void RefreshDayTime()
	{
		TimeManagerV2_OnDayTimeChange(TimeManagerV2.Instance.CurrrentDayTime);
	}

	public void TimeManagerV2_OnDayTimeChange(DayTime obj)
	{
		// By operator precedence this reads (outside a dungeon scene and in the afternoon) or (a
		// DungeonManager exists and its culture is Unknown).
		_AntiNightCamera.gameObject.SetActive(!GameManager.Instance.IsDungeonSceneLoaded() && obj == DayTime.Afternoon || DungeonManager.Instance && DungeonManager.Instance.culture == ItemMaster.Culture.Unknown);

		if (nightFilter)
		{
			nightFilter.currentDayTime = obj;
		}
	}

	[ContextMenu("Play Pixelated Effect")]
	public void TestPixelatedEffect()
	{
		PlayPixelatedEffect(5f);
	}

	Tweener _pixelEffectTweener;
	/// <summary>
	/// The tween drives PixelBoy.w from 2160 down to 16. It is created once, paused and not
	/// auto-killed, so play and rewind reuse it, and duration only matters on the first call to
	/// either method. It runs independent of Time.timeScale. PixelBoy is enabled before playing
	/// forward.
	/// </summary>
	public Tweener PlayPixelatedEffect(float duration)
	{
		if (_pixelEffectTweener == null)
		{
			_pixelEffectTweener = DOTween.To(SetPixelBoyShaderValue, 2160, 16, duration).Pause().SetAutoKill(false).SetRecyclable(true).SetUpdate(true);
		}
		PixelBoy pixelBoy = _camera.GetComponent<PixelBoy>();
		if (pixelBoy != null)
		{
			pixelBoy.enabled = true;
		}
		_pixelEffectTweener.PlayForward();
		return _pixelEffectTweener;
	}

	[ContextMenu("Rewind Pixelated Effect")]
	public void TestRewindPixelatedEffect()
	{
		RewindPixelatedEffect(5f);
	}

	/// <summary>
	/// Plays the shared tween back toward 2160 and disables PixelBoy after the tween's full
	/// duration, even when rewinding from partway.
	/// </summary>
	public Tweener RewindPixelatedEffect(float duration)
	{
		if (_pixelEffectTweener == null)
		{
			_pixelEffectTweener = DOTween.To(SetPixelBoyShaderValue, 2160, 16, duration).Pause().SetAutoKill(false).SetRecyclable(true).SetUpdate(true);
		}
		_pixelEffectTweener.PlayBackwards();
		DOVirtual.DelayedCall(_pixelEffectTweener.Duration(true), DisablePixelBoy);
		return _pixelEffectTweener;
	}

	/// <summary>
	/// Tween setter; w is stored as a whole number.
	/// </summary>
	public void SetPixelBoyShaderValue(float wValue)
	{
		PixelBoy pixelBoy = _camera.GetComponent<PixelBoy>();
		if (pixelBoy != null)
		{
			pixelBoy.w = Mathf.RoundToInt(wValue);
		}
	}

	void DisablePixelBoy()
	{
		PixelBoy pixelBoy = _camera.GetComponent<PixelBoy>();
		if (pixelBoy != null)
		{
			pixelBoy.enabled = false;
		}
	}

	/// <summary>
	/// A window of focusAreaSize that moves only when the target's bounds leave it, so small
	/// movements inside it keep the camera still. It lives in a field and Update is called on that
	/// field, so the stored window itself changes.
	/// </summary>
	struct FocusArea
	{
		public Vector2 center;
		public Vector2 velocity;
		float left, right;
		float top, bottom;


		public FocusArea(Bounds targetBounds, Vector2 size)
		{
			left = targetBounds.center.x - size.x / 2;
			right = targetBounds.center.x + size.x / 2;
			bottom = targetBounds.center.y - size.y / 2;
			top = targetBounds.center.y + size.y / 2;

			center = new Vector2((left + right) / 2, (top + bottom) / 2);
			velocity = Vector2.zero;
		}

		/// <summary>
		/// Shifts each axis by exactly the overhang: with right at 100 and bounds.max.x at 104,
		/// shiftX is 4 and the window moves 4 units right. If the bounds are wider than the window,
		/// the min side takes priority. velocity records the last shift.
		/// </summary>
		public void Update(Bounds targetBounds)
		{
			float shiftX = 0;
			if (targetBounds.min.x < left)
			{
				shiftX = targetBounds.min.x - left;
			}
			else if (targetBounds.max.x > right)
			{
				shiftX = targetBounds.max.x - right;
			}
			left += shiftX;
			right += shiftX;

			float shiftY = 0;
			if (targetBounds.min.y < bottom)
			{
				shiftY = targetBounds.min.y - bottom;
			}
			else if (targetBounds.max.y > top)
			{
				shiftY = targetBounds.max.y - top;
			}
			top += shiftY;
			bottom += shiftY;
			center = new Vector2((left + right) / 2, (top + bottom) / 2);
			velocity = new Vector2(shiftX, shiftY);
		}
	}
}
