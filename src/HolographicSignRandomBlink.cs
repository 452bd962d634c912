using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Sets the BlinkChance parameter on a certain interval/chance to show a blinking effect.
/// </summary>
public class HolographicSignRandomBlink : MonoBehaviour {

    const string ANIMATOR_KEY = "BlinkChance";

    /// <summary>
    /// Gets every Animator on this GO.
    /// </summary>
    Animator[] animators;

    /// <summary>
    /// Animators are collected once here, so ones added under this object later never receive the
    /// blink value.
    /// </summary>
    void Awake() {
        animators = GetComponentsInChildren<Animator>();
        StartCoroutine(SetChance());
    }

    void OnDestroy() {
        StopAllCoroutines();
    }

    /// <summary>
    /// Sets the BlinkChance parameter in every Animator every 1 second.
    /// </summary>
    IEnumerator SetChance() {
        while (true) {
            yield return new WaitForSeconds(1f);
            // Random.value is inclusive at both ends, so every animator gets the same value in the
            // range 0 to 1 each tick.
            float chance = Random.value; // 0 .. 1
            for (int a = 0; a < animators.Length; a++) {
                animators[a].SetFloat(ANIMATOR_KEY, chance);
            }
        }
    }
}
