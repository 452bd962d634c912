/*
 * Stretches a beam from its origin to the first collider on the mask each frame and rotates it to
 * angle. The raycast direction comes from angle plus 90; when nothing is hit within
 * beamMaxDistance, the previous scale is kept.
 */
using UnityEngine;

public class FireRhombusBeam : MonoBehaviour
{
    public float beamMaxDistance = 2048;
    public float beamWidth = 20;
    
    private float _angle;
    public LayerMask mask;
    private RaycastHit2D hit;
    
    public float angle {
        get => _angle;
        set {
            _angle = value;
            // Setting the angle rotates the beam immediately, while its length only updates on the
            // next frame.
            UpdateBeam();
        }
    }
    
    void Update() {
        
        hit = Physics2D.Raycast(transform.position, (Vector2)Extensions.GetVectorFromAngle(angle + 90, false), beamMaxDistance, mask);
        if (hit.collider != null) {
            transform.localScale = new Vector3(beamWidth, Vector3.Distance(transform.position, hit.point), 1);
            Debug.DrawLine(transform.position, hit.point, Color.magenta);
        }
    }

    void UpdateBeam() {
        // Apply transform
        transform.localRotation = Quaternion.Euler(new Vector3(0, 0, angle));
    }

}
