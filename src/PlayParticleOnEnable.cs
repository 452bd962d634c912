/*
 * Restarts this object's ParticleSystem each time the object is enabled. The component is looked
 * up once and then cached.
 */
using UnityEngine;

public class PlayParticleOnEnable : MonoBehaviour
{
    private ParticleSystem ps;

    private void OnEnable()
    {
        if (ps == null)
        {
            ps = GetComponent<ParticleSystem>();
        }

        ps.Play();
    }
}
