using UnityEngine;

// Just to define an area with custom margins on the Y axis
public class CameraArea : MonoBehaviour
{
    private Rect _area;
    public float YMargin = 500f;
    public float YMarginUp = 500f;

    // Start is called before the first frame update
    void Start()
    {
        BoxCollider2D boxCollider = GetComponent<BoxCollider2D>();
        if (boxCollider)
        {
            // Shifts the centre so the top and bottom margins can differ. For example, with up 700
            // and down 500 the offset is 100 and the height grows by 1200.
            float offset = (YMarginUp - YMargin) * 0.5f;
            // Rect takes this point as its corner, not its centre.
            _area = new Rect(boxCollider.offset + (Vector2)transform.position + Vector2.up * offset, boxCollider.size + Vector2.up * (YMargin + YMarginUp));
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            CameraManager.Instance.SetArea(_area);
            CameraManager.Instance.SetFollowTarget(HeroMerchant.Instance.transform);
        }
    }
}
