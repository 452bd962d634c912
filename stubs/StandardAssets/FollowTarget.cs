// Stand-in for Unity's Standard Assets utility script (UnityStandardAssets.Utility.FollowTarget): keeps
// its object at the target's position plus an offset, every frame after the others have moved.
using UnityEngine;

namespace UnityStandardAssets.Utility
{
	public class FollowTarget : MonoBehaviour
	{
		public Transform target;
		public Vector3 offset = Vector3.zero;

		private void LateUpdate()
		{
			Move();
		}

		public virtual void Move()
		{
			if (target != null)
			{
				transform.position = target.position + offset;
			}
		}
	}
}
