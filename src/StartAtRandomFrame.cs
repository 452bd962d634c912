/*
 * Starts the animator's current state at a random normalized time and, if any sprites are listed,
 * flips them all together on about half of starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class StartAtRandomFrame : MonoBehaviour
{    void Start() {
        var animState = myAnimator.GetCurrentAnimatorStateInfo(0);
        myAnimator.Play(animState.fullPathHash, -1, UnityEngine.Random.Range(0.0f, 1f));

        if (spritesToFlip.Count == 0) return;
        // A value above 0.5 flips every listed sprite at once.
        var r = UnityEngine.Random.value;
        if (r > 0.5f) {
            foreach (var spriteRenderer in spritesToFlip) {
                spriteRenderer.flipX = true;
            }   
        }
    }
    
    public Animator myAnimator;
    public List<SpriteRenderer> spritesToFlip = new List<SpriteRenderer>();
}
