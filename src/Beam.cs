using UnityEngine;

/// <summary>
/// A beam attack: while it fires, a ray leaves the mesh's Begin at the beam's angle and stops at
/// the first obstacle of the mask, or at beamMaxDistance; the mesh is stretched to that point.
/// </summary>
public abstract class Beam : MonoBehaviour
{
    public BeamMesh mesh;
    public float beamMaxDistance = 2048;
    public LayerMask mask;

    private float _angle;
    private bool _rayEnabled;

    /// <summary>
    /// Degrees, counter-clockwise from the right.
    /// </summary>
    public float angle
    {
        get { return _angle; }
        set
        {
            _angle = value;
            if (_rayEnabled)
            {
                UpdateBeam();
            }
        }
    }

    public bool rayEnabled
    {
        get { return _rayEnabled; }
    }

    public void StartBeamAttack()
    {
        _rayEnabled = true;
        if (mesh)
        {
            mesh.isEnabled = true;
        }
        UpdateBeam();
    }

    public void EndBeamAttack()
    {
        _rayEnabled = false;
        if (mesh)
        {
            mesh.isEnabled = false;
        }
    }

    protected virtual void Update()
    {
        if (_rayEnabled)
        {
            UpdateBeam();
        }
    }

    protected virtual void UpdateBeam()
    {
        if (!mesh || !mesh.Begin || !mesh.End)
        {
            return;
        }

        Vector2 origin = mesh.Begin.position;
        Vector2 direction = _angle.GetVectorFromAngle();
        RaycastHit2D hit = Physics2D.Raycast(origin, direction, beamMaxDistance, mask);
        float length = hit.collider != null ? Vector2.Distance(origin, hit.point) : beamMaxDistance;

        mesh.End.position = origin + direction * length;
        mesh.ForceEndPosition();
    }
}
