/*
 * Forwards every collider that stays inside this trigger to the worm's player-damage routine.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class DimensionalWormDamageDealer : MonoBehaviour {
	public DimensionalWormBehaviour wormBehaviour;

	public void OnTriggerStay2D(Collider2D other) {
		wormBehaviour.ApplyDamageToPlayer(other);
	}
}
