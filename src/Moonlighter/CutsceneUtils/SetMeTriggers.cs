/*
 * Plays a timed sequence of animator triggers each time the object is enabled. After a fixed 5
 * second delay, every step fires all of its trigger names on every one of its animators, then
 * waits that step's TimeToTriggerNext before the next step. Disabling stops the coroutine, so
 * re-enabling restarts from the first step and the delay.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Moonlighter.CutsceneUtils
{
    public class SetMeTriggers : MonoBehaviour
    {
        [Serializable]
        public class AnimatorTriggers
        {
            public float TimeToTriggerNext;
            public Animator[] animatorsToTrigger;
            public string[] triggers;
        }

        public AnimatorTriggers[] steps;

        private Coroutine animateRoutine;

        private void OnEnable()
        {
            // The handle is kept so OnDisable can stop this run; each enable starts a fresh one.
            animateRoutine = StartCoroutine(Animate());
        }

        private void OnDisable()
        {
            if (animateRoutine != null)
            {
                StopCoroutine(animateRoutine);
                animateRoutine = null;
            }
        }

        private IEnumerator Animate()
        {
            yield return new WaitForSeconds(5f);
            for (int i = 0; i < steps.Length; i++)
            {
                var currentStep = steps[i];
                Debug.Log($"Executing step {i}");
                ExecuteStep(currentStep);
                yield return new WaitForSeconds(currentStep.TimeToTriggerNext);
            }
        }

        private void ExecuteStep(AnimatorTriggers step)
        {
            // Every trigger is set on every animator, so two animators and three triggers give six
            // SetTrigger calls in the same frame.
            foreach (var anim in step.animatorsToTrigger)
            {
                foreach (var trigger in step.triggers)
                {
                    anim.SetTrigger(trigger);
                }
            }
        }
    }
}
