/*
 * Spawns cinematic NPC agents, turns them to face given directions and plays a scene's steps as
 * Unity coroutines on a host MonoBehaviour. DoStepsCoroutine walks the steps in order and starts
 * DoStepCoroutine for each one. A step does one of four things: it walks the hero along a
 * PolyNav2D path, moves the camera, runs an NPC conversation through StartConversation, or walks
 * an NPC through target points. It can then show a pooled popup bubble. The agents dictionary,
 * keyed by DummyAgentScriptable, is shared state: SpawnAgents fills it and the steps read from it
 * or remove from it, so spawning must come before any step that names an NPC.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using Object=UnityEngine.Object;
using Debug=UnityEngine.Debug;

namespace Moonlighter.DLC.WandererDungeon.Cinematics
{
    // Tools to develop cinematics
    public static class CinematicUtils
    {
        static System.Action<DummyAgentScriptable, DummyMind> OneParameterAction;
        /// <summary>
        /// Creates one agent per usable spawn entry and records it in agents. This overload
        /// recognises the hero and camera entries only by the asset names "Will" and "Camera".
        /// Entries whose npc is already a key are skipped, so calling it again never duplicates
        /// agents, and a repeated npc in spawns spawns only once.
        /// </summary>
        public static void SpawnAgents(GameObject agentPrefab, AgentSystem agentSystem, DummyAgentSpawn[] spawns, Dictionary<DummyAgentScriptable, DummyMind> agents)
        {
            for (int i = 0; i < spawns.Length; i++)
            {
                DummyAgentSpawn spawn = spawns[i];
                // Unity's object truth test skips entries whose npc is unassigned or destroyed.
                if (!spawn.npc) continue;
                if (spawn.npc.name == "Will") continue;
                if (spawn.npc.name == "Camera") continue;
                if (agents.ContainsKey(spawn.npc)) continue;
                // spawn agent here
                var citizen = (CreateNewAgent(agentPrefab, agentSystem, spawn.npc.animator, spawn.transform).Mind() as DummyMind);
                citizen.citizenName = spawn.npc.name;
                citizen.portrait = spawn.npc.portrait;
                agents[spawn.npc] = citizen;
                ForceAgentFaceDirection(citizen, spawn.faceDirection);
            }
        }
        /// <summary>
        /// Same as the array overload, except that the hero and camera entries are recognised by
        /// reference equality with scene.willAgent and scene.cameraAgent instead of by name.
        /// </summary>
        public static void SpawnAgents(GameObject agentPrefab, AgentSystem agentSystem, CinematicScene scene, Dictionary<DummyAgentScriptable, DummyMind> agents)
        {
            for (int i = 0; i < scene.spawns.Length; i++)
            {
                var spawn = scene.spawns[i];
                if (!spawn.npc) continue;
                if (spawn.npc == scene.willAgent) continue;
                if (spawn.npc == scene.cameraAgent) continue;
                if (agents.ContainsKey(spawn.npc)) continue;
                // spawn agent here
                var citizen = (CreateNewAgent(agentPrefab, agentSystem, spawn.npc.animator, spawn.transform).Mind() as DummyMind);
                citizen.citizenName = spawn.npc.name;
                citizen.portrait = spawn.npc.portrait;
                agents[spawn.npc] = citizen;
                ForceAgentFaceDirection(citizen, spawn.faceDirection);
            }
        }
        /// <summary>
        /// Queues each agent's GameObject for destruction and then empties the dictionary, so a
        /// later SpawnAgents call creates every agent again.
        /// </summary>
        public static void DestroyAllAgents(Dictionary<DummyAgentScriptable, DummyMind> agents)
        {
            agents.ForEach((scriptable, mind) => {
                GameObject.Destroy(mind.gameObject);
            });
            agents.Clear();
        }

        /// <summary>
        /// A vector shorter than 0.01 counts as "no direction set" and leaves the hero's facing
        /// unchanged.
        /// </summary>
        public static void ForceWillFaceDirection(Vector2 faceDirection)
        {
            if (Math.Abs(faceDirection.magnitude) < 0.01f) return;
            HeroMerchant.Instance.heroMerchantController.UpdateDirection(faceDirection.x, faceDirection.y);
        }

        public static void ForceAgentFaceDirection(DummyMind agent, Vector2 faceDirection)
        {
            Vector2 dir = faceDirection.NormalizeOneDimensional();
            VisitorAnimations animations = agent.GetComponent<VisitorAnimations>();
            // Takes the horizontal branch when |x| is the largest component, and ties go
            // horizontal. Example: (1,0) gives 1-1=0, so the agent faces right; (0,-1) gives
            // 1-0=1, so it faces down. If dir comes out as zero, this branch runs and
            // Mathf.Sign(0) returns 1, so the agent faces right.
            if (Math.Abs(Mathf.Max(Math.Abs(dir.x), Math.Abs(dir.y)) - Math.Abs(dir.x)) < 0.01f)
            {
                // left, right
                if (Mathf.Sign(dir.x) > 0) animations.OverrideFacingRight();
                else animations.OverrideFacingLeft();
                return;
            }
            // up, down
            if (Mathf.Sign(dir.y) > 0) animations.OverrideFacingUp();
            else animations.OverrideFacingDown();
        }

        /// <summary>
        /// Instantiates the prefab under parent, swaps in the given animator controller and
        /// initialises the agent against agentSystem. The prefab must carry both an Agent and an
        /// Animator component.
        /// </summary>
        public static Agent CreateNewAgent(GameObject agentPrefab, AgentSystem agentSystem, RuntimeAnimatorController animator, Transform parent)
        {
            GameObject gameObject = GameObject.Instantiate(agentPrefab, parent);
            gameObject.transform.Reset();
            Agent agent = gameObject.GetComponent<Agent>();
            Animator _animator = gameObject.GetComponent<Animator>();
            _animator.runtimeAnimatorController = animator;
            agent.Init(agentSystem);
            return agent;
        }

        #region HeroMerchant movement
        /// <summary>
        /// First waits frame by frame for the asynchronous path callback. It then drives the hero
        /// to each path point in turn, with move duration = segment length / speed: for example 30
        /// units at speed 60 takes 0.5 s. A PositionChecker on the hero ends each wait once it is
        /// within arriveCheckRadius of the point.
        /// </summary>
        public static IEnumerator MoveWillWithPathfinding(Vector3 position, float speed, float arriveCheckRadius, Action endCallback = null, Action<Vector2> pathInnerPointReached = null)
        {
            bool waiting = true;
            Vector2[] path = null;
            Vector3 heroMerchantPosition = HeroMerchant.Instance.transform.position;
            PolyNav2D.current.FindPath(heroMerchantPosition, position, _path =>
            {
                path = _path;
                waiting = false;
            });
            while (waiting) yield return null;

            for (int i = 0; i < path.Length; i++)
            {
                var target = path[i];
                float distance = Vector2.Distance(target, heroMerchantPosition);
                HeroMerchant.Instance.heroMerchantController.MoveAutomaticallyToPoint(target, distance / speed);
                waiting = true;
                PositionChecker checker = TutorialChecker.Create<PositionChecker>(HeroMerchant.Instance.gameObject, () =>
                {
                    waiting = false;
                });
                checker.Init(target, arriveCheckRadius);
                while (waiting) yield return null;
                // Fires for every path point, the final one included, before endCallback.
                pathInnerPointReached?.Invoke(target);
                // The next segment's length is measured from this point, not from the hero's
                // actual position.
                heroMerchantPosition = target;
                yield return null;
            }
            endCallback?.Invoke();
        }

        /// <summary>
        /// Plays every localized term of a step as speech bubbles from the agent, with both
        /// speakers turned toward each other first.
        /// </summary>
        private static IEnumerator StartConversation(DummyMind agent, CinematicStep step, bool hideDialog=true)
        {
            // skip npc
            if (step.skip) yield break;

            // With no faceDirection set, the agent looks at the hero and the hero looks back.
            // Example: agent at (0,0) and hero at (10,0) gives dir (10,0), so the agent faces
            // right, and willDir (-10,0), so the hero faces left.
            Vector2 dir = Math.Abs(step.faceDirection.magnitude) < 0.01f ? (Vector2)(HeroMerchant.Instance.transform.position - agent.transform.position) : step.faceDirection;
            Vector2 willDir = Math.Abs(step.willFaceDirection.magnitude) < 0.01f ? -dir : step.willFaceDirection;
            ForceAgentFaceDirection(agent, dir);
            // force will direction
            HeroMerchant.Instance.heroMerchantController.UpdateDirection(willDir.x, willDir.y);

            // flip dialog
            agent.Dialog.IsFlippedHorizontal = step.flipX;
            agent.Dialog.IsFlippedVertical = step.flipY;

            for (int i = 0; i < step.terms.Length; i++)
            {
                // split multiline translation
                string translation = EvsaLin.Languages.I2.Localization.Get(step.terms[i].term);
                // A single translation can hold several bubbles separated by "(n)". Empty pieces
                // are dropped, so "A(n)(n)B" shows two bubbles.
                string[] terms = translation.Split(new[] { "(n)" }, StringSplitOptions.RemoveEmptyEntries);
                for (int j = 0; j < terms.Length; j++)
                {
                    bool waiting = true;
                    // Each bubble waits for its completion callback before the next one starts.
                    // After each term the dialog is optionally hidden and a 0.5 s pause follows.
                    TutorialUtils.StartConversation(terms[j], agent, () => waiting = false);
                    while (waiting)
                    {
                        yield return null;
                        // skip if desired
                        if (step.skip)
                        {
                            TutorialUtils.SkipConversation(agent);
                            waiting = false;
                        }
                    }

                }
                // hide dialog
                if (hideDialog) agent.Owner.SendAgentMessage(new HideTextDialogMessage());
                // wait a little for user to notice dialog is gone
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Runs scene steps in order on target. A step with join set is started without waiting, so
        /// the next step starts in the same frame and both run in parallel.
        /// </summary>
        public static IEnumerator DoStepsCoroutine(MonoBehaviour target, CinematicScene scene, Dictionary<DummyAgentScriptable, DummyMind> agents)
        {
            for (int i = 0; i < scene.steps.Length; i++)
            {
                CinematicStep step = scene.steps[i];
                // do step coroutine
                Coroutine coroutine = target.StartCoroutine(DoStepCoroutine(target, scene, i, agents));
                // if wait for completion
                if (!step.join) yield return coroutine;
                // kill dialog if ttl>0
                if (step.dialogTtl > 0f)
                {
                    // Throws if the step's npc has no spawned agent. With join set this runs right
                    // after the step starts; otherwise it runs once the step has finished.
                    DummyMind agent = agents[step.npc];
                    // Removing the DialogEndedChecker and scheduling a DOTween delayed call keeps
                    // the last bubble visible for dialogTtl seconds before it is hidden.
                    GameObject.Destroy(agent.Dialog.gameObject.GetComponent<DialogEndedChecker>());
                    DOVirtual.DelayedCall(step.dialogTtl, () => agent.Owner.SendAgentMessage(new HideTextDialogMessage()));
                }
            }

        }
        #endregion

        #region Agent Movement
        // since agent movement must be via StartCoroutine, we use this for all agent movement tasks
        static IEnumerator DoStepCoroutine(MonoBehaviour target, CinematicScene scene, int stepIndex, Dictionary<DummyAgentScriptable, DummyMind> agents)
        {
            CinematicStep step = scene.steps[stepIndex];
            // The hero and the camera are not in agents, so isNPC is false for them, and also for
            // an agent removed by an earlier destroyAgent step.
            bool isNPC = agents.TryGetValue(step.npc, out DummyMind agent);
            bool isWill = step.npc == scene.willAgent;
            bool isCamera = step.npc == scene.cameraAgent;
            // onStart fires before the skip check, so skipped steps still raise it.
            step.onStart.Invoke(step);
            // skip npc
            if (step.skip) yield break;
            // initial delay
            if (step.initialDelay > 0f)
            {
                yield return new WaitForSeconds(step.initialDelay);
            }
            // move
            if (isWill)
            {
                // simulate locomotion
                for (int i = 0; i < step.targets.Length; i++)
                {
                    // Each target runs its own pathfinding pass, and each pass starts only after
                    // the previous one completes.
                    Coroutine moveWillCoroutine = target.StartCoroutine(MoveWillWithPathfinding(
                        step.targets[i].position, step.movementSpeed,
                        step.arriveCheckRadius
                        ));
                    yield return moveWillCoroutine;
                }
            }
            else
            {
                // npc is camera
                if (isCamera)
                {
                    // When cameraFollowWill is set, SetFollowTarget is called with null and
                    // targets are ignored. Otherwise the camera moves to the first target only.
                    if (step.cameraFollowWill) CameraManager.Instance.SetFollowTarget(null);
                    else if(step.targets.Length > 0)
                    {
                        CameraManager.Instance.StopFollowingTarget();
                        Vector3 targetPosition = step.targets[0].position;
                        Vector3 direction = targetPosition - CameraManager.Instance._camera.transform.position;
                        // Duration = distance / movementSpeed, where the distance includes any z
                        // gap between the camera and the target. Example: 120 units at speed 60
                        // takes 2 s.
                        CameraManager.Instance.MoveTo(targetPosition, direction.magnitude / step.movementSpeed);
                    }
                    
                }
                // npc is conversing
                else if (isNPC)
                {
                    // A step that has terms only talks and never walks its targets.
                    if (step.terms.Length > 0)
                    {
                        yield return target.StartCoroutine(StartConversation(agent, step, hideDialog: true));
                    }
                    // move npc through movement points
                    else
                    {
                        for (int i = 0; i < step.targets.Length; i++)
                        {
                            if (isNPC)
                            {
                                VisitorAnimations animations = agent.GetComponent<VisitorAnimations>();
                                animations.LookTo(step.targets[i].position);
                            }
                            bool waiting = true;
                            // The speed is reapplied before every leg, so it applies to each
                            // target in turn.
                            agent.Owner.Body().Speed = step.movementSpeed;
                            TutorialUtils.MoveAgentTo(step.targets[i].position, agent, () => waiting = false);
                            while (waiting) yield return null;
                        }
                        if (step.destroyAgent)
                        {
                            Object.Destroy(agent.gameObject);
                            // Removing the key makes later steps for this npc treat it as neither
                            // hero nor NPC.
                            agents.Remove(step.npc);
                        }
                        else ForceAgentFaceDirection(agent, step.faceDirection);
                    }
                    
                }
                // onEnd is raised for camera, NPC and unmatched steps, but never for hero steps or
                // skipped steps.
                step.onEnd.Invoke(step);
            }
            // Conversations set the hero's facing themselves, so this only applies to steps
            // without terms, and a zero vector leaves the facing alone.
            if (step.terms.Length == 0) ForceWillFaceDirection(step.willFaceDirection);
            // popup handling
            if (!string.IsNullOrEmpty(step.bubbleAnimation))
            {
                // Bubbles attach only to an NPC or the hero, so camera steps never show one.
                Transform referenceTransform = null;
                if (isNPC) referenceTransform = agent.transform;
                else if (isWill) referenceTransform = HeroMerchant.Instance.transform;
                if (referenceTransform)
                {
                    // The pool is created lazily under the host and kept inactive, so pooled
                    // popups sitting in it stay hidden.
                    Transform popUpPool = target.transform.Find("[PopUpPool]");
                    if (!popUpPool)
                    {
                        popUpPool = new GameObject("[PopUpPool]").transform;
                        popUpPool.SetParent(target.transform);
                        popUpPool.gameObject.SetActive(false);
                    }
                    Animator popUp = GetPopUp(popUpPool, scene.popUpPrefab);
                    popUp.transform.position = referenceTransform.position + scene.popUpOffset;
                    popUp.gameObject.SetActive(true);
                    popUp.Play(step.bubbleAnimation);
                    float time = step.bubbleWaitTime;
                    // The bubble follows its reference every frame for bubbleWaitTime seconds. A
                    // zero or negative time returns it to the pool at once.
                    while (time > 0)
                    {
                        time -= Time.deltaTime;
                        popUp.transform.position = referenceTransform.position + scene.popUpOffset;
                        yield return null;
                    }
                    ReturnPopUp(popUp, popUpPool);
                }
            }

        }
        #endregion
        
        /// <summary>
        /// Adds a prefab instance when the pool is empty, then detaches the first child to the
        /// scene root so it can render outside the inactive pool.
        /// </summary>
        private static Animator GetPopUp(Transform popUpPool, GameObject popUpPrefab)
        {
            if (popUpPool.childCount == 0) popUpPool.AddChild(popUpPrefab, true);
            var popUp = popUpPool.GetChild(0);
            var animator = popUp.GetComponent<Animator>();
            popUp.SetParent(null);
            return animator;
        }
        private static void ReturnPopUp(Animator popUp, Transform target)
        {
            // Re-parenting under the inactive pool hides the popup without calling SetActive,
            // which is why the caller activates it again on reuse.
            popUp.transform.SetParent(target);
        }


        /// <summary>
        /// Serialized description of one cinematic: where agents spawn, the ordered steps, and
        /// which DummyAgentScriptable assets stand for the hero and the camera.
        /// </summary>
        [Serializable]
        public class CinematicScene
        {
            // inherent scene data
            public DummyAgentSpawn[] spawns;
            public CinematicStep[] steps;



            [Space]
            public DummyAgentScriptable willAgent;
            public DummyAgentScriptable cameraAgent;
            public GameObject popUpPrefab;
            [Space]
            public Vector3 popUpOffset = new Vector3(14f, 30f, 0f);

            [Button]
            public void SetDefaults()
            {
            }
        }

        /// <summary>
        /// Steps are a struct, so each coroutine works on its own copy of the step taken when it
        /// starts.
        /// </summary>
        [Serializable]
        public struct CinematicStep
        {
            public DummyAgentScriptable npc;
            [FoldoutGroup("common")]
            public float initialDelay;
            [FoldoutGroup("common")]
            public bool join;
            [FoldoutGroup("common")]
            public bool destroyAgent;
            /// <summary>
            /// Checked at the start of DoStepCoroutine and of StartConversation.
            /// </summary>
            [FoldoutGroup("common")]            public bool skip; // used to skip step (for debugging purpose)
            [FoldoutGroup("conversation")]
            public I2Term[] terms;
            [FoldoutGroup("conversation")]
            public bool flipX;
            [FoldoutGroup("conversation")]
            public bool flipY;
            /// <summary>
            /// Applied by DoStepsCoroutine only when positive, and only for an npc present in
            /// agents.
            /// </summary>
            [FoldoutGroup("conversation"), Tooltip("Dialog Time to Live (in seconds)")]
            public float dialogTtl; // Dialog Time to Live (in seconds)
            [FoldoutGroup("bubble")]
            public string bubbleAnimation;
            [FoldoutGroup("bubble")]
            public float bubbleWaitTime;
            [FoldoutGroup("camera")]
            public bool cameraFollowWill;
            [FoldoutGroup("movement")]
            public Transform[] targets;
            [FoldoutGroup("movement")]
            public float movementSpeed;
            [FoldoutGroup("movement")]
            public float arriveCheckRadius;
            [FoldoutGroup("movement")]
            public Vector2 faceDirection;
            [FoldoutGroup("movement")]
            public Vector2 willFaceDirection;
            [FoldoutGroup("callbacks")]
            public CinematicStepUnityEvent onStart;
            [FoldoutGroup("callbacks")]
            public CinematicStepUnityEvent onEnd;

            /// <summary>
            /// A concrete serializable subclass lets the inspector bind handlers that receive the
            /// step.
            /// </summary>
            [Serializable]
            public class CinematicStepUnityEvent : UnityEngine.Events.UnityEvent<CinematicStep>
            {

            }
        }

        /// <summary>
        /// transform serves as both the agent's parent and its spawn position, and faceDirection is
        /// applied right after spawning.
        /// </summary>
        [Serializable]
        public struct DummyAgentSpawn
        {
            public DummyAgentScriptable npc;
            public Transform transform;
            public Vector2 faceDirection;
        }

        [Serializable]
        public struct I2Term
        {
            /// <summary>
            /// Localization key looked up through I2 at play time.
            /// </summary>
            public string term;
        }
    }
}
