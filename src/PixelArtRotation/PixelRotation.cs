using UnityEngine;

namespace PixelArtRotation
{
    /// <summary>
    /// Turns a pixel-art sprite by whole degrees without rotating its transform, so colliders and
    /// children keep their orientation. Only the angle is kept; there is no rendering here.
    /// </summary>
    public class PixelRotation : MonoBehaviour
    {
        [SerializeField]
        private float angle;

        /// <summary>
        /// Degrees, counter-clockwise.
        /// </summary>
        public float Angle
        {
            get { return angle; }
            set { angle = value; }
        }
    }
}
