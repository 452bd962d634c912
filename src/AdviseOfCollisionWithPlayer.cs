/*
 * Relays trigger and collision entries by a Player-tagged object to UnityEvents set in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class AdviseOfCollisionWithPlayer : MonoBehaviour {
	public UnityEvent onTriggerEnter2D;
	public UnityEvent onCollisionEnter2D;

	// Use this for initialization
	void Start () {
		
	}

	public void OnTriggerEnter2D(Collider2D other) {
		if (other.CompareTag("Player")) {
			onTriggerEnter2D.Invoke();
		}
	}

	public void OnCollisionEnter2D(Collision2D other) {
		if (other.gameObject.CompareTag("Player")) {
			onCollisionEnter2D.Invoke();
		}
	}
}
