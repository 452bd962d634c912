/*
 * Forwards each 2D trigger contact with an object carrying EnemyBehaviour to the serialized
 * SpikeChainFamiliar for damage; other colliders are ignored.
 */
using UnityEngine;

public class SpikedChainFamiliarBall : MonoBehaviour
{
    [SerializeField] private SpikeChainFamiliar _parent;

    private void OnTriggerEnter2D(Collider2D other)
    {
        EnemyBehaviour enemy = other.gameObject.GetComponent<EnemyBehaviour>();

        if (enemy != null)
        {
            _parent.EnemyHitted(enemy);
        }
    }
}
