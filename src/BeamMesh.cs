using UnityEngine;

/// <summary>
/// The drawn part of a beam or an electric arc: a band of the given width from Begin to End, with
/// an effect at its end and a polygon collider of the same shape that hurts what it touches. Only
/// the shape is kept; there is no rendering here.
/// </summary>
public class BeamMesh : MonoBehaviour
{
    public Transform Begin;
    public Transform End;
    public Transform endEffectContainer;
    public PolygonCollider2D polygonCollider;
    public float width = 10f;

    [SerializeField]
    private bool _isEnabled;

    /// <summary>
    /// The length of the band, where its end effect sits.
    /// </summary>
    public float endEffectOffset { get; private set; }

    /// <summary>
    /// Shows or hides the band; its collider follows.
    /// </summary>
    public bool isEnabled
    {
        get { return _isEnabled; }
        set
        {
            _isEnabled = value;
            if (polygonCollider)
            {
                polygonCollider.enabled = value;
            }
            if (value)
            {
                ForceEndPosition();
            }
        }
    }

    public void Disable()
    {
        isEnabled = false;
    }

    /// <summary>
    /// Puts the end effect and the collider on the current End at once.
    /// </summary>
    public void ForceEndPosition()
    {
        if (!Begin || !End)
        {
            return;
        }

        Vector2 begin = Begin.position;
        Vector2 end = End.position;
        endEffectOffset = Vector2.Distance(begin, end);

        if (endEffectContainer)
        {
            endEffectContainer.position = End.position;
        }

        if (polygonCollider)
        {
            // The band's corners, in the collider's space (its position only, like the chain
            // colliders).
            Vector2 side = Extensions.Normal(end - begin).normalized * (width * 0.5f);
            Vector2 origin = polygonCollider.transform.position;
            polygonCollider.points = new Vector2[]
            {
                begin + side - origin,
                end + side - origin,
                end - side - origin,
                begin - side - origin
            };
        }
    }

    protected virtual void LateUpdate()
    {
        // Begin and End may be moved by others (an arc between two enemies), so the shape follows.
        if (_isEnabled)
        {
            ForceEndPosition();
        }
    }
}
