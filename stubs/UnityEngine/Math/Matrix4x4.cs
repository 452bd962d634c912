// Stand-in for the Unity engine (UnityEngine.Matrix4x4): 4x4 transform matrix (column vectors, as in the engine).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Matrix4x4
	{
		public float m00, m10, m20, m30;
		public float m01, m11, m21, m31;
		public float m02, m12, m22, m32;
		public float m03, m13, m23, m33;

		public static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 m = new Matrix4x4();
				m.m00 = 1f; m.m11 = 1f; m.m22 = 1f; m.m33 = 1f;
				return m;
			}
		}

		// Translation * rotation * scale.
		public void SetTRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			float x = q.x * 2f, y = q.y * 2f, z = q.z * 2f;
			float xx = q.x * x, yy = q.y * y, zz = q.z * z;
			float xy = q.x * y, xz = q.x * z, yz = q.y * z;
			float wx = q.w * x, wy = q.w * y, wz = q.w * z;
			m00 = (1f - (yy + zz)) * s.x; m10 = (xy + wz) * s.x; m20 = (xz - wy) * s.x; m30 = 0f;
			m01 = (xy - wz) * s.y; m11 = (1f - (xx + zz)) * s.y; m21 = (yz + wx) * s.y; m31 = 0f;
			m02 = (xz + wy) * s.z; m12 = (yz - wx) * s.z; m22 = (1f - (xx + yy)) * s.z; m32 = 0f;
			m03 = pos.x; m13 = pos.y; m23 = pos.z; m33 = 1f;
		}
	}
}
