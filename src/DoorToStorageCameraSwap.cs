/*
 * Moves the shop camera between the shop point and the storage point, depending on where the hero
 * stands relative to this object. Start caches the hero's transform and polls ten times a second.
 * Within 50 units, the camera goes to storage when the hero is above this object and to the shop
 * otherwise.
 */
using UnityEngine;

public class DoorToStorageCameraSwap : MonoBehaviour {

	// Use this for initialization
	private Transform transformPlayer;
	void Start () {
		transformPlayer = HeroMerchant.Instance.transform;
		InvokeRepeating("CheckPlayerPos",0,0.1f);
	}

	void CheckPlayerPos()
	{
		if(Vector3.Distance(transformPlayer.position,transform.position) < 50)
		{
			var playerPos = transformPlayer.position;
			if(playerPos.y > transform.position.y)
			{
				MoveCameraToStorage();
			}else
			{
				MoveCameraToShop();
			}
		}
	}

	public void SwapCameraPosition()
	{
		// Only the shop point counts as being at the shop; any other follow target sends the
		// camera there.
		if(CameraManager.Instance.followTarget == ShopManager.Instance.references.shopCameraPoint)
		{
			CameraManager.Instance.MoveTo(ShopManager.Instance.references.storageCameraPoint.position, 2f, true);
		}else{
			CameraManager.Instance.MoveTo(ShopManager.Instance.references.shopCameraPoint.position, 2f, true);
		}
	}

	public void MoveCameraToStorage()
	{
		CameraManager.Instance.MoveTo(ShopManager.Instance.references.storageCameraPoint.position, 2f, true);
	}

	public void MoveCameraToShop()
	{
		CameraManager.Instance.MoveTo(ShopManager.Instance.references.shopCameraPoint.position, 2f, true);
	}
}
