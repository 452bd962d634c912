/*
 * Moves a set of scripted villagers along waypoint paths. Each VillagerAnimation waits its delay,
 * walks to each point in turn, and when its path ends looks at endTarget. The owner must call Init
 * before Play, because Init sets up the agents and the end target.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class EndSceneVillagerAnimation : MonoBehaviour {
    [Serializable]
    public class VillagerAnimation {
        public DummyMind villager;
        public List<Vector3> path;
        public float delay;
        [HideInInspector]
        public Transform endTarget;
        /// <summary>
        /// Next waypoint to walk to; reset by Init and Play.
        /// </summary>
        private int index = 0;

        /// <summary>
        /// Editor gizmo: draws from the villager to the first waypoint, then between consecutive
        /// points. A non-null path must hold at least one point.
        /// </summary>
        public void Draw() {
            if (path != null) {
                Gizmos.DrawLine(villager.transform.position, path[0]);
                for (int i = 0; i < path.Count - 1; i++) {
                    Gizmos.DrawLine(path[i], path[i + 1]);
                }
            }
        }

        public void Play() {
            index = 0;
            DOVirtual.DelayedCall(delay, delegate {
                villager.Owner.Body().MoveTo(path[index]);
                // The checker calls PlayNextMovement on arrival; path[index++] passes point 0 and
                // leaves index at 1.
                TutorialChecker.Create<PositionChecker>(villager.gameObject, PlayNextMovement, null, 0).Init(path[index++], 1f);
            });
        }

        private void LookToEndTarget() {
            villager.VisitorAnimations.LookTo(endTarget.position);
        }

        /// <summary>
        /// Initializes the villager's agent with the shared system so Owner.Body() can move it.
        /// </summary>
        public void Init(AgentSystem agentSystem) {
            index = 0;
            var agent = villager.GetComponent<Agent>();
            agent.Init(agentSystem);
            villager.Init(agent);
        }


        /// <summary>
        /// Chains itself through each checker. With two points it runs once for point 1, then on
        /// the next arrival calls LookToEndTarget.
        /// </summary>
        private void PlayNextMovement() {
            if (index < path.Count) {
                villager.Owner.Body().MoveTo(path[index]);
                villager.VisitorAnimations.LookTo(path[index], false);
                TutorialChecker.Create<PositionChecker>(villager.gameObject, PlayNextMovement, null, 0).Init(path[index++], 1f);
            } else {
                LookToEndTarget();
            }
        }
    }

    public List<VillagerAnimation> animations;
    [HideInInspector]
    public AgentSystem agentSystem;
    public Transform endLookTarget;

    /// <summary>
    /// Sets up agents and copies endLookTarget into each entry; it does nothing if animations is
    /// null.
    /// </summary>
    public void Init() {
        if (animations != null) {
            for (int i = 0; i < animations.Count; i++) {
                animations[i].Init(agentSystem);
                animations[i].endTarget = endLookTarget;
            }
        }
    }

    /// <summary>
    /// Starts every villager at once; each one's own delay staggers the actual start.
    /// </summary>
    public void Play() {
        if (animations != null) {
            for (int i = 0; i < animations.Count; i++) {
                animations[i].Play();
            }
        }
    }
}
